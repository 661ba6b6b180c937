/*
 * Comparison modes; EQUAL is 0 and the default.
 */
namespace Brivenex.TerrainEngineExpanded
{
    public enum CompareType
    {
        EQUAL,
        DIFFFERENT,
        DIFFERENT_OR_VOLUME,
        EMPTY_OR_VOLUME
    }
}
