/*
 * Road shapes for traffic; NORMAL is 0 and the default.
 */
namespace Brivenex.City.Traffic
{
    public enum RoadType
    {
        NORMAL,
        TURN,
        THREEWAY,
        FOURWAY
    }
}
