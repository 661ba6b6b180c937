/*
 * Names a coordinate axis, or NONE, which is value 3.
 */
namespace Brivenex.City.Traffic
{
    public enum Axis
    {
        X, Y, Z,
        NONE
    }
}
