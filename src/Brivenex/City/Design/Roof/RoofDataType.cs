/*
 * Keys for the roof settings that can be adjusted: style dimensions, then parapet and dormer
 * toggles and sizes.
 */
namespace Brivenex.City.Design.Roof
{
    public enum RoofDataType
    {
        /// <summary>
        /// NONE is 0, the default, and marks no setting.
        /// </summary>
        NONE,
        STYLE_HEIGHT,
        STYLE_MANSARD_BASE_DEPTH,
        STYLE_MANSARD_TOP_DEPTH,
        STYLE_DIRECTION,
        STYLE_TEETH,
        STYLE_SEGMENTS,
        PARAPET_TOGGLE,
        PARAPET_HEIGHT,
        PARAPET_FRONT_DEPTH,
        PARAPET_BACK_DEPTH,
        DORMER_TOGGLE,
        DORMER_HEIGHT,
        DORMER_HEIGHT_RATIO,
        DORMER_WIDTH,
        DORMER_SPACING,
        DORMER_ROOF_HEIGHT
    }
}
