/*
 * Job categories; NONE is value 0 and so the default.
 */
namespace Brivenex.City.Jobs
{
    public enum Type
    {
        NONE,
        CONSTRUCTION,
        DESTRUCTION,
        TERRAFORM,
        POPULATION,
        CUSTOMIZATION,
        MISCELLANEOUS,
    }
}
