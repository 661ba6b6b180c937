/*
 * Imports the texture-based detail prototypes of a Unity TerrainData as grass and scatters them
 * over generated chunks. ImportUnityTerrain fills a GrassContainer with one plane-type GrassInfo
 * per prototype that has a texture, taking the random scale range from the prototype's widths and
 * heights. It runs from OnInitManager and again from CanStart, and it does nothing once the
 * container has entries. CanStart then reads one density layer per textured prototype and derives
 * the sampling resolution when it is zero. Generate maps each voxel column to a detail-map sample,
 * picks the densest layer, and stores one grass object per column at ground height through the
 * block's SimpleTypeDatas.
 */
using UnityEngine;
using TerrainEngine;

/// <summary>
/// Import Unity Terrain Grass 
/// </summary>
public class UnityTerrainGrassConverter : GrassProcessor
{

    /// <summary>
    /// Unity Terrain Data
    /// </summary>
    public TerrainData UnityTerrain;

    /// <summary>
    /// Detail-map samples per voxel. When it is 0, CanStart derives it from the terrain and the
    /// engine Scale.
    /// </summary>
    public float TerrainResolution;

    /// <summary>
    /// Set before the terrain check, so CanStart loads at most once.
    /// </summary>
    private bool Loaded = false;

    /// <summary>
    /// 原始数据
    /// </summary>
    private DetailPrototype[] Prototypes;

    /// <summary>
    /// One density map per textured prototype, in prototype order, indexed [row z, column x].
    /// </summary>
    private int[][,] GrassLayers;

    /// <summary>
    /// 地图大小
    /// </summary>
    private int SizeX;
    private int SizeY;

    /// <summary>
    /// 有贴图的Grass数量
    /// </summary>
    private int GrassCount = 0;


    /// <summary>
    /// Subtracted from world x and z before mapping into the detail map.
    /// </summary>
    public Vector3 PositionOffset;

    public UnityTerrainGrassConverter()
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

            float scale = TerrainManager.Instance.Informations.Scale;
            Prototypes = UnityTerrain.detailPrototypes;
            SizeX = UnityTerrain.detailWidth;
            SizeY = UnityTerrain.detailHeight;
            if (TerrainResolution == 0)
            {
                // For example, detailResolution 1024 on a 1024 terrain with Scale 2 gives 2, so
                // voxel 100 (200 units) reads sample 200.
                TerrainResolution = UnityTerrain.detailResolution / UnityTerrain.size.x;
                TerrainResolution *= scale;
            }

         
            ImportUnityTerrain();

            // ImportUnityTerrain always leaves a container here. The layer array is sized from its
            // grass entries, and the Length check below keeps the index within that size.
            int Length = Container.Grass.Count; ;
            GrassLayers = new int[Length][,];
            Length = 0;
            // Layers follow prototype order, so layer i pairs with grass entry i and with object
            // Id i + 1 when ImportUnityTerrain filled the container.
            for (int i = 0; i < UnityTerrain.detailPrototypes.Length; i++)
            {
                if (UnityTerrain.detailPrototypes[i].prototypeTexture != null && Length < GrassLayers.Length)
                {
                    GrassLayers[Length] = UnityTerrain.GetDetailLayer(0, 0, SizeX, SizeY, i);
                    Length++;
                }
            }
            // GrassCount bounds the layer scan in Generate.
            GrassCount = Length;
        }

        return base.CanStart();
    }

    /// <summary>
    /// The terrain's grass are imported before the base initialises the container's entries.
    /// </summary>
    public override void OnInitManager(TerrainManager Manager)
    {
        if (UnityTerrain != null)
            ImportUnityTerrain();
        base.OnInitManager(Manager);
    }

    public void ImportUnityTerrain()
    {
        Debug.Log(name + ",Importing Grass " + UnityTerrain.detailPrototypes.Length);
        // Returns early when the container already has grass, so repeated calls add nothing twice.
        if (Container != null && Container.Grass != null && Container.Grass.Count != 0)
        {
            return;
        }

        int Objects = 0;
        GrassCount = 0;
        for (int i = 0; i < UnityTerrain.detailPrototypes.Length; i++)
        {
            // Only prototypes with a texture are counted; mesh prototypes are skipped here.
            if (UnityTerrain.detailPrototypes[i].prototypeTexture != null)
            {
                Objects++;
            }

        }
        Debug.Log(name + ",Objects :" + Objects);

        // The container is created even when no prototype has a texture, and CanStart reads
        // Container.Grass.Count afterwards.
        if (Container == null)
        {
            Container = gameObject.AddComponent<GrassContainer>();
            if (Container.Grass == null)
            {
                Container.Grass = new System.Collections.Generic.List<GrassInfo>();
            }

        }

        if (Objects == 0) { return; }

        GrassCount = Objects;
        Objects = 0;
        foreach (DetailPrototype prototype in UnityTerrain.detailPrototypes)
        {
            if (prototype.prototypeTexture != null)
            {
                GrassInfo Info = new GrassInfo();
                Info.Texture = prototype.prototypeTexture;
                Info.RandomScale = new RandomInfo();
                Info.RandomScale.Enabled = true;
                // Width is used for both x and z, and height for y.
                Info.RandomScale.Min = new Vector3(prototype.minWidth, prototype.minHeight, prototype.minWidth);
                Info.RandomScale.Max = new Vector3(prototype.maxWidth, prototype.maxHeight, prototype.maxWidth);
                Info.HeightSide = HeightSides.BOTTOM;

                // Every imported grass gets the same plane settings and the PLANES type.
                Info.PlaneMin = 8;
                Info.PlaneMax = 16;
                Info.GrassType = GrassTypes.PLANES;

                Container.Grass.Add(Info);
                Objects++;
            }

        }

    }

    public override  bool Generate(ActionThread Thread, TerrainEngine.IWorldGenerator Parent, TerrainEngine.TerrainBlockServer BlockServer, TerrainEngine.TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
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
        // The highest layer index. With GrassCount 0 it is -1, and the scan below finds nothing.
        int max0 = GrassCount-1;
        for (x = 0; x < size; x++)
        {
            // Sample column: the block-wide voxel x plus the block's world x, minus the offset,
            // times TerrainResolution. No separate Scale factor is applied here; a derived
            // TerrainResolution already includes it.
            rx = (OffsetX + x + Block.WorldX - PositionOffset.x) * TerrainResolution;
            TypeIndex = (OffsetX + x) * Block.HeightMap.Size + OffsetZ;
            for (z = 0; z < size; z++, TypeIndex++)
            {
                rz = (OffsetZ + z + Block.WorldZ - PositionOffset.z) * TerrainResolution;

                // Columns outside the detail map get no grass.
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
                // to the higher index, and zero density everywhere leaves maxIndex at 0.
                for (index = max0; index >= 0; index--)
                {
                    v = GrassLayers[index][(int)rz, (int)rx];
                    if (v > Length)
                    {
                        Length = (int)v;
                        maxIndex = index + 1;
                    }
                }
                // maxIndex is the layer index plus one, so 0 means no grass in this column.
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

        // Only chunks that produced grass are written to the block's data.
        if (Data.SimpleObjects.Count != 0)
        {
            arrayData.SetObjects(Data.SimpleObjects, ChunkX, ChunkZ);
        }
        // The list is shared through the biome data, so it is emptied after every chunk.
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
