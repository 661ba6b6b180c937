/*
 * Builds marching-cubes meshes for lava, tints the surface with Perlin noise, and spawns collision
 * particles as lava flows. GenerateMesh calls GetInterpolations to fill a pooled
 * MarchingVoxelArray with lava type and volume. It then walks every cell to set its enclosed flag
 * and a color with alpha 0.95 or 0, and runs IMarchingCubesAlgorithm.Generate for each active
 * palette entry. OnPreApply, CheckParticlesCollisions and Collide share one random generator and
 * the chance fields that decide when a particle object is queued. OnStart sets up the particle
 * pool and the Perlin module, so it has to run before the other methods.
 */
using TerrainEngine;
using UnityEngine;
using LibNoise;
public class LavaMarchingConstructor : FluidMeshConstructor
{
    //#######CollisionParticles

    public float OnNewBlockPctChance = 50.00f; //% of chances to start the lava collistion particle on new block apply
    /// <summary>
    /// Chance rolled when the flow meets a non-empty cell of another type.
    /// </summary>
    public float OnGroundCollisionPctChance = 50.00f;
    /// <summary>
    /// Chance rolled when a filled block meets a neighbour flowing back with more volume.
    /// </summary>
    public float OnWaterCollisionPctChance = 50.00f;
    /// <summary>
    /// Passed to each particle action in Collide.
    /// </summary>
    public float RemoveTime = 1.00f;
    /// <summary>
    /// Cap checked in Collide only while the particle pool has nothing queued.
    /// </summary>
    public int MaxParticlesObjects = 500;
    [HideInInspector]
    public PoolInfoRef FluidPool;
    public GameObject CollisionParticles;
    /// <summary>
    /// Resolved in OnStart only when CollisionParticles is assigned.
    /// </summary>
    private int ObjectPool;
    /// <summary>
    /// Shared by all the chance rolls in this class.
    /// </summary>
    FastRandom FRandom = new FastRandom(1852);
    //###########GameOption
    public bool NoiseColor = true;
    //##########Basic colors
    public Perlin Perlin;

    public override void OnStart()
    {
        // Lava particles use their own named pool.
        FluidPool = PoolManager.Pool.GetPool("LavaParticle");
        if (CollisionParticles == null)
        {
            // With no prefab all three chances are zeroed and ObjectPool stays unresolved.
            OnNewBlockPctChance = OnGroundCollisionPctChance = OnWaterCollisionPctChance = 0;
        }
        else
        {
            ObjectPool = GameObjectPool.GetPoolId(CollisionParticles.name,true);
        }
        // A frequency of 0.05 gives the base octave a cycle of about 20 world units, and a second
        // octave adds a finer layer.
        Perlin = new Perlin();
        Perlin.Frequency = 0.05;
        Perlin.OctaveCount = 2;
    }

    public override IMeshData GenerateMesh(ActionThread Thread, TerrainBlock Terrain, int ChunkId, FluidDatas FData, FluidInterpolation FluidInterpolations, FluidInformation FInfo, byte Type)
    {
        // Returns early when no lava cell activated a material, after closing the array.
        MarchingVoxelArray Interpolations = GetInterpolations(Thread,Terrain as MarchingBlock,ChunkId, FluidInterpolations, TerrainManager.Instance.Palette.DataCount, Type);
        if (Interpolations.MaterialCount == 0)
        {
            Interpolations.Close();
            return null;
        }
        // TempData and the voxel array come from the thread's Unity-side pools. Both are closed
        // before the validity check.
        TempMeshData TempData = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
        IMeshData NewData = PoolManager.UPool.GetSimpleMeshData();
        TempData.CurrentIndices = PoolManager.UPool.GetIndicesArray(Interpolations.MaterialCount);
        Interpolations.MaterialCount = 0;
        // Each active palette entry adds one material, in palette order, and MaterialCount counts
        // them.
        for (int i = 0; i < Interpolations.PaletteCount; i++)
        {
            if (Interpolations.ActiveSubMesh[i])
            {
                TempData.TempMaterials.Add(TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>((byte)i).MaterialInfo);
                Interpolations.MaterialCount++;
            }
        }
        NewData.Materials = PoolManager.UPool.GetMaterials(TempData.TempMaterials);
        // Reset again before generation.
        Interpolations.MaterialCount = 0;
        int X = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        int Y = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        int Z = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        MarchingInterpolationInfo MI = null;
        int i1, j1, k1;
        // Each cell ends up with one of these two colors, since colors are always generated for
        // lava.
        Color Faces = new Color(0, 0, 0, 0.95f);
        Color Invisible = new Color(0,0,0,0);

        int TX = 0, TY = 0, TZ = 0;
        // TX, TY and TZ receive the chunk's first voxel coordinates, which are used to place the
        // noise samples.
        TerrainChunk.GetChunkStart(Terrain.Information.ChunkPerBlock, Terrain.Information.VoxelPerChunk, ref TX, ref TY, ref TZ, ChunkId);

        // For each padded cell the enclosed flag is set first, then a color is chosen.
        for (i1 = 0; i1 < X; i1++)
        {
            for (j1 = 0; j1 < Y; j1++)
            {
                for (k1 = 0; k1 < Z; k1++)
                {
                    MI = Interpolations[i1, j1, k1];
                    // A cell is open when any of the ten listed neighbours is a FLUID cell: the
                    // axis neighbours plus the top-right and forward diagonals. Otherwise it is
                    // enclosed.
                    if (MI.Top != null && MI.Top.VoxelType == VoxelTypes.FLUID ||
                    MI.Left != null && MI.Left.VoxelType == VoxelTypes.FLUID ||
                    MI.Right != null && MI.Right.VoxelType == VoxelTypes.FLUID ||
                    MI.Bottom != null && MI.Bottom.VoxelType == VoxelTypes.FLUID ||
                    MI.Forward != null && MI.Forward.VoxelType == VoxelTypes.FLUID ||
                    MI.TopRight != null && MI.TopRight.VoxelType == VoxelTypes.FLUID ||
                    MI.Backward != null && MI.Backward.VoxelType == VoxelTypes.FLUID ||
                    MI.ForwardTop != null && MI.ForwardTop.VoxelType == VoxelTypes.FLUID ||
                    MI.ForwardRight != null && MI.ForwardRight.VoxelType == VoxelTypes.FLUID ||
                    MI.ForwardTopRight != null && MI.ForwardTopRight.VoxelType == VoxelTypes.FLUID)
                    {
                        MI.Enclose = false;
                    } else
                    {
                        MI.Enclose = true;
                    }

                    // A side or bottom neighbour that is not a border cell and is another type or
                    // under half volume marks this cell as an edge. The cell then takes Faces and
                    // skips the noise. Border neighbours do not count, and the top neighbour is
                    // not tested.
                    if(MI.Left != null && !MI.Left.Border)
                    {
                        if(MI.Left.VType != Type || MI.Left.Volume < 0.5f)
                        {
                            MI.CurrentColor = Faces;
                            continue;
                        }
                    }
                    // Same test for the right neighbour.
                    if (MI.Right != null && !MI.Right.Border)
                    {
                        if (MI.Right.VType != Type || MI.Right.Volume < 0.5f)
                        {
                            MI.CurrentColor = Faces;
                            continue;
                        }
                    }
                    // Same test for the forward neighbour.
                    if (MI.Forward != null && !MI.Forward.Border)
                    {
                        if (MI.Forward.VType != Type || MI.Forward.Volume < 0.5f)
                        {
                            MI.CurrentColor = Faces;
                            continue;
                        }
                    }
                    // Same test for the backward neighbour.
                    if (MI.Backward != null && !MI.Backward.Border)
                    {
                        if (MI.Backward.VType != Type || MI.Backward.Volume < 0.5f)
                        {
                            MI.CurrentColor = Faces;
                            continue;
                        }
                    }
                    // Same test for the neighbour below.
                    if (MI.Bottom != null && !MI.Bottom.Border)
                    {
                        if (MI.Bottom.VType != Type || MI.Bottom.Volume < 0.5f)
                        {
                            MI.CurrentColor = Faces;
                            continue;
                        }
                    }
                    // Remaining cells take their color from noise sampled at world X and Z with Y
                    // 0, so the pattern is the same at every height. The - 1 offsets undo the
                    // one-cell padding. A negative sample, or NoiseColor off, gives Invisible.
                    if (!NoiseColor || Perlin.GetValue(Terrain.GetWorldVoxelX(TX + i1 - 1), 0, Terrain.GetWorldVoxelZ(TZ + k1 - 1)) < 0)
                    {
                        MI.CurrentColor = Invisible;
                    } else
                    {
                        MI.CurrentColor = Faces;
                    }
                }
            }
        }
        // Generate runs once per active palette entry, each time with the same Type, and the flags
        // are set again before each call.
        for (int i = 0; i < Interpolations.PaletteCount; i++)
        {
            if (Interpolations.ActiveSubMesh[i])
            {
                Interpolations.BorderChunk = TerrainChunk.IsBorder(Terrain.Information.ChunkPerBlock, ChunkId);
                Interpolations.OptimizeEnclose = true;
                Interpolations.OptimizeMesh = true;
                Interpolations.CheckBorders = true;
                // UV generation follows the fluid information's state bits, while colors are
                // always on.
                Interpolations.GenerateUV = (FInfo.State & MeshDataStates.UV) == MeshDataStates.UV;
                Interpolations.GenerateColors = true;
                IMarchingCubesAlgorithm.Generate(Thread,Interpolations, TerrainManager.Instance.Palette, TerrainManager.Instance.Informations,Terrain.GetChunkWorldPosition(ChunkId), ref TempData, ref NewData, (byte)Type);
            }
        }
        NewData.Vertices = TempData.Vertices.ToArray();
        NewData.UVs = TempData.Uvs.ToArray();
        NewData.Indices = TempData.CurrentIndices;
        NewData.Normals = TempData.Normals.ToArray();
        NewData.Colors = TempData.Colors.ToArray();
        // Both pooled objects are released here, because NewData already holds copies of the
        // lists.
        Interpolations.Close();
        TempData.Close();

        // An invalid mesh hands its indices and data back to the pools and returns null.
        if (!NewData.IsValid())
        {
            PoolManager.UPool.CloseIndicesArray(NewData.Indices);
            NewData.Close();
            NewData = null;
        }
        return NewData;
    }

    public MarchingVoxelArray GetInterpolations(ActionThread Thread, MarchingBlock Block, int ChunkId,FluidInterpolation FluidInterpolations, int PaletteCount, byte Type)
    {
        byte VT;
        // Padded edge length, VoxelPerChunk + 2.
        int n = (int)TerrainManager.Instance.Informations.VoxelPerChunk + 2;
        MarchingVoxelArray VA = Thread.Pool.UnityPool.MarchingFluidPool.GetData<MarchingVoxelArray>();
        VA.Init(n,n,n, 2, PaletteCount);
        MarchingInterpolationInfo MTop = null;
        FluidTempBlock FT = null;
        int i, j, k;
        int ID = 0;
        // k is the innermost loop and ID increases with it, so FluidInterpolations.Temp must be
        // laid out in the same i, j, k order as VA.
        for (i = 0; i < n; i++)
        {
            for (j = 0; j < n; j++)
            {
                for (k = 0; k < n; k++, ID++)
                {
                    MTop = VA[i,j,k];
                    MTop.State = MarchingInterpolationInfo.InterpolationState.NONE;
                    MTop.ClearIndices();
                    FT = FluidInterpolations.Temp[ID];
                    VT = MTop.VType = FT.Type;
                    MTop.Border = FT.Block == null;
                    if (VT == Type)
                    {
                        // The voxel kind comes from the palette lookup for this type.
                        VoxelTypes VTy = MTop.VoxelType = TerrainManager.Instance.Palette.GetType(VT);
                        if (VTy == VoxelTypes.FLUID)
                        {
                            // Volume is fitted into 0.5 to 1.0. Empty gives 0.5, full gives 1.0,
                            // and half full gives 0.5 + 0.5 * 0.5 = 0.75.
                            MTop.Volume = 0.5f + (((float)FT.Volume / (float)FluidData.MaxVolume) * 0.5f);
                            MTop.Full = true;
                            VA.ActiveMaterial(VT);
                            // continue skips the reset below, so only cells of another type or
                            // non-fluid cells reach it.
                            continue;
                        }
                    }
                    // Such a cell whose TypeVolume is under 0.5 becomes empty, with type 0 and
                    // volume 0.
                    if(FT.TypeVolume < 0.5f)
                    {
                        MTop.VType = 0;
                        MTop.Volume = 0f;
                    }
                }
            }
        }
        return VA;
    }

    public override void OnPreApply(FluidTempBlock Block)
    {
        // A block with no fluid before this apply counts as new.
        if (Block.OriginalVolume == 0)
        {
            // When set, the new-block roll is used instead of the ground test. With it at 0, only
            // the neighbour in the flow direction is examined.
            if (OnNewBlockPctChance != 0)
            {
                if (FRandom.randomIntAbs(100) < OnNewBlockPctChance)
                {
                    Collide(Block);
                }
            }
            else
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
                        // Below, any neighbour that is not flowing down and holds more volume
                        // qualifies.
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

    public void CheckParticlesCollisions(FluidTempBlock Block, FluidTempBlock CloseBlock, FluidDirections Direction)
    {
        // A missing neighbour, or one without fluid data, is ignored.
        if (CloseBlock == null || CloseBlock.Data == null)
            return;
        //Run the particle system if the before block type is not the same as the flown block
        if (CloseBlock.Type != 0 && CloseBlock.Type != Block.FluidType)
        {
            // Reached only for a non-empty neighbour of a type other than this lava.
            if (FRandom.randomIntAbs(100) < OnGroundCollisionPctChance)
                Collide(Block);
        }
    }

    public void Collide(FluidTempBlock Block)
    {
        // Limits apply only when no pooled object is waiting. Once MaxParticlesObjects exist in
        // either count, the call returns.
        if (GameObjectPool.Pools.array[ObjectPool].QueueCount <= 0)
        {
            if (GameObjectPool.Pools.array[ObjectPool].CreatedObject >= MaxParticlesObjects)
                return;
            if (FluidPool.CreatedObject >= MaxParticlesObjects)
                return;
        }
        CreateGameObjectAction Particles = FluidPool.GetData<CreateGameObjectAction>();
        // The particle is placed at the block's voxel world position, with identity rotation and
        // unit scale.
        Particles.Init(CollisionParticles, TerrainManager.Instance.Informations.GetVoxelWorldPosition(Block.Block.LocalPosition, (int)Block.x, (int)Block.y, (int)Block.z), Quaternion.identity, Vector3.one, RemoveTime, true, -1);
        // The action is queued through ActionProcessor.AddToUnity, not run here.
        ActionProcessor.AddToUnity(Particles);
    }
}
