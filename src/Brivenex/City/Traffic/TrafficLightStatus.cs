/*
 * Traffic light phases in order green, yellow, red, valued 0 to 2.
 */
namespace Brivenex.City.Traffic
{
    public enum TrafficLightStatus
    {
        GREEN,
        YELLOW,
        RED
    }
}
