/*
 * Terrain block script that only calls the TerrainBlockScript constructor.
 */
using TerrainEngine;
using UnityEngine;

public class MarchingBlockScript : TerrainBlockScript
{
    public MarchingBlockScript() : base()
    {
    }
}
