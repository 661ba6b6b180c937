using TerrainEngine;
using UnityEngine;

/// <summary>
/// The Marching Algorithm TerrainManager.
/// Contains the MarchingPalette<br />
/// Library Path : <br />
/// TerrainManager/<br />
/// &nbsp;&nbsp;&nbsp;Palette (Will be automatically set if not)/<br />
/// Where to attach : <br />
/// NewMesh.cs : <br />
/// TerrainBlock : <br />
/// Block : MarchingBlock.<br />
/// BlockScript : MarchingBlockScript.<br />
/// VoxelAlgorithm : MarchingStaircaseAlgorithm (for only the staircase algorithm).<br />
/// FluidManager : FluidMarchingConstructor.<br />
/// </summary>
public class MarchingManager : TerrainManager
{
    public MarchingManager(): base()
    {

    }

    /// <summary>
    /// Every terrain block this manager creates is a MarchingBlock bound to it.
    /// </summary>
    public override TerrainBlock CreateTerrain()
    {
        return new MarchingBlock(this);
    }

    public override IVoxelPalette CreatePalette()
    {
        // A palette already in the scene is reused. Otherwise a new object is made. Either way it
        // is renamed and stored as Palette.
        MarchingPalette MP = FindObjectOfType(typeof(MarchingPalette)) as MarchingPalette;
        if (MP != null)
        {
            Debug.LogWarning("Using existing Palette :" + MP);
        } else
        {
            GameObject TempObject = new GameObject();
            MP = TempObject.AddComponent<MarchingPalette>();
        }
        MP.name = "3-Palette";
        Palette = MP;
        return MP;
    }

    public override IVoxelArray GetVoxelArray(int VoxelPerChunk, int ChunkPerBlock)
    {
        // The pool key includes both sizes, so arrays built for different chunk dimensions are
        // never shared.
        return PoolManager.Pool.GetData<MarchingVoxelArray>("MarchingVoxelArray" + VoxelPerChunk + "," + ChunkPerBlock, false);
    }
}
