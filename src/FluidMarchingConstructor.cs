/*
 * Builds marching-cubes meshes for one fluid type per chunk and spawns splash and waterfall
 * particle objects as the fluid flows. GenerateMesh calls GetInterpolations to copy fluid type and
 * volume from FluidInterpolations into a pooled MarchingVoxelArray. It then marks which cells are
 * enclosed, hands the array to IMarchingCubesAlgorithm.Generate and packs the result into pooled
 * mesh data. OnPreApply, CheckParticlesCollisions and Collide roll random chances to queue
 * particle objects, while OnCascade and OnFlowDone feed and refresh a WaterfallConstructor kept
 * per chunk in the fluid data. OnStart resolves the pools that the other methods read, so it has
 * to run before them.
 */
using TerrainEngine;
using UnityEngine;
using LibNoise;
public class FluidMarchingConstructor : FluidMeshConstructor
{
    /// <summary>
    /// Chance out of 100, compared against FRandom.randomIntAbs(100), used when fluid fills a block
    /// that held none before. When it is 0, OnPreApply tests the cell in the flow direction as
    /// ground instead.
    /// </summary>
    public float OnNewBlockPctChance = 50.00f; //% of chances to start the water collistion particle on new block apply
    /// <summary>
    /// Chance rolled by CheckParticlesCollisions when the flow meets a non-empty cell of another
    /// type.
    /// </summary>
    public float OnGroundCollisionPctChance = 50.00f;
    /// <summary>
    /// Chance rolled when an already filled block meets a neighbour that flows back into it with
    /// more volume.
    /// </summary>
    public float OnWaterCollisionPctChance = 50.00f;
    /// <summary>
    /// Passed to each collision particle action in Collide.
    /// </summary>
    public float RemoveTime = 1.00f;
    /// <summary>
    /// Cap on created objects, checked in Collide only when the particle pool has no queued object
    /// to reuse.
    /// </summary>
    public int MaxParticlesObjects = 500;
    [HideInInspector]
    public PoolInfoRef FluidPool;
    public GameObject CollisionParticles;
    public GameObject WaterfallParticles;
    /// <summary>
    /// Pool id for CollisionParticles, set in OnStart only when that prefab is assigned. Collide
    /// indexes GameObjectPool.Pools with it.
    /// </summary>
    private int ObjectPool;
    [HideInInspector]
    public int WaterfallPool = -1;
    /// <summary>
    /// Supplies the remove actions that WaterfallConstructor queues for the waterfalls it drops.
    /// </summary>
    public PoolInfoRef RemoveCascadePool;
    FastRandom FRandom = new FastRandom(1852);
    /// <summary>
    /// Radius in world units within which a waterfall and a registered point count as the same
    /// place.
    /// </summary>
    public float MinWaterFallDistance = 4;

    public FluidMarchingConstructor() : base()
    {
        
    }

    #region Pool

    public override void OnStart()
    {
        // FluidPool supplies the create actions for both collision particles and waterfalls.
        FluidPool = PoolManager.Pool.GetPool("FluidParticle");
        RemoveCascadePool = PoolManager.Pool.GetPool("GameObjectPoolRemoveAction");
        if (CollisionParticles == null)
        {
            // With no prefab the three chances are zeroed and ObjectPool is left unresolved.
            OnNewBlockPctChance = OnGroundCollisionPctChance = OnWaterCollisionPctChance = 0;
        } else
        {
            ObjectPool = GameObjectPool.GetPoolId(CollisionParticles.name, true);
        }
        if (WaterfallParticles != null)
        {
            WaterfallPool = GameObjectPool.GetPoolId(WaterfallParticles.name, true);
        }
    }

    #endregion

    public override IMeshData GenerateMesh(ActionThread Thread, TerrainBlock Terrain, int ChunkId, FluidDatas FData, FluidInterpolation FluidInterpolations, FluidInformation FInfo,byte Type)
    {
        // The array comes from the thread pool and is closed when no material is active or once
        // the mesh has been generated.
        MarchingVoxelArray Interpolations = GetInterpolations(Thread, Terrain as MarchingBlock, ChunkId, FluidInterpolations, TerrainManager.Instance.Palette.DataCount, Type);
        // No cell of this fluid type had FLUID info, so there is nothing to mesh.
        if (Interpolations.MaterialCount == 0)
        {
            Interpolations.Close();
            return null;
        }
        TempMeshData TempData = Thread.Pool.GetData<TempMeshData>("TempMeshData",false);
        // Sized from the material count found by GetInterpolations. This array later becomes
        // NewData.Indices.
        TempData.CurrentIndices = PoolManager.UPool.GetIndicesArray(Interpolations.MaterialCount);
        // The count is rebuilt so that it covers only the requested Type, which gives at most one
        // material.
        Interpolations.MaterialCount = 0;
        TempData.TempMaterials.Clear();
        if (Interpolations.ActiveSubMesh[Type])
        {
            TempData.TempMaterials.Add(TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(Type).MaterialInfo);
            Interpolations.MaterialCount++;
        }
        IMeshData NewData = PoolManager.UPool.GetCompleteMeshData();
        NewData.Materials = PoolManager.UPool.GetMaterials(TempData.TempMaterials);
        // Reset again before generation starts.
        Interpolations.MaterialCount = 0;
        // Each axis holds VoxelPerChunk + 2 cells. With 16 voxels per chunk that is 18 * 18 * 18 =
        // 5832 cells, the same size GetInterpolations initialised.
        int X = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        int Y = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        int Z = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        MarchingInterpolationInfo MI = null;
        // A cell is open when its Right, Left, Forward, Backward or Top neighbour holds a non-zero
        // type other than Type, or when the cell itself is empty. Otherwise it is enclosed, and
        // the Bottom neighbour is not consulted. For example, a fluid cell beside a cell of
        // another non-zero type is marked open.
        for (int i = ((X * Y) * Z) - 1; i >= 0; i--)
        {
            MI = Interpolations.Temp[i];
            if (MI.Right != null && MI.Right.VType != 0 && MI.Right.VType != Type)
            {
                MI.Enclose = false;
            } else if (MI.Left != null && MI.Left.VType != 0 && MI.Left.VType != Type)
            {
                MI.Enclose = false;
            } else if (MI.Forward != null && MI.Forward.VType != 0 && MI.Forward.VType != Type)
            {
                MI.Enclose = false;
            } else if (MI.Backward != null && MI.Backward.VType != 0 && MI.Backward.VType != Type)
            {
                MI.Enclose = false;
            } else if (MI.Top != null && MI.Top.VType != 0 && MI.Top.VType != Type)
            {
                MI.Enclose = false;
            } else if (MI.VType == 0)
            {
                MI.Enclose = false;
            } else
            {
                MI.Enclose = true;
            }
        }
        if (Interpolations.ActiveSubMesh[Type])
        {
            // Colors and UVs follow the bits of DefaultMeshState, and optimisation follows the
            // MARCHING_OPTIMIZE_MESH terrain option.
            Interpolations.BorderChunk = TerrainChunk.IsBorder(Terrain.Information.ChunkPerBlock, ChunkId);
            Interpolations.OptimizeMesh = (TerrainManager.Instance.HasTerrainOption(TerrainManager.TerrainOptions.MARCHING_OPTIMIZE_MESH));
            Interpolations.CheckBorders = true;
            Interpolations.SmoothTransition = true;
            Interpolations.GenerateColors = (TerrainManager.Instance.DefaultMeshState & MeshDataStates.COLORS) == MeshDataStates.COLORS;
            Interpolations.GenerateUV = (TerrainManager.Instance.DefaultMeshState & MeshDataStates.UV) == MeshDataStates.UV;
            // Generate writes into TempData's lists, which are copied into NewData right after.
            IMarchingCubesAlgorithm.Generate(Thread, Interpolations, TerrainManager.Instance.Palette, TerrainManager.Instance.Informations, Terrain.GetChunkWorldPosition(ChunkId), ref TempData, ref NewData, Type);
            Interpolations.Close();
        }
        // The lists are copied into arrays, but the indices array is assigned as is, so NewData
        // now holds it.
        NewData.Vertices = TempData.Vertices.ToArray();
        NewData.UVs = TempData.Uvs.ToArray();
        NewData.Indices = TempData.CurrentIndices;
        NewData.Normals = TempData.Normals.ToArray();
        NewData.Colors = TempData.Colors.ToArray();
        // An invalid result returns the indices array and the mesh data to their pools and yields
        // null, the same result as an empty chunk.
        if (!NewData.IsValid())
        {
            PoolManager.UPool.CloseIndicesArray(NewData.Indices);
            NewData.Close();
            NewData = null;
        }
        // TempData returns to the thread pool on both paths, after its lists have been copied.
        TempData.Close();
        return NewData;
    }

    public MarchingVoxelArray GetInterpolations(ActionThread Thread, MarchingBlock Block, int ChunkId, FluidInterpolation FluidInterpolations, int PaletteCount, byte Type)
    {
        byte VT;
        // n is the padded edge length. The flat index ID addresses the same cell in VA.Temp and in
        // FluidInterpolations.Temp, so both must use one layout.
        int n = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        MarchingVoxelArray VA = Thread.Pool.GetData<MarchingVoxelArray>("MarchingVoxelArray", false);
        VA.Init(n, n, n, (ushort)2, PaletteCount);
        MarchingInterpolationInfo MTop = null;
        FluidTempBlock FT = null;
        MarchingInformation MInfo = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(Type);
        int ID = (n * n * n) - 1;
        for (; ID >= 0; ID--)
        {
            MTop = VA.Temp[ID];
            // Pooled cells keep values from earlier use, so state and indices are cleared before
            // filling.
            MTop.State = MarchingInterpolationInfo.InterpolationState.NONE;
            MTop.ClearIndices();
            FT = FluidInterpolations.Temp[ID];
            VT = MTop.VType = FT.Type;
            // A cell with no backing block is flagged as a border cell.
            MTop.Border = FT.Block == null;
            if (VT == Type)
            {
                MTop.Info = MInfo;
                if (MTop.Info.VoxelType == VoxelTypes.FLUID)
                {
                    MTop.VoxelType = VoxelTypes.FLUID;
                    // Volume is the fill fraction plus 0.5, so it runs from 0.5 for an empty cell
                    // to 1.5 for a full one. A half-full cell gives 0.5 + 0.5 = 1.0.
                    MTop.Volume = ((float)FT.Volume / (float)FluidData.MaxVolume) + 0.5f;
                    MTop.Full = true;
                    // Activating the material is what makes MaterialCount non-zero. If no cell
                    // reaches this line, GenerateMesh returns null.
                    VA.ActiveMaterial(VT);
                }
            } else
            {
                // Cells of any other type are marked opaque.
                MTop.VoxelType = VoxelTypes.OPAQUE;
            }
        }
        return VA;
    }

    #region Collision Particles

    public override void OnPreApply(FluidTempBlock Block)
    {
        // OriginalVolume 0 means the block held no fluid before this apply.
        if (Block.OriginalVolume == 0)
        {
            // A non-zero new-block chance replaces the ground test. Otherwise the neighbour in the
            // flow direction is checked, and directions without a case do nothing.
            if (OnNewBlockPctChance != 0)
            {
                if (FRandom.randomIntAbs(100) < OnNewBlockPctChance)
                {
                    Collide(Block);
                }
            } else
            {
                switch (Block.Direction)
                {
                    case FluidDirections.LEFT:
                        CheckParticlesCollisions(Block, Block.Left, Block.Direction);
                        break;
                    case FluidDirections.RIGHT:
                        CheckParticlesCollisions(Block, Block.Right, Block.Direction);
                        break;
                    case FluidDirections.FORWARD:
                        CheckParticlesCollisions(Block, Block.Forward, Block.Direction);
                        break;
                    case FluidDirections.BACKWARD:
                        CheckParticlesCollisions(Block, Block.Backward, Block.Direction);
                        break;
                    case FluidDirections.BOTTOM:
                        CheckParticlesCollisions(Block, Block.Bottom, Block.Direction);
                        break;
                }
            }
        } else if (OnWaterCollisionPctChance != 0)
        {
            switch (Block.Direction)
            {
                case FluidDirections.LEFT:
                    if (Block.Left != null)
                    {
                        if (Block.Left.Direction == FluidDirections.RIGHT && Block.Left.Volume > Block.Volume)
                        {
                            if (FRandom.randomIntAbs(100) < OnWaterCollisionPctChance)
                            {
                                Collide(Block);
                            }
                        }
                    }
                    break;
                case FluidDirections.RIGHT:
                    if (Block.Right != null)
                    {
                        if (Block.Right.Direction == FluidDirections.LEFT && Block.Right.Volume > Block.Volume)
                        {
                            if (FRandom.randomIntAbs(100) < OnWaterCollisionPctChance)
                            {
                                Collide(Block);
                            }
                        }
                    }
                    break;
                case FluidDirections.FORWARD:
                    if (Block.Forward != null)
                    {
                        if (Block.Forward.Direction == FluidDirections.BACKWARD && Block.Forward.Volume > Block.Volume)
                        {
                            if (FRandom.randomIntAbs(100) < OnWaterCollisionPctChance)
                            {
                                Collide(Block);
                            }
                        }
                    }
                    break;
                case FluidDirections.BACKWARD:
                    if (Block.Backward != null)
                    {
                        if (Block.Backward.Direction == FluidDirections.FORWARD && Block.Backward.Volume > Block.Volume)
                        {
                            if (FRandom.randomIntAbs(100) < OnWaterCollisionPctChance)
                            {
                                Collide(Block);
                            }
                        }
                    }
                    break;
                case FluidDirections.BOTTOM:
                    if (Block.Bottom != null)
                    {
                        // Below, any neighbour that is not itself flowing down and holds more
                        // volume counts.
                        if (Block.Bottom.Direction != FluidDirections.BOTTOM && Block.Bottom.Volume > Block.Volume)
                        {
                            if (FRandom.randomIntAbs(100) < OnWaterCollisionPctChance)
                            {
                                Collide(Block);
                            }
                        }
                    }
                    break;
            }
        }
    }

    public void CheckParticlesCollisions(FluidTempBlock Block,FluidTempBlock CloseBlock, FluidDirections Direction)
    {
        // A missing neighbour, or one without fluid data, never triggers a particle.
        if (CloseBlock == null || CloseBlock.Data == null)
            return;
        //Run the particle system if the before block type is not the same as the flown block
        if (CloseBlock.Type != 0 && CloseBlock.Type != Block.FluidType)
        {
            // Type 0 is empty and a cell of the same fluid type is not ground, so only other
            // non-zero types reach this roll.
            if (FRandom.randomIntAbs(100) < OnGroundCollisionPctChance)
                Collide(Block);
        }
    }

    public void Collide(FluidTempBlock Block)
    {
        // The cap applies only when the pool has no queued object. For example, with the default
        // 500, once 500 objects exist and none is queued, the call returns without spawning.
        if (GameObjectPool.Pools.array[ObjectPool].QueueCount <= 0)
        {
            if (GameObjectPool.Pools.array[ObjectPool].CreatedObject >= MaxParticlesObjects)
                return;
            if (FluidPool.CreatedObject >= MaxParticlesObjects)
                return;
        }
        CreateGameObjectAction Particles = FluidPool.GetData<CreateGameObjectAction>();
        // The particle is placed at the world position of the block's voxel, with identity
        // rotation, unit scale and RemoveTime.
        Particles.Init(CollisionParticles,TerrainManager.Instance.Informations.GetVoxelWorldPosition(Block.Block.LocalPosition, (int)Block.x, (int)Block.y, (int)Block.z), Quaternion.identity,Vector3.one, RemoveTime, true,-1);
        // No object is created here; the action is queued through ActionProcessor.AddToUnity.
        ActionProcessor.AddToUnity(Particles);
    }

    #endregion

    #region Cascades

    public override void OnCascade(FluidTempBlock Fluid, int ChunkId)
    {
        float Angle = 0;
        // GetEmptyAround replaces Fluid with a nearby block and sets Angle. A null result ends the
        // call.
        Fluid = Fluid.GetEmptyAround(ref Angle);

        if (Fluid != null && WaterfallPool != -1)
        {
            if (Fluid.Data != null)
            {
                if (Fluid.Data.CascadePoints == null)
                {
                    // Allocated on first use, with one slot per chunk of the block.
                    Fluid.Data.CascadePoints = new IPoolable[TerrainManager.Instance.Informations.TotalChunksPerBlock];
                }
                if (Fluid.Data.CascadePoints[ChunkId] == null)
                {
                    // Each chunk gets one WaterfallConstructor, created lazily and reused on later
                    // cascades.
                    Fluid.Data.CascadePoints[ChunkId] = new WaterfallConstructor(this);
                }
                (Fluid.Data.CascadePoints[ChunkId] as WaterfallConstructor).Register(Fluid, Angle);
            }
        }
    }

    public override void OnFlowDone(ActionThread Thread, FluidDatas Data, int ChunkId)
    {
        // Update turns the points that OnCascade registered during this flow into waterfalls, then
        // clears them for the next flow.
        if (Data != null && Data.CascadePoints != null && Data.CascadePoints[ChunkId] != null)
        {
            (Data.CascadePoints[ChunkId] as WaterfallConstructor).Update(this);
        }
    }

    #endregion


}
