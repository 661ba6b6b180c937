/*
 * Which side of the road traffic keeps to; RIGHT is the default.
 */
namespace Brivenex.City.Traffic
{
    public enum DriveSide
    {
        RIGHT,
        LEFT
    }
}
