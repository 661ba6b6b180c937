/*
 * Classifies construction sections, such as base, mesh, item, roof and road or sidewalk frames.
 */
namespace Brivenex.City.Construction
{
    public enum SectionType
    {
        BASE,
        MESH,
        INDEXED,
        ITEM,
        ROOF,
        ROAD_FRAME,
        SIDEWALK_FRAME
    }
}
