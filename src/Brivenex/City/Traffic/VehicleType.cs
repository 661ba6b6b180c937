/*
 * Vehicle kinds; REGULAR, value 0, is the default, then service vehicles.
 */
namespace Brivenex.City.Traffic
{
    public enum VehicleType
    {
        REGULAR,
        POLICE,
        FIRETRUCK,
        AMBULANCE,
        MAIL,
        GARBAGE
    }
}
