/*
 * Shape of a terrain modification, cube or sphere; CUBE is the default.
 */
namespace Brivenex.TerrainEngineExpanded
{
    public enum ModificationStyle
    {
        CUBE,
        SPHERE
    }
}
