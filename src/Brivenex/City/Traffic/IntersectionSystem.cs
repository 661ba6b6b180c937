/*
 * Single or dual intersection arrangement; SINGLE is value 0, the default.
 */
namespace Brivenex.City.Traffic
{
    public enum IntersectionSystem
    {
        SINGLE,
        DUAL
    }
}
