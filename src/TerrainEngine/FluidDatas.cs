/*
 * Per-chunk fluid data is allocated from the pool only when a non-zero volume is first written,
 * and Save and Read persist only those chunks. InitStep, GetNextId, Finish and IsFinished share
 * one cursor and two counters under a lock on FluidMesh, so several threads can take ids of a step
 * until it is done. FluidMesh records the mesh of each chunk and fluid, and its MeshIndex points
 * into FluidMeshData. FluidGenerator writes the starting ocean through SetVolumeAndDirection.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Legacy fluid state of one block: per chunk the fluid level and flow direction of each
    /// voxel (FluidData, created on the first write), a dirty / must-reload flag per chunk, and the
    /// step machine the fluid processor runs on all worker threads (ids handed out one by one).
    /// </summary>
    public class FluidDatas : ICustomTerrainData
    {
        public enum FluidSteps : byte
        {
            NONE,
            FLOW_FLUIDS_1,
            FLOW_FLUIDS_2,
            GENERATE_MESH,
            BUILD_MESH
        }

        /// <summary>
        /// Dirty is set on every write and on load; MustReload is set only when a chunk is read
        /// from a save.
        /// </summary>
        public struct ChunkState
        {
            public bool Dirty;
            public bool MustReload;
        }

        public FluidData[] Datas;
        public ChunkState[] States;
        public int VoxelCount;
        public FluidSteps Step;
        public bool[] ThreadsState;
        public FList<FluidMeshData> FluidMesh = new FList<FluidMeshData>(4);
        public FList<IMeshData> FluidMeshData = new FList<IMeshData>(4);
        public IMeshData[] CombinedMesh;
        public int GenerateCount;
        public bool IsModified;
        public IPoolable[] CascadePoints;

        /// <summary>
        /// Cursor is the next id to hand out, Started the ids handed out, Finished the ids reported
        /// done, and StepCount the ids in the current step.
        /// </summary>
        private int Cursor, Started, Finished, StepCount;

        public override void Init(TerrainDatas Terrain)
        {
            base.Init(Terrain);
            int Chunks = Information.TotalChunksPerBlock;
            VoxelCount = Information.TotalVoxelsPerChunk;
            // The arrays are rebuilt only when the chunk count changes; otherwise the existing
            // arrays are kept.
            if (Datas == null || Datas.Length != Chunks)
            {
                Datas = new FluidData[Chunks];
                States = new ChunkState[Chunks];
            }
            InitStep(FluidSteps.NONE);
        }

        /// <summary>
        /// Starts a step: the flow steps hand out every other chunk (even ids, then odd ids), the
        /// mesh step every dirty FluidMesh entry.
        /// </summary>
        public void InitStep(FluidSteps Step)
        {
            lock (FluidMesh)
            {
                this.Step = Step;
                Cursor = Started = Finished = 0;
                // With 9 chunks, FLOW_FLUIDS_1 has (9+1)/2 = 5 ids for chunks 0, 2, 4, 6, 8, and
                // FLOW_FLUIDS_2 has 9/2 = 4 ids for chunks 1, 3, 5, 7.
                if (Step == FluidSteps.FLOW_FLUIDS_1 || Step == FluidSteps.FLOW_FLUIDS_2)
                    StepCount = (Datas.Length + (Step == FluidSteps.FLOW_FLUIDS_1 ? 1 : 0)) / 2;
                else if (Step == FluidSteps.GENERATE_MESH)
                    StepCount = FluidMesh.Count;
                else
                    StepCount = 0;
                // Each thread's flag is reset to false, but only when the array exists.
                if (ThreadsState != null)
                    Array.Clear(ThreadsState, 0, ThreadsState.Length);
            }
        }

        /// <summary>
        /// Hands out the next id of the step; -1 and false when there is none left.
        /// </summary>
        public bool GetNextId(ref int Id)
        {
            lock (FluidMesh)
            {
                while (Cursor < StepCount)
                {
                    Id = Cursor++;
                    // Clean mesh entries are skipped without being counted as started, so
                    // IsFinished does not wait for them.
                    if (Step == FluidSteps.GENERATE_MESH && !FluidMesh.array[Id].Dirty)
                        continue;
                    // Each id handed out must be matched by exactly one Finish call, or IsFinished
                    // never becomes true.
                    Started++;
                    return true;
                }
            }
            Id = -1;
            return false;
        }

        /// <summary>
        /// For example, id 3 maps to chunk 7 in FLOW_FLUIDS_2 and to chunk 6 in FLOW_FLUIDS_1.
        /// </summary>
        public int GetChunkId(int Id)
        {
            return Id * 2 + (Step == FluidSteps.FLOW_FLUIDS_2 ? 1 : 0);
        }

        public void Finish()
        {
            // Interlocked is used because Finish runs outside the lock that guards the other
            // counters.
            Interlocked.Increment(ref Finished);
        }

        public bool IsFinished()
        {
            lock (FluidMesh)
            {
                // The step is done once every id has been handed out and each started id has been
                // reported back.
                return Cursor >= StepCount && Finished >= Started;
            }
        }

        public void GetVolumeAndDirection(int x, int y, int z, int ChunkId, int Flat, ref FluidDirections Direction, ref int Volume)
        {
            FluidData Data = Datas[ChunkId];
            // A chunk with no data reads as volume 0 and no direction.
            if (Data == null)
            {
                Volume = 0;
                Direction = FluidDirections.NONE;
                return;
            }
            Volume = Data.Blocks[Flat].Volume;
            Direction = (FluidDirections)Data.Blocks[Flat].Direction;
        }

        public void SetVolumeAndDirection(int x, int y, int z, int ChunkId, byte Volume, FluidDirections Direction)
        {
            FluidData Data = Datas[ChunkId];
            if (Data == null)
            {
                // Writing zero into a chunk with no data allocates nothing.
                if (Volume == 0)
                    return;
                Data = Datas[ChunkId] = PoolManager.Pool.GetData<FluidData>("FluidData", false);
                Data.Init(VoxelCount);
            }
            Data.Blocks[Information.GetVoxelFlatten(x, y, z)].Init(Volume, (byte)Direction);
            // Both the chunk and the whole data are marked dirty.
            States[ChunkId].Dirty = true;
            Dirty = true;
        }

        /// <summary>
        /// Index in FluidMesh of the mesh of (ChunkId, FluidIndex), or -1.
        /// </summary>
        public int GetMeshIndex(int ChunkId, byte FluidIndex)
        {
            lock (FluidMesh)
            {
                // This is a linear search, so its cost grows with the number of mesh entries.
                for (int i = FluidMesh.Count - 1; i >= 0; i--)
                {
                    if (FluidMesh.array[i].ChunkId == ChunkId && FluidMesh.array[i].FluidIndex == FluidIndex)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Stores the mesh in the first free slot of FluidMeshData and returns the slot.
        /// </summary>
        public int GetMeshDataFreeSlot(IMeshData Data)
        {
            lock (FluidMeshData)
            {
                // The first null slot is reused and appending happens only when there is none, so
                // the indexes of the other meshes stay put.
                for (int i = 0; i < FluidMeshData.Count; i++)
                {
                    if (FluidMeshData.array[i] == null)
                    {
                        FluidMeshData.array[i] = Data;
                        return i;
                    }
                }
                FluidMeshData.Add(Data);
                return FluidMeshData.Count - 1;
            }
        }

        /// <summary>
        /// Format: an int count, then for each allocated chunk its int index followed by VoxelCount
        /// pairs of volume and direction bytes. For example, 2 chunks of 4096 voxels take 4 + 2 *
        /// (4 + 8192) = 16396 bytes.
        /// </summary>
        public override void Save(BinaryWriter Writer)
        {
            int Count = 0;
            for (int i = 0; i < Datas.Length; i++)
                if (Datas[i] != null)
                    Count++;
            Writer.Write(Count);
            for (int i = 0; i < Datas.Length; i++)
            {
                if (Datas[i] == null)
                    continue;
                Writer.Write(i);
                for (int j = 0; j < VoxelCount; j++)
                {
                    Writer.Write(Datas[i].Blocks[j].Volume);
                    Writer.Write(Datas[i].Blocks[j].Direction);
                }
            }
        }

        /// <summary>
        /// Datas and States must already be sized by Init for the same chunk layout. Chunks not
        /// listed in the save are left as they are.
        /// </summary>
        public override void Read(int SaveVersion, BinaryReader Reader)
        {
            int Count = Reader.ReadInt32();
            for (int c = 0; c < Count; c++)
            {
                int i = Reader.ReadInt32();
                FluidData Data = Datas[i] = PoolManager.Pool.GetData<FluidData>("FluidData", false);
                Data.Init(VoxelCount);
                for (int j = 0; j < VoxelCount; j++)
                    Data.Blocks[j].Init(Reader.ReadByte(), Reader.ReadByte());
                States[i].Dirty = true;
                States[i].MustReload = true;
            }
            // Dirty is set only when at least one chunk was read.
            Dirty = Count != 0;
        }

        public override void Clear()
        {
            base.Clear();
            if (Datas != null)
            {
                for (int i = 0; i < Datas.Length; i++)
                {
                    // Each allocated chunk's data is closed before the reference is dropped, and
                    // its state is reset.
                    if (Datas[i] != null)
                        Datas[i].Close();
                    Datas[i] = null;
                    States[i] = new ChunkState();
                }
            }
            FluidMesh.Clear();
            // Each mesh is closed before the list is emptied.
            for (int i = 0; i < FluidMeshData.Count; i++)
                if (FluidMeshData.array[i] != null)
                    FluidMeshData.array[i].Close();
            FluidMeshData.Clear();
            CombinedMesh = null;
            CascadePoints = null;
            GenerateCount = 0;
            IsModified = false;
            // With ThreadsState null, the next InitStep skips resetting it.
            ThreadsState = null;
        }
    }

    /// <summary>
    /// Fluid level (0..MaxVolume) and flow direction of each voxel of a chunk.
    /// </summary>
    public class FluidData : IPoolable
    {
        /// <summary>
        /// Full level for a voxel; FluidGenerator fills ocean voxels at this value.
        /// </summary>
        public static int MaxVolume = 250;
        public static int RiverVolume = 1;

        public struct FluidBlock
        {
            public byte Volume;
            public byte Direction;

            public void Init(byte Volume, byte Direction)
            {
                this.Volume = Volume;
                this.Direction = Direction;
            }
        }

        public FluidBlock[] Blocks;

        public void Init(int VoxelCount)
        {
            // An array of the right size is reused and zeroed, so pooled data starts empty.
            if (Blocks == null || Blocks.Length != VoxelCount)
                Blocks = new FluidBlock[VoxelCount];
            else
                Array.Clear(Blocks, 0, Blocks.Length);
        }
    }

    /// <summary>
    /// One fluid of the legacy fluid processor, as set in the inspector.
    /// </summary>
    [Serializable]
    public class FluidInformation
    {
        public string VoxelName = "Water";
        /// <summary>
        /// Not serialized, so it must be assigned before FluidGenerator reads it.
        /// </summary>
        [NonSerialized]
        public byte VoxelID;
        public int Viscosity;
        public int MinVolumeToFlow;
        public float Evaporation;
        public FluidMeshConstructor Constructor;
        public bool EnableMesh = true;
        public bool CanFlow = true;
        public MeshDataStates State;

        public void Init()
        {
            // A negative viscosity is clamped to 0.
            if (Viscosity < 0)
                Viscosity = 0;
        }
    }

    /// <summary>
    /// A generated fluid mesh of one chunk and fluid: its slot in FluidDatas.FluidMeshData (-1
    /// for none) and its state.
    /// </summary>
    public struct FluidMeshData
    {
        public int ChunkId;
        public int MeshIndex;
        public byte FluidIndex;
        public bool Dirty;
        public bool Combined;
        public bool HasMesh;

        public FluidMeshData(int ChunkId, byte FluidIndex, bool Dirty)
        {
            this.ChunkId = ChunkId;
            this.FluidIndex = FluidIndex;
            this.Dirty = Dirty;
            // -1 marks that no slot in FluidMeshData has been assigned yet.
            this.MeshIndex = -1;
            this.Combined = false;
            this.HasMesh = false;
        }
    }

    /// <summary>
    /// Fills each column with the first fluid up to the ocean level (the terrain's ground level +
    /// YOffset, in voxels) above the ground of the height map.
    /// </summary>
    [Serializable]
    public class FluidGenerator : IWorldGenerator
    {
        public bool GenerateOcean = true;
        public int YOffset;
        [System.Xml.Serialization.XmlIgnore, NonSerialized]
        public FluidInformation[] Fluids;

        public override GeneratorTypes GetGeneratorType()
        {
            return GeneratorTypes.CUSTOM;
        }

        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            // Each skip returns true, so generation treats the step as done.
            if (!GenerateOcean || Fluids == null || Fluids.Length == 0 || Block.HeightMap == null)
                return true;
            FluidDatas FData = Block.GetCustomData<FluidDatas>(DataName);
            if (FData == null)
                return true;
            byte Type = Fluids[0].VoxelID;
            int V = Block.Information.VoxelPerChunk, N = Block.VoxelsPerAxis;
            // Ocean is in block-local voxels; for example, a ground level of 64, YOffset 0 and
            // WorldY 32 give 32. A negative result fills nothing.
            int Ocean = Information.LocalGroundLevel + YOffset - Block.WorldY;
            for (int x = ChunkX * V; x < ChunkX * V + V; x++)
                for (int z = ChunkZ * V; z < ChunkZ * V + V; z++)
                {
                    // A negative height is clamped to 0, and filling stops at the ocean level or
                    // at the top of the block, whichever comes first.
                    int Ground = Mathf.Max(0, (int)Block.HeightMap.GetLocalHeight(x, z));
                    for (int y = Ground; y < Ocean && y < N; y++)
                    {
                        Block.SetTypeAndVolume(x, y, z, Type, 1f);
                        // Both the voxel type and the fluid level are written: a full MaxVolume
                        // with no flow direction.
                        FData.SetVolumeAndDirection(x, y, z, Block.GetChunkIdFromVoxel(x, y, z), (byte)FluidData.MaxVolume, FluidDirections.NONE);
                    }
                }
            return true;
        }
    }
}
