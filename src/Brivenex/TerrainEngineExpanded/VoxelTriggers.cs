/*
 * Trigger kinds as bit flags 1, 2, 4; no member has the default value 0.
 */
namespace Brivenex.TerrainEngineExpanded
{

    public enum VoxelTriggers
    {

        ON_ENTER = 1,
        ON_LEAVE = 2,
        ON_MOVE = 4

    }

}
