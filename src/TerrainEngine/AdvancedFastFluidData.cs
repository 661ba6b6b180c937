/*
 * Keeps the fluid state of one block of chunks and paces the worker threads that flow it and mesh
 * it. Cells default to an ocean model: one surface height for the block, plus either a single
 * fluid type or a per-column type grid. A chunk gets its own store of types, levels and directions
 * only when one of its cells is written, and that store is first seeded from the ocean. Reads use
 * the store when there is one. Each step starts with InitStep; workers then take ids from
 * GetNextId (mapped by GetChunkId) or requests from GetGenerate, count units with Finish and wait
 * on IsFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;
namespace TerrainEngine
{
    /// <summary>
    /// One instance serves one block of ChunkPerBlock chunks per axis. Init must run before any
    /// other member, because every index below uses the sizes it copies.
    /// </summary>
    public class AdvancedFastFluidData : ICustomTerrainData
    {
        /// <summary>
        /// Flags, so one value can hold several directions at once. Flow in AdvancedFluidFlow
        /// switches on exact combinations of the four sideways bits.
        /// </summary>
        [Flags]
        public enum FluidDirections : byte
        {
            NONE        = 0,
            LEFT        = 1 << 0,
            RIGHT       = 1 << 1,
            FORWARD     = 1 << 2,
            BACKWARD    = 1 << 3,
            BOTTOM      = 1 << 4,
            MAX         = 1 << 5,
        }

        /// <summary>
        /// Own store for one chunk's cells, created only once a cell of that chunk is written. The
        /// three arrays are parallel and use the cell index x * VoxelPerChunk * VoxelPerChunk + y *
        /// VoxelPerChunk + z.
        /// </summary>
        public class ChunkFluids
        {
            public int                              ChunkId;

            public byte[]                           Types;
            public byte[]                           Levels;
            public AdvancedFastFluidData.FluidDirections[]            Directions;

            public ChunkFluids()
            {

            }

            /// <summary>
            /// The arrays start zeroed, so every direction begins as NONE. CreateChunk then
            /// overwrites types and levels with the ocean's values.
            /// </summary>
            public void Init(int ChunkId, int Size)
            {
                Levels      = new byte[Size];
                Directions  = new AdvancedFastFluidData.FluidDirections[Size];
                Types       = new byte[Size];
                this.ChunkId = ChunkId;
            }
        }

        /// <summary>
        /// The two flow steps each cover half of the chunks, in four passes split by GetChunkId.
        /// </summary>
        public enum FluidSteps : byte
        {
            NONE = 0,
            FLOW_FLUIDS_1,
            FLOW_FLUIDS_2,
            GENERATE_MESH,
            BUILD_MESH
        }

        /// <summary>
        /// A pending mesh request, queued by AddChunkToGenerate and taken by GetGenerate.
        /// </summary>
        public struct TempChunkFluid
        {
            public int  ChunkId;
            public byte FluidIndex;
            public bool IsLod;
        }

        /// <summary>
        /// Pairs produced mesh data with the chunk, fluid index, position and IsLod flag it belongs
        /// to; instances wait in GeneratedChunks.
        /// </summary>
        public struct TempGeneratedFluid
        {
            public IMeshData        Data;
            public int              ChunkId;
            public byte             FluidIndex;
            public Vector3          Position;
            public bool             IsLod;
        }

        public int                                                  VoxelPerChunk;
        public int                                                  ChunkPerBlock;
        public int                                                  TotalChunksPerBlock;
        public int                                                  TotalVoxelsPerAxis;
        /// <summary>
        /// Surface height in voxels above the block's bottom, because SetOceanLevel subtracts
        /// WorldY. It is one value for the whole block.
        /// </summary>
        public float                                                OceanLevel;
        /// <summary>
        /// Per-column fluid type, indexed x * TotalVoxelsPerAxis + z. SetOceanType allocates it
        /// only once a second, different type appears.
        /// </summary>
        public byte[]                                               OceanTypes;
        /// <summary>
        /// One bit per chunk id. It is set when a cell of the chunk is written, and SetOceanLevel
        /// sets or clears the bits of a whole chunk column.
        /// </summary>
        public BitArray                                             States;
        public BitArray                                             HasFluids;
        public FList<ChunkFluids>                                   Chunks;
        /// <summary>
        /// 0 before any ocean type is recorded, then the single type of every column, and -1 once
        /// OceanTypes holds per-column types.
        /// </summary>
        public int                                                  LastOceanType;
        /// <summary>
        /// Holds at most one entry per chunk id and is used as a stack, so the newest request is
        /// taken first.
        /// </summary>
        public FList<TempChunkFluid>                                ToGenerateChunks = new FList<TempChunkFluid>(100);
        public Queue<TempGeneratedFluid>                            GeneratedChunks = new Queue<TempGeneratedFluid>();
        
        /// <summary>
        /// GetNextId hands out ids only while this is one of the two flow steps.
        /// </summary>
        public FluidSteps                                           Step;
        /// <summary>
        /// One slot per worker. InitStep clears every slot and IsFinished waits for all of them.
        /// The array must be assigned before either method runs, since both read its Length.
        /// </summary>
        public bool[]                                               ThreadsState;
        /// <summary>
        /// Last id handed out in the current step; InitStep sets it to -1 so the first increment
        /// yields 0.
        /// </summary>
        public int                                                  CurrentId;
        /// <summary>
        /// Units finished in this step, compared against MaximumCount: chunk ids for flow steps,
        /// queued requests for mesh steps.
        /// </summary>
        public int                                                  FinishedCount;
        public int                                                  MaximumCount;
        /// <summary>
        /// Counts repeated InitStep calls with the same step. GetChunkId reads it as the y and z
        /// parity, so flow steps need it within 0 to 3.
        /// </summary>
        public int                                                  Pass;
        

        public AdvancedFastFluidData()
        {
            
        }

        /// <summary>
        /// A second request for a chunk that is already queued is dropped, so the first request's
        /// FluidIndex and IsLod stay.
        /// </summary>
        public void AddChunkToGenerate(int ChunkId, byte FluidId, bool IsLod = false)
        {
            lock(ToGenerateChunks)
            {
                for (int z = ToGenerateChunks.Count - 1; z >= 0; z--)
                {
                    if(ToGenerateChunks.array[z].ChunkId == ChunkId)
                    {
                        return;
                    }
                }
                ToGenerateChunks.Add(new TempChunkFluid()
                {
                    ChunkId         = ChunkId,
                    FluidIndex      = FluidId,
                    IsLod           = IsLod
                });
            }
        }

        /// <summary>
        /// The bit arrays and the chunk list are created only on the first call. Later calls keep
        /// the existing instances and their contents.
        /// </summary>
        public override void Init(TerrainDatas Terrain)
        {
            base.Init(Terrain);
            this.VoxelPerChunk          = Terrain.Information.VoxelPerChunk;
            this.ChunkPerBlock          = Terrain.Information.ChunkPerBlock;
            // With 16 voxels and 4 chunks per axis this gives 64 chunks per block and 64 voxels
            // along each block axis.
            this.TotalChunksPerBlock    = this.ChunkPerBlock * this.ChunkPerBlock * this.ChunkPerBlock;
            this.TotalVoxelsPerAxis     = VoxelPerChunk * ChunkPerBlock; 
            if (States  == null)
            {
                States      = new BitArray(TotalChunksPerBlock);
            }
            if(HasFluids == null)
            {
                HasFluids   = new BitArray(TotalChunksPerBlock);
            }
            if (Chunks == null)
            {
                Chunks = new FList<ChunkFluids>(10);
            }
        }

        /// <summary>
        /// Zeroes OceanTypes in place rather than dropping it. LastOceanType, OceanLevel, HasFluids
        /// and the generate list keep their values.
        /// </summary>
        public override void Clear()
        {
            States.SetAll(false);
            if (OceanTypes != null)
            {
                for (int z = OceanTypes.Length - 1; z >= 0; z--)
                {
                    OceanTypes[z] = 0;
                }
            }
            Chunks.Clear();
        }

        /// <summary>
        /// Linear search starting from the newest store. A null result means the chunk has no store
        /// and its cells follow the ocean.
        /// </summary>
        public ChunkFluids GetChunk(int ChunkId)
        {
            for (int z = Chunks.Count - 1; z >= 0; z--)
            {
                if (Chunks.array[z].ChunkId == ChunkId)
                {
                    return Chunks.array[z];
                }
            }
            return null;
        }

        /// <summary>
        /// The caller names the chunk, and x, y and z are only reduced modulo VoxelPerChunk to the
        /// cell index. With 16 voxels per chunk, (17, 3, 34) gives 1 * 256 + 3 * 16 + 2 = 306.
        /// </summary>
        public void SetTypeAndLevel(int x, int y, int z, int ChunkId, byte Type, byte Level, FluidDirections Direction = FluidDirections.NONE)
        {
            x = x % VoxelPerChunk * VoxelPerChunk * VoxelPerChunk +
                y % VoxelPerChunk * VoxelPerChunk +
                z %VoxelPerChunk;
            ChunkFluids fc = GetChunk(ChunkId);
            if(fc == null)
            {
                // A missing store is built from the ocean first, so the chunk's other cells keep
                // the values readers saw before this write.
                fc = CreateChunk(ChunkId);
                Debug.Log("CreateChunk:" + ChunkId);
            }
            fc.Types[x]      = Type;
            fc.Directions[x] = Direction;
            fc.Levels[x]     = Level;
            
            Dirty = true;
            States[ChunkId] = true;
        }

        /// <summary>
        /// A chunk without stored fluid holds the ocean (GetFluidTypeAndVolume), so its store
        /// starts with the ocean's cells. Flow threads write into neighbouring chunks, so the
        /// store is created and added under a lock, once.
        /// </summary>
        private ChunkFluids CreateChunk(int ChunkId)
        {
            lock (Chunks)
            {
                ChunkFluids fc = GetChunk(ChunkId);
                if (fc != null)
                {
                    return fc;
                }
                fc = new ChunkFluids();
                fc.Init(ChunkId, VoxelPerChunk * VoxelPerChunk * VoxelPerChunk);
                // i walks the cells with z fastest, which matches the store's x * V * V + y * V +
                // z layout. GetChunkStart supplies the chunk's first voxel in the block
                // coordinates GetFluidTypeAndLevel expects.
                int sx = 0, sy = 0, sz = 0, i = 0;
                TerrainChunk.GetChunkStart(ChunkPerBlock, VoxelPerChunk, ref sx, ref sy, ref sz, ChunkId);
                for (int x = 0; x < VoxelPerChunk; x++)
                {
                    for (int y = 0; y < VoxelPerChunk; y++)
                    {
                        for (int z = 0; z < VoxelPerChunk; z++, i++)
                        {
                            GetFluidTypeAndLevel(sx + x, sy + y, sz + z, ref fc.Types[i], ref fc.Levels[i]);
                        }
                    }
                }
                Chunks.Add(fc);
                return fc;
            }
        }

        /// <summary>
        /// Derives the chunk from block voxel coordinates, which must lie in 0 to
        /// TotalVoxelsPerAxis - 1. With 16 voxels and 4 chunks per axis, (17, 3, 34) is chunk 1 *
        /// 16 + 0 * 4 + 2 = 18, cell 306.
        /// </summary>
        public void SetTypeAndLevel(int x, int y, int z, byte Type, byte Level, FluidDirections Direction)
        {
            int ChunkId = x / VoxelPerChunk * ChunkPerBlock * ChunkPerBlock +
                          y / VoxelPerChunk * ChunkPerBlock +
                           z / VoxelPerChunk;
            x = x % VoxelPerChunk * VoxelPerChunk * VoxelPerChunk +
                y % VoxelPerChunk * VoxelPerChunk +
                z % VoxelPerChunk;
            ChunkFluids fc = GetChunk(ChunkId);
            if (fc == null)
            {
                fc = CreateChunk(ChunkId);
            }
            fc.Types[x]      = Type;
            fc.Levels[x]     = Level;
            fc.Directions[x] = Direction;
            Dirty = true;
            States[ChunkId] = true;
        }

        /// <summary>
        /// Converts the world height to a block-local one, and a surface at or below the block's
        /// bottom changes nothing. OceanLevel is shared, so the last accepted call sets it for
        /// every column.
        /// </summary>
        public void SetOceanLevel(int ChunkX, int ChunkZ, float Level)
        {
            Level -= WorldY;
            if(Level <= 0.0f)
            {
                return;
            }
            OceanLevel = Level;
            // Cy is the chunk row holding the surface. With 16 voxels and 4 chunks per axis, a
            // level of 40 gives row 2, so rows 0 to 2 of this chunk column are set and row 3 is
            // cleared.
            int Cy = (int)( OceanLevel / VoxelPerChunk );
            int Index = 0;
            for (int y = 0; y < ChunkPerBlock; y++)
            {
                Index = ChunkX * ChunkPerBlock * ChunkPerBlock +
                    y * ChunkPerBlock +
                    ChunkZ;
                States[Index] = y <= Cy;
                
            }
        }

        /// <summary>
        /// The first call only records its type as the block's single type, and later calls with
        /// that same type return at once.
        /// </summary>
        public void SetOceanType(int x, int z, byte Type)
        {
            // A first type of 0 is stored as 0, which still means nothing is recorded, so the next
            // call is again handled as the first.
            if(LastOceanType == 0)
            {
                LastOceanType = Type;
                return;
            }
            if (LastOceanType == Type) { return; }
            // The first differing type creates the per-column grid and fills it with the earlier
            // single type. LastOceanType then becomes -1, which switches GetFluidType to the grid,
            // and this column gets its own type.
            lock (this)
            {
                if (OceanTypes == null)
                {
                    OceanTypes = new byte[TotalVoxelsPerAxis * TotalVoxelsPerAxis];
                    if (LastOceanType > 0)
                    {
                        for (int i = OceanTypes.Length - 1; i >= 0; i--)
                        {
                            OceanTypes[i] = (byte)LastOceanType;
                        }
                    }
                }
            }
            LastOceanType = -1;
            OceanTypes[x * TotalVoxelsPerAxis + z] = Type;
        }

        /// <summary>
        /// Clamps the depth of row y below the surface to 0–1 and scales it to a byte. OceanLevel
        /// 40.25 at y = 40 gives 0.25 * 255 = 63.75, returned as 63.
        /// </summary>
        public byte GetVolume(int y)
        {
            float v = OceanLevel - y;
            if (v < 0) { v = 0; } if (v > 1.0f) { v = 1.0f; }
            v = (byte)(v / 1.0f * 255.0f);
            if(v > 255)
            {
                return 255;
            }
            if(v < 0)
            {
                return 0;
            }
            return (byte)v;
        }

        /// <summary>
        /// Splits block voxel coordinates into chunk id and cell index the same way as
        /// SetTypeAndLevel, then reads through the overload below.
        /// </summary>
        public void GetFluidTypeAndVolume(int x, int y, int z, ref byte Type, ref float Volume)
        {
            int ChunkId = x / VoxelPerChunk * ChunkPerBlock * ChunkPerBlock +
                          y / VoxelPerChunk * ChunkPerBlock +
                           z / VoxelPerChunk;
            int Index = x % VoxelPerChunk * VoxelPerChunk * VoxelPerChunk +
                y % VoxelPerChunk * VoxelPerChunk +
                z % VoxelPerChunk;
            GetFluidTypeAndVolume(x, y, z, ChunkId , Index, ref Type, ref Volume);
        }

        /// <summary>
        /// Without a store, the volume is the raw depth OceanLevel - y, unclamped: negative above
        /// the surface and above 1 more than a voxel below it. With a store it is 0.5 + level /
        /// 255, ranging from 0.5 at level 0 to 1.5 at 255.
        /// </summary>
        public void GetFluidTypeAndVolume(int x, int y, int z, int ChunkId, int Index, ref byte Type, ref float Volume)
        {
            ChunkFluids fc = GetChunk(ChunkId);
            if(fc == null)
            {
                Volume = OceanLevel - y;
                Type = GetFluidType(x, z);
                return;
            }
            Type   = fc.Types[Index];
            Volume = 0.5f + fc.Levels[Index] / 255.0f;
        }

        /// <summary>
        /// While a single ocean type is known, it holds for every column. With no type and no grid
        /// the result is 0; otherwise the column's grid entry is returned.
        /// </summary>
        public byte GetFluidType(int x, int z)
        {
            if (LastOceanType > 0) { return (byte)LastOceanType; }
            if (OceanTypes == null) { return 0; }
            return OceanTypes[x * TotalVoxelsPerAxis + z];
        }

        /// <summary>
        /// Same clamp and scale as GetVolume, written into a byte by ref. With OceanLevel 40.5, y =
        /// 39 gives 255, y = 40 gives 127 and y = 41 gives 0.
        /// </summary>
        public void GetFluidTypeAndLevel(int x, int y, int z, ref byte Type, ref byte Level)
        {
            float v = OceanLevel - y;
            if (v < 0) { v = 0; } if (v > 1.0f) { v = 1.0f; }
            Level = (byte)(v / 1.0f * 255.0f);

            Type = GetFluidType(x, z);
        }

        /// <summary>
        /// Resets the counters for a new step under the same lock that GetNextId uses. The same
        /// flow step again starts its next pass.
        /// </summary>
        public void InitStep(FluidSteps NewStep)
        {
            lock(this)
            {
                // Four FLOW_FLUIDS_1 calls in a row give Pass 0 to 3; switching to FLOW_FLUIDS_2
                // restarts it at 0.
                Pass = NewStep == Step ? Pass + 1 : 0;
                CurrentId = -1;
                FinishedCount = 0;
                Step = NewStep;
                
                if (NewStep == FluidSteps.FLOW_FLUIDS_1 || NewStep == FluidSteps.FLOW_FLUIDS_2)
                {
                    // Flow passes walk an eighth of the chunk ids. With 4 chunks per axis, 64
                    // chunks give 8 ids per pass.
                    MaximumCount = ChunkPerBlock * ChunkPerBlock * ChunkPerBlock / 8;
                }
                else
                {
                    // For mesh steps the finish target is the queue length at this moment.
                    MaximumCount = ToGenerateChunks.Count;
                }
                // Each worker must set its slot again, or IsFinished stays false.
                for (int z = ThreadsState.Length - 1; z >= 0; z--)
                {
                    ThreadsState[z] = false;
                }
            }
        }

        /// <summary>
        /// During a flow step, hands out 0, 1, 2 and so on up to MaximumCount - 1; after that every
        /// call returns false with Index -1. Outside flow steps it returns false and leaves Index
        /// as it was.
        /// </summary>
        public bool GetNextId( ref int Index)
        {
            lock(this)
            {
                if (Step == FluidSteps.FLOW_FLUIDS_1 || Step == FluidSteps.FLOW_FLUIDS_2)
                {
                    Index = Interlocked.Increment(ref CurrentId);
                    if (Index >= MaximumCount)
                    {
                        Index = -1;
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Takes the newest request under the lock on this object, the same lock InitStep uses. An
        /// empty list returns false and leaves Tmp as it was.
        /// </summary>
        public bool GetGenerate(ref TempChunkFluid Tmp)
        {
            lock(this)
            {
                if(ToGenerateChunks.Count != 0)
                {
                    Tmp = ToGenerateChunks.array[ToGenerateChunks.Count - 1];
                    ToGenerateChunks.RemoveAt(ToGenerateChunks.Count - 1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each pass takes the chunks of one parity of x, y and z, eight passes in all: FLOW_FLUIDS_1
        /// the four with even x, FLOW_FLUIDS_2 those with odd x. A chunk reads the cells one voxel
        /// around it and writes its own and its face neighbours' cells; two chunks of one pass lie
        /// two chunks apart on some axis, so no cell one reads or writes is written by another
        /// chunk of this block. Id is the chunk's place in the half-size grid: with 4 chunks per
        /// axis, pass 3 of FLOW_FLUIDS_2 (x, y and z odd) takes Id 5 = (1, 0, 1) to chunk
        /// (3, 1, 3) = 55.
        /// </summary>
        public int GetChunkId(int Id)
        {
            int x = 0, y = 0, z = 0;
            TerrainChunk.GetChunkLocal(ChunkPerBlock / 2, ref x, ref y, ref z, Id);
            x = x * 2 + (Step == FluidSteps.FLOW_FLUIDS_1 ? 0 : 1);
            y = y * 2 + Pass / 2;
            z = z * 2 + Pass % 2;
            // Another case with 4 chunks per axis: FLOW_FLUIDS_1, Pass 0, Id 7 is (1, 1, 1) in the
            // half grid, which becomes chunk (2, 2, 2) = 42.
            return (x * ChunkPerBlock + y) * ChunkPerBlock + z;
        }

        /// <summary>
        /// Counted atomically, because several workers finish units at the same time.
        /// </summary>
        public void Finish()
        {
            Interlocked.Increment(ref FinishedCount);
        }

        /// <summary>
        /// True only when every worker slot is set and the finished count has reached MaximumCount.
        /// With an empty ThreadsState, only the count decides.
        /// </summary>
        public bool IsFinished()
        {
            for (int z = ThreadsState.Length - 1; z >= 0; z--)
            {
                if(!ThreadsState[z])
                {
                    return false;
                }
            }
            return FinishedCount >= MaximumCount;
        }
    }
}
