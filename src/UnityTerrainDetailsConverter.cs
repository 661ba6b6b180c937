/*
 * Imports the mesh-based detail prototypes of a Unity TerrainData into a DetailsContainer and
 * scatters them over generated chunks. ImportUnityTerrain fills the container with one DetailInfo
 * per prototype whose prefab has a MeshFilter, taking the random scale range from the prototype's
 * widths and heights. It runs from OnInitManager and again from CanStart, and it does nothing once
 * the container has entries. CanStart then reads the density layer of each such prototype.
 * Generate maps each voxel column to a detail-map sample, picks the densest layer there, and
 * stores one object per column at ground height through the block's SimpleTypeDatas, using
 * Data.SimpleObjects as a shared buffer.
 */
using UnityEngine;
using TerrainEngine;

/// <summary>
/// Import Unity Terrain Details 
/// </summary>
public class UnityTerrainDetailsConverter : DetailProcessor
{

    /// <summary>
    /// Unity Terrain Data
    /// </summary>
    public TerrainData UnityTerrain;

    /// <summary>
    /// Set before the terrain check in CanStart, so loading is attempted only once, even if the
    /// terrain is missing.
    /// </summary>
    private bool Loaded = false;

    /// <summary>
    /// 原始数据
    /// </summary>
    private DetailPrototype[] Prototypes;

    /// <summary>
    /// One density map per mesh prototype, in prototype order, indexed [row z, column x] as Unity
    /// returns them.
    /// </summary>
    private int[][,] DetailsLayers;

    /// <summary>
    /// 地图大小
    /// </summary>
    private int SizeX;
    private int SizeY;

    /// <summary>
    /// 有贴图的Detail
    /// </summary>
    private int DetailsCount = 0;

    /// <summary>
    /// ProtoType贴图密度相对于地图
    /// </summary>
    private float TerrainResolution;

    /// <summary>
    /// Subtracted from world x and z before mapping into the detail map.
    /// </summary>
    public Vector3 PositionOffset;

    public UnityTerrainDetailsConverter()
    {

    }

    public override bool CanStart()
    {
        if (!Loaded)
        {
            Loaded = true;
            if (UnityTerrain == null)
            {
                Debug.LogError(name + " UnityTerrain is null.Can not start");
                return false;
            }

            Prototypes = UnityTerrain.detailPrototypes;
            SizeX = UnityTerrain.detailWidth;
            SizeY = UnityTerrain.detailHeight;
            // Detail samples per world unit. For example, detailResolution 512 on a 1024-wide
            // terrain gives 0.5.
            TerrainResolution = UnityTerrain.detailResolution / UnityTerrain.size.x;
            ImportUnityTerrain();

            // The layer array is sized from the container's entries, or 0 when there is no
            // container.
            int Length = Container != null ? Container.Details.Count : 0; ;
            DetailsLayers = new int[Length][,];
            Length = 0;
            // Layers are taken in prototype order, the same order ImportUnityTerrain adds entries,
            // so layer i pairs with entry i and with object Id i + 1.
            for(int i=0;i<UnityTerrain.detailPrototypes.Length;i++)
            {
                if (UnityTerrain.detailPrototypes[i].prototype != null && UnityTerrain.detailPrototypes[i].prototype.GetComponent<MeshFilter>() != null)
                {
                    DetailsLayers[Length] = UnityTerrain.GetDetailLayer(0, 0, SizeX, SizeY, i);
                    Length++;
                }
            }
            // DetailsCount bounds the layer scan in Generate.
            DetailsCount = Length;         
        }

        return base.CanStart();
    }

    /// <summary>
    /// The terrain's details are imported before the base initialises the container's entries.
    /// </summary>
    public override void OnInitManager(TerrainManager Manager)
    {
        if (UnityTerrain != null)
            ImportUnityTerrain();
        base.OnInitManager(Manager);
    }

    public void ImportUnityTerrain()
    {
        Debug.Log(name + ",Importing details " + UnityTerrain.detailPrototypes.Length);
        // Returns early when the container already has entries, so repeated calls from
        // OnInitManager and CanStart add nothing twice.
        if (Container != null && Container.Details != null && Container.Details.Count != 0)
        {
            return;
        }

        int Objects = 0;
        DetailsCount = 0;
        // Only prototypes whose prefab has a MeshFilter are counted; texture-only prototypes are
        // skipped here.
        for (int i = 0; i < UnityTerrain.detailPrototypes.Length; i++)
        {
            if (UnityTerrain.detailPrototypes[i].prototype != null && UnityTerrain.detailPrototypes[i].prototype.GetComponent<MeshFilter>() != null)
            {
                Objects++;
            }

        }
        Debug.Log(name + ",Objects :" + Objects);
        // With no mesh prototypes, no container is created and nothing is added.
        if (Objects == 0) { return; }

        if (Container == null)
        {
            // The container is added to this GameObject, and its list is created only if the new
            // component lacks one.
            Container = gameObject.AddComponent<DetailsContainer>();
            if (Container.Details == null)
            {
                Container.Details = new System.Collections.Generic.List<DetailInfo>();
            }

        }

        DetailsLayers = new int[Objects][,];
        DetailsCount = Objects;
        Objects = 0;
        foreach (DetailPrototype prototype in UnityTerrain.detailPrototypes)
        {
            if (prototype.prototype != null && prototype.prototype.GetComponent<MeshFilter>() != null)
            {
                DetailInfo Info = new DetailInfo();
                Info.Object = prototype.prototype.GetComponent<MeshFilter>();
                Info.RandomScale = new RandomInfo();
                Info.RandomScale.Enabled = true;
                // Width is used for both x and z, and height for y.
                Info.RandomScale.Min = new Vector3(prototype.minWidth, prototype.minHeight, prototype.minWidth);
                Info.RandomScale.Max = new Vector3(prototype.maxWidth, prototype.maxHeight, prototype.maxWidth);
                Info.HeightSide = HeightSides.BOTTOM;

                Container.Details.Add(Info);
                Objects++;
            }

        }

    }

    public override bool Generate(ActionThread Thread, TerrainEngine.IWorldGenerator Parent, TerrainEngine.TerrainBlockServer BlockServer, TerrainEngine.TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
    {
        int size = Block.Information.VoxelPerChunk;
        int OffsetX = ChunkX * size;
        int OffsetZ = ChunkZ * size;

        SimpleTypeDatas arrayData = Block.GetCustomData<SimpleTypeDatas>(InternalDataName);
        
        int x, z, y;
        float rx, rz;
        int TypeIndex = 0;
        int Length = 0;
        float v;
        int index = 0;
        int maxIndex = 0;
        // The highest layer index. With DetailsCount 0 it is -1, and the scan below finds nothing.
        int max0 = DetailsCount-1;
        for (x = 0; x < size; x++ )
        {
            // Sample column for this voxel: the block-wide voxel x plus the block's world x, minus
            // the offset, times the engine Scale and the samples per unit. For example, Scale 1
            // and 0.5 samples per unit put voxel 300 at sample 150.
            rx = (OffsetX + x +Block.WorldX-PositionOffset.x ) * TerrainManager.Instance.Informations.Scale * TerrainResolution;
            TypeIndex = (OffsetX + x) * Block.HeightMap.Size + OffsetZ;

            for (z = 0; z < size; z++,TypeIndex++)
            {
                rz = (OffsetZ + z + Block.WorldZ - PositionOffset.z) * TerrainManager.Instance.Informations.Scale * TerrainResolution;

                // Columns outside the detail map get no object.
                if (rx < 0 || rx >= SizeX || rz < 0 || rz >= SizeY)
                {
                    continue;
                }

                 // TypeIndex advances in the z loop header even on continue, so it stays equal to
                 // (OffsetX + x) * block size + OffsetZ + z, the column's index in the block's height map.
                 y = (int)Block.HeightMap.GetHeight(TypeIndex);
                // Columns with no ground height, or with ground at or above the block's top, are
                // skipped.
                if (y <= 0 || y >= Block.VoxelsPerAxis)
                    continue;

                Length = 0;
                maxIndex = 0;
                // The densest layer wins. Scanning downward with a strict greater-than sends a tie
                // to the higher index, and a density of 0 in every layer leaves maxIndex at 0.
                for ( index = max0; index >= 0; index--)
                {
                     v =DetailsLayers[index][(int)rz,(int)rx];
                     if (v > Length)
                     {
                         Length = (int)v;
                         maxIndex = index + 1;
                     }
                }
                // maxIndex is the layer index plus one, so 0 means no detail here.
                if (maxIndex != 0)
                {
                    Data.SimpleObjects.Add(new BiomeData.SimpleTempObject()
                    {
                        Id = (byte)maxIndex,
                        x = (ushort)(x + OffsetX),
                        y = (ushort)y,
                        z = (ushort)(z + OffsetZ)
                    });
                }
            }
        }

       
        if (Data.SimpleObjects.Count != 0)
        {
            // Only chunks that produced objects are written to the block's data.
            arrayData.SetObjects(Data.SimpleObjects, ChunkX, ChunkZ);
        }
        // The list is shared through the biome data, so it is emptied after every chunk, written
        // or not.
        Data.SimpleObjects.ClearFast();
        return true;
    }

    public override TerrainEngine.IWorldGenerator.GeneratorTypes GetGeneratorType()
    {
        return TerrainEngine.IWorldGenerator.GeneratorTypes.GROUND;
    }

    public override TerrainEngine.IWorldGenerator GetGenerator()
    {
        // Returns null, so this processor provides no separate generator.
        return null;
    }
}
