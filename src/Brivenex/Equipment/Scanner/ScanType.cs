/*
 * Scanner modes; NONE is last, value 5, so the default 0 is ROAD.
 */
namespace Brivenex.Equipment.Scanner
{
    public enum ScanType
    {
        ROAD,
        SIDEWALK,
        DESIGN,
        BLUEPRINT,
        CLEAR,
        NONE
    }
}
