/*
 * A voxel-specific TerrainBlockScript that adds no members of its own.
 */
using TerrainEngine;
using UnityEngine;

public class VoxelBlockScript : TerrainBlockScript
{
}
