/*
 * Sets up the 2D terrain: InitTextures numbers each palette entry by its index, then derives its
 * tile data, affinity and background ids and decoded UVs. CreateTerrain and CreatePalette supply
 * the 2D block and palette types. GenerateLight is a flag the modify tool toggles.
 */
using UnityEngine;
using TerrainEngine;

public class Voxel2DManager : TerrainManager
{
    public int Depth = 4;
    public Shader TileShader;
    public override bool InitTextures()
    {
        SetTerrainOption(TerrainOptions.COMBINE_CHUNKS,false);
        if (TileShader == null)
            TileShader = Shader.Find("Transparent/Diffuse");
        Voxel2DPalette Palette = this.Palette as Voxel2DPalette;
        // Types are set in their own pass, so every entry is numbered before any entry is
        // processed.
        for (int i = 0; i < Palette.VoxelBlocks.Length; i++)
        {
            if (Palette.VoxelBlocks[i] != null)
                Palette.VoxelBlocks[i].Type = i;
        }
        for (int i = 0; i < Palette.VoxelBlocks.Length; i++)
        {
            if (Palette.VoxelBlocks[i] != null)
            {

                // Generate must run before DecodeUvs, which sizes its table from the tile counts
                // Generate computes.
                Palette.VoxelBlocks[i].Generate(TileShader);
                Palette.VoxelBlocks[i].TypeAffinityId = this.Palette.GetVoxelId(Palette.VoxelBlocks[i].TypeAffinity);
                Palette.VoxelBlocks[i].BackgroundTileId = this.Palette.GetVoxelId(Palette.VoxelBlocks[i].BackGroundTile);
                if (Palette.VoxelBlocks[i].Decoder != null)
                {
                    Palette.VoxelBlocks[i].Decoder.GenerateFlags();
                    Palette.VoxelBlocks[i].Uvs = Palette.VoxelBlocks[i].Decoder.DecodeUvs(Palette.VoxelBlocks[i]);
                }
            }
        }
        return true;
    }
    
    public override TerrainEngine.TerrainBlock CreateTerrain()
    {
        return new Voxel2DBlock(this);
    }

    public override IVoxelPalette CreatePalette()
    {
        // An existing palette in the scene is reused; otherwise one is added to a new GameObject.
        Voxel2DPalette tmp = FindObjectOfType(typeof(Voxel2DPalette)) as Voxel2DPalette;
        if (tmp != null)
        {
            Debug.LogWarning("Using existing Palette :" + tmp);
        }
        else
        {
            GameObject tmpob = new GameObject();
            tmp = tmpob.AddComponent<Voxel2DPalette>();
        }
        tmp.name = "3-Palette";
        Palette = tmp;
        return tmp;
    }
    public bool GenerateLight;
}
