/*
 * Places the trees of a Unity TerrainData, plus optional hand-placed instances, as game objects in
 * the voxel terrain. ImportUnityTerrain appends one GameObjectInfo per tree prototype to Objects,
 * and each instance's prototypeIndex is checked against that count. CanStart imports once, then
 * merges the terrain's tree instances with HandPlacedObjects into one array whose positions are
 * normalised to the terrain size. Generate runs only for a block's first chunk. It turns every
 * instance back into world space and records those inside the block with a one-based object id, a
 * rotation in whole degrees and the height scale.
 */
using UnityEngine;
using TerrainEngine;

/// <summary>
/// 导入Unity地形资源
/// </summary>
public class UnityTerrainGameObjectConverter : GameObjectProcessor
{

    /// <summary>
    /// Unity Terrain Data
    /// </summary>
    public TerrainData UnityTerrain;

    /// <summary>
    /// Set before the terrain check, so CanStart loads at most once.
    /// </summary>
    private bool Loaded = false;

    /// <summary>
    /// Every tree instance, with positions normalised to 0 to 1 of TerrainSize.
    /// </summary>
    private TreeInstance[] Instances;

    /// <summary>
    /// 地形大小
    /// </summary>
    public Vector3 TerrainSize;

    /// <summary>
    /// Added to every instance position after it is scaled back to world units.
    /// </summary>
    public Vector3 PositionOffset;
    /// <summary>
    /// Instances given in world units relative to the terrain; GetInstance normalises them when
    /// CanStart loads.
    /// </summary>
    public CustomTreeInstance[] HandPlacedObjects;

    [System.Serializable]
    public struct CustomTreeInstance
    {
        /// <summary>
        /// Color tint used to Flicker tree leaves and distance billboards.
        /// </summary>
        public Color32 color;

        /// <summary>
        /// Height scale of the tree relative to its original size.
        /// </summary>
        public float heightScale;

        /// <summary>
        /// Lightmap color calculated in the Editor.
        /// </summary>
        public Color32 lightmapColor;

        /// <summary>
        /// Position of the tree in world space.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// Index of the 3D model in the TreePrototype array.
        /// </summary>
        public int prototypeIndex;

        /// <summary>
        /// Rotation of the tree around the Y axis in radians.
        /// </summary>
        public float rotation;

        /// <summary>
        /// Width scale of the tree relative to its original size.
        /// </summary>
        public float widthScale;

        /// <summary>
        /// Divides each axis by the terrain size, so a tree at x 256 on a 512-wide terrain becomes
        /// 0.5, matching Unity's normalised tree positions. Generate multiplies the size back in.
        /// </summary>
        public TreeInstance GetInstance(Vector3 TerrainSize)
        {
            Vector3 pos = position;
            pos.x = position.x / TerrainSize.x;
            pos.y = position.y / TerrainSize.y;
            pos.z = position.z / TerrainSize.z;
            return new TreeInstance()
            {
                color = color,
                heightScale = heightScale,
                lightmapColor = lightmapColor,
                position = pos,
                rotation = rotation,
                widthScale = widthScale,
                prototypeIndex=prototypeIndex
            };
        }
    }

    public UnityTerrainGameObjectConverter()
    {

    }
    public  override bool CanStart()
    {
        if (!Loaded)
        {
            Loaded = true;
            if (UnityTerrain == null)
            {
                Debug.LogError(name + " UnityTerrain is null. Can not start");
                return false;
            }
            ImportUnityTerrain();

            // The y size is heightmapScale.y, the terrain's height range, so a normalised y maps
            // back to a world height.
            TerrainSize = new Vector3(UnityTerrain.size.x, UnityTerrain.heightmapScale.y, UnityTerrain.size.z);
            // Starts from the terrain's own instances; hand-placed ones are appended after them.
            System.Collections.Generic.List<TreeInstance> list = new System.Collections.Generic.List<TreeInstance>(UnityTerrain.treeInstances);
            if (HandPlacedObjects != null)
            {
                for (int i = 0; i < HandPlacedObjects.Length; i++)
                {
                    list.Add(HandPlacedObjects[i].GetInstance(TerrainSize));
                }
            }

            Instances = list.ToArray();

            // Reads Container.Objects, which ImportUnityTerrain has ensured exists.
            Debug.Log("Loaded TreeInstance : " + Instances.Length+",GameObjects:"+Container.Objects.Count);
        }
        return base.CanStart();
    }

    public void ImportUnityTerrain()
    {
        // A container is added when none is set. An existing container that already lists objects
        // ends the import, so prototypes are added only once.
        if (Container == null)
        {
            Container = gameObject.AddComponent<GameObjectsContainer>();
            if (Container.Objects == null)
            {
                Container.Objects = new System.Collections.Generic.List<GameObjectInfo>();
            }

        }else if (Container != null && Container.Objects != null && Container.Objects.Count != 0)
        {
            return;
        }
        // Entries are appended to Objects in prototype order, with LOD off and fading on.
        foreach (TreePrototype prototype in UnityTerrain.treePrototypes)
        {
            GameObjectInfo Info = new GameObjectInfo();
            Info.Object = prototype.prefab;
            Info.UseLod = false;
            Info.UseFading = true;
            Objects.Add(Info);
        }

    }

    /// <summary>
    /// Registers extra prototypes and hand-placed instances. The instances only take effect when
    /// CanStart next loads, because Instances is built there.
    /// </summary>
    public void ImportUnityTerrain(TreePrototype[] Prototypes,CustomTreeInstance[] Instances)
    {
        if (Container == null)
        {
            Container = gameObject.AddComponent<GameObjectsContainer>();
            if (Container.Objects == null)
            {
                Container.Objects = new System.Collections.Generic.List<GameObjectInfo>();
            }
        }
        foreach (TreePrototype prototype in Prototypes)
        {
            // A prototype whose prefab name already resolves through GetInfo is skipped, so the
            // same prefab is not added twice.
            if (GetInfo(prototype.prefab.name) != null)
            {
                continue;
            }
            GameObjectInfo Info = new GameObjectInfo();
            Info.Object = prototype.prefab;
            Info.UseLod = false;
            Info.UseFading = true;
            Objects.Add(Info);
        }
        HandPlacedObjects = Instances;

    }

    public override bool Generate(ActionThread Thread, TerrainEngine.IWorldGenerator Parent, TerrainEngine.TerrainBlockServer BlockServer, TerrainEngine.TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
    {
        // Every instance is tested against the whole block, so the work is done once, for chunk 0
        // only.
        if (ChunkId != 0) return true;

        TerrainEngine.GameObjectDatas objects = Block.GetCustomData<GameObjectDatas>(InternalDataName);

        // Block bounds in world units: the start is the block's voxel origin times Scale.
        Vector3 start = new Vector3(Block.WorldX, Block.WorldY, Block.WorldZ) * Block.Information.Scale;
        Vector3 stop = start + new Vector3(Block.Information.BlockSizeX, Block.Information.BlockSizeY, Block.Information.BlockSizeZ);

        int x, y, z;
        Vector3 v;
        TreeInstance Instance;
        int ObjectCount = Objects.Count;
        for (int i = Instances.Length - 1; i >= 0; i--)
        {
            Instance = Instances[i];
            v = Instance.position;
            // Scales the normalised position back to world units, then shifts it by
            // PositionOffset.
            v.x *= TerrainSize.x;
            v.z *= TerrainSize.z;
            v.y *= TerrainSize.y;

            v.x += PositionOffset.x;
            v.y += PositionOffset.y;
            v.z += PositionOffset.z;

            // Only instances inside the half-open box from start to stop on all three axes are
            // placed.
            if (v.x >= start.x && v.y >= start.y && v.z >= start.z
                && v.x < stop.x && v.y < stop.y && v.z < stop.z
                )
            {


                // Voxel coordinates inside the block. For example, Scale 2 and an instance 9 units
                // past the start give voxel 4.
                x = (int)((v.x - start.x) / Block.Information.Scale);
                y = (int)((v.y - start.y) / Block.Information.Scale);
                z = (int)((v.z - start.z) / Block.Information.Scale);
                // Instances whose prototype index has no entry in Objects are skipped.
                if (Instance.prototypeIndex >= ObjectCount)
                {
                    continue;
                }
                // The id is stored as prototypeIndex + 1, so 0 can stay free to mean no object. The
                // rotation (radians) is stored in whole degrees, as the processor reads it.
                objects.SetByteIntFloat(x, y, z, (byte)(Instance.prototypeIndex + 1), (int)(Instance.rotation * Mathf.Rad2Deg), Instance.heightScale);
            }
        }

        return true;
    }

    public override TerrainEngine.IWorldGenerator.GeneratorTypes GetGeneratorType()
    {
        return TerrainEngine.IWorldGenerator.GeneratorTypes.GROUND;
    }

    public override TerrainEngine.IWorldGenerator GetGenerator()
    {
        return null;
    }
}
