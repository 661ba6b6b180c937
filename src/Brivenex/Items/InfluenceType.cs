/*
 * Categories an item's influence falls into; GENERAL is 0, the default.
 */
namespace Brivenex.Items
{
    public enum InfluenceType
    {
        GENERAL,
        GARBAGE,
        NATURE,
        CONSTRUCTION,
        ART,
        COMMERCIAL,
        RESIDENTIAL,
        INFRASTRUCTURE
    }
}
