/*
 * Mesh display styles: plain and translucent colours, one per road shape, sidewalk, grids and
 * triangle overlays.
 */
namespace Brivenex.Mesh
{
    public enum MeshStyle
    {
        NONE,
        BLUE,
        RED,
        GREY_ALPHA_50,
        PINK_ALPHA_50,
        ROAD_SINGLE,
        ROAD_CROSSWALK,
        ROAD_TURN,
        ROAD_THREE_WAY,
        ROAD_FOUR_WAY,
        SIDEWALK,
        Grid,
        GridInvalid,
        TRIANGLES_WHITE,
        TRIANGLES_RED
    }
}
