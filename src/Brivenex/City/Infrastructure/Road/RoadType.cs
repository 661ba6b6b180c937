/*
 * Road piece shapes, from a straight run to a four-way junction.
 */
namespace Brivenex.City.Infrastructure.Road
{
    public enum RoadType
    {
        STRAIGHT,
        CROSSWALK,
        TURN,
        THREEWAY,
        FOURWAY
    }
}
