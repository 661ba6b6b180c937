/*
 * Turns a Unity TerrainData heightmap into voxel terrain heights. CanStart reads the heightmap
 * once into a flat array (row x, column z) and derives HeightScale, HeightOffset and Resolution
 * when they are zero; it must run before GetHeight or Generate, which read that array. Both sample
 * it the same way: the position minus PositionOffset is divided by Resolution to find a cell, the
 * cell is interpolated over one of its two triangles, and the result is scaled, offset and raised
 * by PositionOffset.y. Generate writes one height per voxel column of a chunk into both the
 * block's height map and the biome data, and positions outside the heightmap get height 0.
 */
using UnityEngine;
using TerrainEngine;

/// <summary>
/// Unity terraintool Converter
/// </summary>
public class UnityTerrainConverterProcessor : IBlockProcessor
{

    /// <summary>
    /// Unity Terrain Data
    /// </summary>
    public TerrainData UnityTerrain;

    /// <summary>
    /// Heights as Unity returns them (normalised 0 to 1), stored at x * SizeZ + z. Null means not
    /// loaded yet.
    /// </summary>
    private float[] HeightMap;

    private float[,,] SplatMap;
    /// <summary>
    /// Scale
    /// </summary>
    public float HeightScale;

    /// <summary>
    /// Offset
    /// </summary>
    public float HeightOffset;

    /// <summary>
    /// Voxel 大小相对于Terrain
    /// </summary>
    public float Resolution;

    /// <summary>
    /// Its x and z are subtracted before sampling, and its y is added to every in-range height.
    /// </summary>
    public Vector3 PositionOffset;

    private int SizeX;
    private int SizeZ;


    public UnityTerrainConverterProcessor()
    {

    }

    public override bool CanStart()
    {
        // Loading runs only while HeightMap is null, so it happens once. A missing terrain leaves
        // the array null, so a later call tries again.
        if (HeightMap == null)
        {
            if (UnityTerrain == null)
            {
                Debug.LogError(" No Unity Terrain. Can not start");
                return false;
            }

            var scale=TerrainManager.Instance.Informations.Scale;
            // GetHeights returns a [row, column] array, so h[z, x] below transposes it into the
            // x-major HeightMap.
            var h=UnityTerrain.GetHeights(0, 0, UnityTerrain.heightmapWidth, UnityTerrain.heightmapHeight);
            SizeX = h.GetLength(0);
            SizeZ = h.GetLength(1);

            HeightMap = new float[SizeX * SizeZ];
            for (int x = 0; x < SizeX; x++)
            {
                for (int z = 0; z < SizeZ; z++)
                {
                    HeightMap[x * SizeZ + z] =h[z, x];
                }
            }
            SplatMap = UnityTerrain.GetAlphamaps(0, 0, UnityTerrain.alphamapWidth, UnityTerrain.alphamapHeight);

            // A zero HeightScale means derive it. The terrain's world height range divided by the
            // engine Scale turns normalised heights into voxel units, and a fixed offset of 0.5 is
            // added.
            if(HeightScale==0)
            {
                HeightScale = UnityTerrain.heightmapScale.y / scale;
                HeightOffset = 0.5f;
            }
            // A Resolution of zero means derive it as voxels per heightmap cell. For example, size
            // 1024, 513 samples (512 cells) and Scale 1 give 2.0.
            if (Resolution==0)
            {
                Resolution = UnityTerrain.size.x / (SizeX - 1) /scale;
            }

            Debug.Log("HeightMap Size :" + SizeX + ",TerrainSize:" + UnityTerrain.size.x);
        }
        return base.CanStart();
    }


    /// <summary>
    /// Samples at integer voxel coordinates using the loaded sizes and settings. Type is always set
    /// to 1.
    /// </summary>
    public float GetHeight(int px, int pz, ref byte Type)
    {
        Type = 1;
        return GetHeight(px, pz, SizeX, SizeZ,PositionOffset.x, PositionOffset.y, PositionOffset.z, HeightScale, HeightOffset);
    }


    public float GetHeight(float px, float pz, int SizeX, int SizeZ,float OffsetX,float OffsetY,float OffsetZ,float Scale,float HeightOffset)
    {
        px -= OffsetX;
        pz -= OffsetZ;

        int x = (int) (px / Resolution); 
        int z = (int) (pz / Resolution);

        // The last row and column are excluded because the interpolation reads neighbours at x + 1
        // and z + 1. Any position outside returns 0, with no offset added.
        if (x < 0 || z < 0 || x >= SizeX - 1 || z >= SizeZ - 1) 
            return 0f;
        
        // u and v are the fractional position inside the cell.
        float u = ((float) px / Resolution) - x;
        float v = ((float) pz / Resolution) - z;
        float result = 0f;

         // The cell is split along its diagonal. Below it, corner (x, z) is the base and the steps
         // toward (x+1, z) and (x, z+1) are added. For example, u 0.25 and v 0.5 give h plus a
         // quarter of the x step plus half of the z step.
         if (u + v  <1f)
         {
             float h = HeightMap[x * SizeZ + z];
             result = h;
             result += (HeightMap[(x + 1) * SizeZ + z] - h) * u;
             result += (HeightMap[x * SizeZ + z + 1] - h) * v;
         }
         else
         {
             // Above the diagonal, the far corner (x+1, z+1) is the base and the two shared
             // corners are weighted by 1 - v and 1 - u, so both triangles give the same height
             // along the diagonal.
             float h = HeightMap[(x + 1) * SizeZ + z + 1];
             result = h;
             result += (HeightMap[(x + 1) * SizeZ + z] - h) * (1f - v);
             result += (HeightMap[x * SizeZ + z + 1] - h) * (1f - u);
         }
        return (result * Scale) + HeightOffset+OffsetY;
    }

    public override bool Generate(ActionThread Thread, TerrainEngine.IWorldGenerator Parent, TerrainEngine.TerrainBlockServer BlockServer, TerrainEngine.TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
    {
        int size = Block.Information.VoxelPerChunk;
        int OffsetX = ChunkX * size;
        int OffsetZ = ChunkZ * size;


        int x, z, z1, x1, px;
        float y = 0;
        float u, v, h, h1;
        
        // The chunk's biome data is sized to the chunk before its height map is filled.
        Data.SetResolution(size, 1, 2);
        Data.GetBiomes();

        float offX = PositionOffset.x;
        float offY = PositionOffset.y;
        float offZ = PositionOffset.z;

        float aScale = this.HeightScale;
        float aOffset = this.HeightOffset;

        float aRes = Resolution;

       // Block heights are initialised before the per-column writes below.
       Block.InitHeight();

        for (x = 0; x < size; x++)
        {
            px = Block.WorldX + x;
            // The x position fed into the same cell lookup as GetHeight, which is inlined here
            // with cached settings.
            float pzB = (OffsetX + px)- offX;

            for (z = 0; z < size; z++)
            {

                float pz = (OffsetZ + Block.WorldZ + z) - offZ;


                x1 = (int)(pzB / aRes);
                z1 = (int)(pz / aRes);
                // Same bounds rule as GetHeight: outside the heightmap, or in its last row or
                // column, the height is 0.
                if (x1 < 0 || z1 < 0 || x1 >= SizeX - 1 || z1 >= SizeZ - 1)
                {
                    y = 0;
                }
                else
                {
                    u = (pzB / aRes) - x1;
                    v = (pz / aRes) - z1;
                    float result = 0;

                    if (u + v < 1f)
                    {
                        h = HeightMap[x1 * SizeZ + z1];
                        result = h;
                        result += (HeightMap[(x1 + 1) * SizeZ + z1] - h) * u;
                        result += (HeightMap[x1 * SizeZ + z1 + 1] - h) * v;
                    }
                    else
                    {
                        h1 = HeightMap[(x1 + 1) * SizeZ + z1 + 1];
                        result = h1;
                        result += (HeightMap[(x1 + 1) * SizeZ + z1] - h1) * (1.0f - v);
                        result += (HeightMap[x1 * SizeZ + z1 + 1] - h1) * (1.0f - u);
                    }
                    // The same scaling as GetHeight: normalised height times scale, plus the
                    // height offset and PositionOffset.y.
                    y =( result * aScale) + aOffset + offY;
                }

                // The block height map takes block-wide coordinates (chunk offset plus x and z),
                // while the biome data takes chunk-local x and z.
                Block.HeightMap.SetHeight(OffsetX + x, OffsetZ + z, y, 1);           
                Data.HeightMap.Set (x,z,y);
            }
        }
        // The block is marked dirty only after every column is written.
        Block.Dirty = true;

        return true;
    }

    public override TerrainEngine.IWorldGenerator.GeneratorTypes GetGeneratorType()
    {
        return TerrainEngine.IWorldGenerator.GeneratorTypes.TERRAIN;
    }
}
