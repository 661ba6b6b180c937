/*
 * Names the construction steps for a section, from foundation and wall framing through covers,
 * paint, roof, stairs and road pieces.
 */
namespace Brivenex.City.Construction
{
    public enum SectionAction
    {
        FOUNDATION,
        SOLE_PLATE,
        TOP_PLATE,
        CORNER_STUD,
        STUD,
        KING_STUD,
        TRIMMER,
        HEADER,
        CRIPPLE_STUD,
        SILL,
        ITEM,
        WALL_COVER,
        FLOOR_COVER,
        WALL_PAINT,
        FLOOR_PAINT,

        ROOF,

        STAIRCASE,

        ROAD,
        INTERSECTION,
        SIDEWALK
    }
}
