/*
 * Values are powers of two, so they can be OR-ed as bit flags; NONE is 0.
 */
namespace Brivenex.TerrainEngineExpanded
{
    public enum EventTypes
    {
        NONE = 0,
        ACTIVE = 1,
        DISABLE = 2,
        TOGGLE = 4,
        INSTANTIATE = 8
    }
}
