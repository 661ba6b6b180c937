/*
 * Simulates fluids across terrain blocks and turns them into meshes. OnTerrainThreadUpdate runs on
 * worker threads. In each flow step, chunk ids are handed out through the block's
 * AdvancedFastFluidData, and FlowChunk copies each chunk plus a one-cell border from this and
 * neighbouring blocks into a pooled AdvancedFluidFlow grid, runs the flow and writes changed cells
 * back. GENERATE_MESH then has each fluid's builder produce chunk meshes, which
 * OnTerrainUnityUpdate applies to pooled TerrainSubScript objects. ThreadsState holds one flag per
 * thread so a thread does not repeat a step, and only thread 0 starts cycles and moves to the next
 * step.
 */
using System;
using System.Threading;

using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Runs the fluid simulation as a step machine. Thread 0 leaves NONE for FLOW_FLUIDS_1, then
    /// advances (after a flow step's four passes) by adding one to the step value, so the
    /// declaration order of FluidSteps defines the sequence. After GENERATE_MESH the Unity update
    /// applies meshes and resets to NONE.
    /// </summary>
    public class AdvancedFastFluidProcessor : IBlockProcessor
    {
        public delegate void FluidFlowDelegate(FluidTempBlock Fluid);

        public static FluidFlowDelegate[] FlowDirection;

        /// <summary>
        /// Fluid list shared by reference with the generator built in GetGenerator, so the VoxelId
        /// the generator writes is seen here. Each entry's index is the fluid index used in chunk
        /// queues and sub-script ids.
        /// </summary>
        public FastFluidInformationContainer FluidsInformation;

        public AdvancedFastFluidProcessor()
        {

        }
        /// <summary>
        /// IWorldGenerator should not save the manager because it can be saved to file at anytime
        /// Use OnInitManager for generators that needs the manager
        /// </summary>
        public override void OnInitManager(TerrainManager Manager)
        {
            base.OnInitManager(Manager);

            // The custom data key becomes "Fluid-" plus DataName; the pooled GameObject template
            // is registered under the same key.
            InternalDataName = "Fluid-" + DataName;

            // With no fluids configured, a single entry with FastFluidInformation's defaults is
            // created, so later loops over Fluids have at least one entry.
            if (FluidsInformation == null || FluidsInformation.Fluids == null || FluidsInformation.Fluids.Length == 0)
            {
                FluidsInformation = new FastFluidInformationContainer();
                FluidsInformation.Fluids = new FastFluidInformation[] { new FastFluidInformation() };
            }
            for (int i = 0; i < FluidsInformation.Fluids.Length; i++)
            {
                FluidsInformation.Fluids[i].Builder.Init(this);
            }
            // Both update hooks are enabled: the thread hook does flow and meshing, and the Unity
            // hook applies meshes.
            EnableThreadUpdateFunction = true;
            EnableUnityUpdateFunction = true;
            InterlacedUpdate = true;

            // Template object for fluid chunks: it is placed under this processor's parent, given
            // a TerrainSubScript and registered as the pool default, so OnTerrainUnityUpdate can
            // take objects from the pool by InternalDataName.
            GameObject fgo = new GameObject(InternalDataName);
            fgo.transform.parent = transform.parent;
            fgo.AddComponent<TerrainSubScript>();
            GameObjectPool.SetDefaultObject(InternalDataName, fgo);
        }

        public override IWorldGenerator.GeneratorTypes GetGeneratorType()
        {
            return IWorldGenerator.GeneratorTypes.TERRAIN;
        }

        /// <summary>
        /// Builds the generator that seeds ocean data. It gets InternalDataName as its DataName, so
        /// the data it registers is the data this processor looks up.
        /// </summary>
        public override IWorldGenerator GetGenerator()
        {
            return new AdvancedFastFluidGenerator()
            {
                DataName = InternalDataName,
                FluidsInformation = FluidsInformation
            };
        }
        public override void OnTerrainLODUpdate(TerrainChunkGenerateAndBuildGroup Group, int Level)
        {
            // Flags FluidFlow as working before queuing rebuilds. Thread 0 clears the flag when it
            // finds the block at step NONE, and the Unity update clears it after applying meshes.
            ThreadManager.WorkingState.SetWorking("FluidFlow", true);
            TerrainBlock block = null;
            AdvancedFastFluidData tdata = null;
            // For each chunk of the group whose block is still valid, every fluid index is queued
            // for mesh generation with the LOD flag set. Dirty then makes thread 0 start a new
            // cycle.
            for (int i = Group.Chunks.Length - 1; i >= 0; i--)
            {
                if (Group.Chunks.array[i].ChunkRef.IsValid(ref block))
                {
                    tdata = block.Voxels.GetCustomData<AdvancedFastFluidData>();
                    for (int j = 0; j < FluidsInformation.Fluids.Length; j++)
                        tdata.AddChunkToGenerate(Group.Chunks.array[i].ChunkRef.ChunkId, (byte)j, true);
                    tdata.Dirty = true;
                }
            }
        }
        public override bool OnTerrainThreadUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
        {
            TerrainBlock block = Action.Block;
            // Closed or missing blocks are skipped on every thread.
            if (block == null || block.HasState(TerrainBlockStates.CLOSED))
                return false;
            AdvancedFastFluidData data = Updater.GetCustomData(block, InternalDataName) as AdvancedFastFluidData;
            bool returnValue = false;
            // Thread 0 is any thread whose id is a multiple of the thread count. It alone starts
            // cycles and advances steps, and only it may return true.
            bool isThread0 = Thread.ThreadId % ThreadManager.Instance.Threads.Length == 0;

            // At NONE only thread 0 acts. It returns unless Dirty is set, creates the per-thread
            // flags on first use (sized to the thread count), clears Dirty and starts
            // FLOW_FLUIDS_1, then does its share of that step in the same call.
            if (data.Step == AdvancedFastFluidData.FluidSteps.NONE)
            {
                if (isThread0)
                {
                    ThreadManager.WorkingState.SetWorking("FluidFlow", false);
                    if (!data.Dirty)
                        return false;
                    if (data.ThreadsState == null)
                        data.ThreadsState = new bool[ThreadManager.Instance.Threads.Length];
                    data.Dirty = false;
                    data.InitStep(AdvancedFastFluidData.FluidSteps.FLOW_FLUIDS_1);
                }
                else
                    return false; // If we just started we just skip everything. Thread0 should start the calculation and this will allow other thread work with chunks
            }
            if (data.ThreadsState == null || !isThread0 && data.ThreadsState[Thread.ThreadId])
                return false; // Here we check first if Thread0 started the step, we then check if the thread has finished its job. We don't check this if we are runing on Thread0 to allow completion
            if (data.Step == AdvancedFastFluidData.FluidSteps.FLOW_FLUIDS_1 || data.Step == AdvancedFastFluidData.FluidSteps.FLOW_FLUIDS_2)
            {
                // Flow steps wait while the FluidFlow working state does not allow starting. The
                // thread returns without marking itself done, so it tries again on a later update.
                if (!ThreadManager.WorkingState.CanStartWorking("FluidFlow"))
                    return false;
                // Runing each chunks through the fluid flow
                int nextId = 0;
                int chunkId = 0;
                // GetNextId hands out the next chunk slot, shared by all threads. Finish is called
                // once per handled chunk, and thread 0 advances only when IsFinished reports the
                // step complete.
                while (data.GetNextId(ref nextId))
                {
                    chunkId = data.GetChunkId(nextId);                    
                    if (ThreadManager.EnableStats)
                        Thread.RecordTime();
                    FlowChunk(Thread, block, data, chunkId);
                    if (ThreadManager.EnableStats)
                        Thread.AddStats("[Client][Fluid][Flow]", Thread.Time(), false);
                    data.Finish();
                    if (!Thread.HasTime(-Thread.MaxActionTime / 2))
                        break; // We can spend 1 frame in this loop. Some chunks might be completed before others
                }

                // Only a nextId of -1 marks this thread done for the step. When the loop stopped
                // for lack of time, the thread stays unmarked and takes more ids on a later
                // update.
                if (nextId == -1)
                    data.ThreadsState[Thread.ThreadId] = true;

                if (isThread0 && nextId == -1 && data.IsFinished())
                {
                    // While Pass is 0, 1 or 2, the same flow step starts again. Once Pass reaches
                    // 3, the step value goes up by one to the next declared step.
                    data.InitStep(data.Pass < 3 ? data.Step : (AdvancedFastFluidData.FluidSteps)((byte)data.Step + 1));
                }

            }
            else if (data.Step == AdvancedFastFluidData.FluidSteps.GENERATE_MESH)
            {
                // Reused struct that GetGenerate fills with the chunk id, fluid index and LOD flag
                // of each queued mesh job. The fluid index selects the builder and its settings.
                AdvancedFastFluidData.TempChunkFluid c = new AdvancedFastFluidData.TempChunkFluid();
                while (data.GetGenerate(ref c))
                {
                    if (ThreadManager.EnableStats)
                        Thread.RecordTime();
                    FluidsInformation.Fluids[c.FluidIndex].Builder.OnChunkGenerate(Thread, block, data, FluidsInformation.Fluids[c.FluidIndex], c.FluidIndex, c.ChunkId, c.IsLod);
                    if (ThreadManager.EnableStats)
                        Thread.AddStats("[Client][Fluid][GenerateMesh]", Thread.Time(), false);
                    data.Finish();
                }
                // Unlike in the flow steps, a thread here is marked done as soon as the queue
                // gives no more jobs, with no time limit on the loop.
                data.ThreadsState[Thread.ThreadId] = true;

                if (isThread0 && data.IsFinished())
                {
                    // Steps up from GENERATE_MESH to the next declared value and returns true so
                    // the Unity update runs; the other threads always return false.
                    data.InitStep((AdvancedFastFluidData.FluidSteps)((byte)data.Step + 1));
                    returnValue = true; // Start Unity Update
                }
            }
            return (isThread0) ? returnValue : false;
        }
        public override void OnFlushVoxels(ActionThread Thread, TerrainObject Obj, ref VoxelFlush Voxel)
        {
            // A flushed voxel empties the fluid cell at its position: type, level and direction
            // are all set to 0 in that block's fluid data.
            AdvancedFastFluidData data = Voxel.Block.Voxels.GetCustomData<AdvancedFastFluidData>(InternalDataName);
            data.SetTypeAndLevel((int)Voxel.x, (int)Voxel.y, (int)Voxel.z, Voxel.ChunkId, 0, 0, 0);
        }
        public override bool OnTerrainUnityUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
        {
            TerrainBlock block = Action.Block;
            if (block == null || block.HasState(TerrainBlockStates.CLOSED))
                return false;
            AdvancedFastFluidData data = Updater.GetCustomData(block, InternalDataName) as AdvancedFastFluidData;
            // Drains the meshes the builders queued during GENERATE_MESH. Each fluid of each chunk
            // has its own sub-script object.
            while (data.GeneratedChunks.Count != 0)
            {
                AdvancedFastFluidData.TempGeneratedFluid generatedChunk = data.GeneratedChunks.Dequeue();

                // OnChunkStartBuild and OnChunkEndBuild bracket the object update for each mesh.
                FluidsInformation.Fluids[generatedChunk.FluidIndex].Builder.OnChunkStartBuild(Thread, block, data, generatedChunk);

                block.CheckGameObject();
                // Sub-scripts are keyed by the hash of InternalDataName and by chunkId +
                // fluidIndex * TotalChunksPerBlock, so fluids never share an object. For example,
                // with 64 chunks per block, fluid 1 in chunk 5 uses key 69.
                TerrainSubScript script = block.Script.GetSubScript<TerrainSubScript>(InternalDataName.GetHashCode(), generatedChunk.ChunkId + generatedChunk.FluidIndex * block.Information.TotalChunksPerBlock);
                // With no object yet, one is taken from the pool only when the mesh data is valid,
                // so chunks without fluid surface create nothing.
                if (script == null)
                {
                    if (generatedChunk.Data != null && generatedChunk.Data.IsValid())
                    {
                        script = GameObjectPool.GetGameObject(InternalDataName).GetComponent<TerrainSubScript>();
                        script.Init(InternalDataName.GetHashCode(), generatedChunk.ChunkId + generatedChunk.FluidIndex * block.Information.TotalChunksPerBlock, this, block.Script);
                        script.transform.position = block.GetChunkWorldPosition(generatedChunk.ChunkId);
                        script.Apply(generatedChunk.Data);
                        data.HasFluids[generatedChunk.ChunkId] = true;
                    }
                }
                else
                {
                    // An existing object whose new mesh is missing or invalid is closed. HasFluids
                    // is cleared, so FlowChunk reports the chunk to the builder again once it
                    // holds fluid.
                    if (generatedChunk.Data == null || !generatedChunk.Data.IsValid())
                    {
                        script.Close(true);
                        data.HasFluids[generatedChunk.ChunkId] = false;
                    }
                    else
                    {
                        script.transform.position = block.GetChunkWorldPosition(generatedChunk.ChunkId);
                        script.Apply(generatedChunk.Data);
                        data.HasFluids[generatedChunk.ChunkId] = true;
                    }
                }

                FluidsInformation.Fluids[generatedChunk.FluidIndex].Builder.OnChunkEndBuild(Thread, block, data, generatedChunk);
            }
            // With the queue empty the cycle ends: the step returns to NONE and the FluidFlow flag
            // is cleared, so thread 0 starts again when Dirty is set.
            if (data.GeneratedChunks.Count == 0)
            {
                data.InitStep(AdvancedFastFluidData.FluidSteps.NONE);
                ThreadManager.WorkingState.SetWorking("FluidFlow", false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs one flow pass on one chunk for each fluid. A chunk is processed only while its
        /// States flag is set; the flag is cleared first and set again only if a cell changed, so
        /// settled chunks stop costing time. The chunk's cells and a one-cell shell taken from
        /// neighbouring chunks or blocks go into the grid, so fluid can move, and be written,
        /// across chunk and block borders.
        /// </summary>
        public void FlowChunk(ActionThread Thread, TerrainBlock Block, AdvancedFastFluidData FData, int ChunkId)
        {
            if (!FData.States[ChunkId])
                return;
            FData.States[ChunkId] = false;
            int cxsize = 0;
            int cysize = 0;
            int czsize = 0;
            // Fills cxsize, cysize and czsize with the chunk's first voxel coordinate inside the
            // block.
            TerrainChunk.GetChunkStart(FData.ChunkPerBlock, FData.VoxelPerChunk, ref cxsize, ref cysize, ref czsize, ChunkId);

            for (int fluidIndex = 0; fluidIndex < FluidsInformation.Fluids.Length; fluidIndex++)
            {
                FastFluidInformation fluid = FluidsInformation.Fluids[fluidIndex];
                AdvancedFluidFlow flow = Thread.Pool.GetData<AdvancedFluidFlow>("AdvancedFluidFlow", false);
                // The grid is VoxelPerChunk + 2 cells per axis, the chunk plus one border cell on
                // each side. This is why every grid coordinate below is shifted by 1.
                flow.Init(FData.VoxelPerChunk + 2);
                AdvancedFastFluidData data = null;
                TerrainBlock currentBlock = null;
                int x, y, z, cx, cy, cz, chunkIndex, blockId;
                blockId = 0;
                int flowMaxSize = FData.VoxelPerChunk + 1;
                byte voxelType = 0;
                byte fluidType = 0;
                byte fluidLevel = 0;
                float voxelVolume = 0f;
                int totalFluids = 0;

                if (ThreadManager.EnableStats)
                    Thread.RecordTime();
                VectorI3 start = new VectorI3();
                VectorI3 end = new VectorI3();
                int minus1 = -1;
                int plus1 = 1;

                // Region ids for GetCubeFace: id 0 is the chunk itself, and the other ids cover
                // parts of the one-cell border (faces, edges and corners).
                int faceIterCount = 28;
                int offsetX, offsetY, offsetZ;

                for (int i = 0; i < faceIterCount; i++)
                {
                    start.x = start.y = start.z = 0;
                    end.x = end.y = end.z = 0;
                    // Start and end are half-open ranges in chunk-relative coordinates, from -1 to
                    // VoxelPerChunk. For example, with 16 voxels, id 2 gives z from 16 to 17, the
                    // single layer past the chunk's far z side.
                    AdvancedFastFluidProcessor.GetCubeFace(i, ref start, ref end, FData.VoxelPerChunk, minus1, plus1);
                    cx = start.x + cxsize;
                    cy = start.y + cysize;
                    cz = start.z + czsize;

                    // GetAroundBlock takes block-relative coordinates that may fall outside this
                    // block and rewrites cx, cy and cz in place. The reads below use them as
                    // coordinates inside the returned block.
                    currentBlock = Block.GetAroundBlock(ref cx, ref cy, ref cz) as TerrainBlock;
                    if (currentBlock == null)
                    {
                        // No block is loaded there (the world's edge): its cells hold the fluid
                        // back as ground does, rather than taking it in as empty cells.
                        for (x = start.x; x < end.x; x++)
                        {
                            for (y = start.y; y < end.y; y++)
                            {
                                for (z = start.z; z < end.z; z++)
                                {
                                    flow.Init(x + 1, y + 1, z + 1, -1, byte.MaxValue, 0, AdvancedFastFluidData.FluidDirections.NONE);
                                }
                            }
                        }
                        continue;
                    }
                    // The neighbour's fluid data is found through this block's CustomIndex, which
                    // relies on every block storing that data in the same slot.
                    data = currentBlock.Voxels.Customs.array[FData.CustomIndex] as AdvancedFastFluidData;
                    int blockStartX = 0;
                    int blockStartY = 0;
                    int blockStartZ = 0;
                    blockStartX = (cx / FData.VoxelPerChunk * FData.ChunkPerBlock) * FData.ChunkPerBlock;
                    blockStartY = (cy / FData.VoxelPerChunk * FData.ChunkPerBlock);
                    blockStartZ = (cz / FData.VoxelPerChunk);
                    chunkIndex = blockStartX + blockStartY + blockStartZ;
                    // If the chunk fluids are available, we avoid the GetFluidTypeAndLevel for performance purposes.
                    AdvancedFastFluidData.ChunkFluids fluids = data.GetChunk(chunkIndex);
                    for (x = start.x, offsetX = 0; x < end.x; x++, offsetX++)
                    {
                        for (y = start.y, offsetY = 0; y < end.y; y++, offsetY++)
                        {
                            for (z = start.z, offsetZ = 0; z < end.z; z++, offsetZ++)
                            {
                                currentBlock.Voxels.GetTypeAndVolume(cx + offsetX, cy + offsetY, cz + offsetZ, ref voxelType, ref voxelVolume);
                                if (fluids == null)
                                {
                                    data.GetFluidTypeAndLevel(cx + offsetX,
                                                              cy + offsetY,
                                                              cz + offsetZ, ref fluidType, ref fluidLevel);
                                }
                                else
                                {
                                    // Voxel index inside the chunk, with x slowest and z fastest.
                                    // For example, with 16 voxels, local (17, 3, 2) gives 1*256 +
                                    // 3*16 + 2 = 306.
                                    blockId = ((cx + offsetX) % FData.VoxelPerChunk) * FData.VoxelPerChunk * FData.VoxelPerChunk + ((cy + offsetY) % FData.VoxelPerChunk) * FData.VoxelPerChunk + ((cz + offsetZ) % FData.VoxelPerChunk);
                                    fluidType = fluids.Types[blockId];
                                    fluidLevel = fluids.Levels[blockId];
                                }
                                // We check if we are inside a voxel
                                if (voxelType != 0 && voxelVolume >= 0.5f)
                                {
                                    // A cell at least half filled by a non-empty voxel holds no
                                    // fluid, whatever the fluid data says.
                                    fluidLevel = 0;
                                    fluidType = 0;
                                }

                                // totalFluids counts cells that already hold fluid. It is used at
                                // the end so a chunk with fluid but no shown mesh still gets one.
                                if (fluidType != 0 && fluidLevel != 0)
                                    totalFluids++;
                                // Cells without fluid store the terrain voxel type, so the flow
                                // sees ground as well as fluid. Every cell starts with no
                                // direction.
                                flow.Init(x + 1, y + 1, z + 1, chunkIndex, fluidType != 0 ? fluidType : voxelType, fluidLevel, AdvancedFastFluidData.FluidDirections.NONE);

                            }
                        }
                    }
                }
                if (ThreadManager.EnableStats)
                    Thread.AddStats("[Client][Fluid][Flow][InitNew]", Thread.Time(), false);
                if (ThreadManager.EnableStats)
                    Thread.RecordTime();

                // Flows each chunk cell once, with y innermost. The apply loop below also reads
                // the border cells' dirty flags.
                for (x = 0; x < flowMaxSize - 1; x++)
                {
                    for (z = 0; z < flowMaxSize - 1; z++)
                    {
                        for (y = 0; y < flowMaxSize - 1; y++)
                        {
                            flow.Flow(fluid, x + 1, y + 1, z + 1, false);
                        }
                    }
                }


                if (ThreadManager.EnableStats)
                    Thread.AddStats("[Client][Fluid][Flow][Flow]", Thread.Time(), false);
                if (ThreadManager.EnableStats)
                    Thread.RecordTime();
                int i2 = 0;
                int applyedFluids = 0;
                // i2 runs linearly with z fastest, then y, then x, as the flow grid stores cells:
                // cell (x, y, z) is index ((x + 1) * N + (y + 1)) * N + (z + 1), where N =
                // VoxelPerChunk + 2.
                for (x = -1; x < flowMaxSize; x++)
                {
                    for (y = -1; y < flowMaxSize; y++)
                    {
                        for (z = -1; z < flowMaxSize; z++, i2++)
                        {
                            // Only cells the flow marked dirty are written back. Each one goes to
                            // whichever block holds it, after converting its coordinates again
                            // with GetAroundBlock.
                            if (!flow.Dirty[i2])
                                continue;
                            cx = x + cxsize;
                            cy = y + cysize;
                            cz = z + czsize;
                            currentBlock = Block.GetAroundBlock(ref cx, ref cy, ref cz) as TerrainBlock;
                            if (currentBlock == null)
                                continue; //Should not happen 
                            data = currentBlock.Voxels.Customs.array[FData.CustomIndex] as AdvancedFastFluidData;
                            data.SetTypeAndLevel(cx, cy, cz, flow.Fluids[i2].ChunkId, flow.Fluids[i2].Type, flow.Fluids[i2].Volume, flow.Fluids[i2].Direction);
                            applyedFluids++;
                        }
                    }
                }
                // Any write keeps this chunk's States flag set and raises Dirty, so the next pass
                // and the next cycle process it again.
                if (applyedFluids > 0)
                {
                    FData.States[ChunkId] = true;
                    FData.Dirty = true;
                }
                if (ThreadManager.EnableStats)
                    Thread.AddStats("[Client][Fluid][Flow][Apply]", Thread.Time(), false);
                flow.Close();
                // The builder is told about the chunk when cells changed, or when the chunk holds
                // fluid but HasFluids says no mesh is shown.
                if (applyedFluids != 0 || (!FData.HasFluids[ChunkId] && totalFluids != 0))
                    fluid.Builder.OnChunkFlow(Block, FData, (byte)fluidIndex, ChunkId);
            }
        }

        /// <summary>
        /// Gives the half-open range of one region of the flow grid in chunk-relative coordinates.
        /// Size is the chunk's voxel count, and OffNegative/OffPositive are the border reach, which
        /// FlowChunk passes as -1 and 1. Id 0 is the whole chunk, id 7 is the single corner cell
        /// (-1, -1, -1), and id 14 is the opposite corner (Size, Size, Size). An id matching no
        /// branch leaves Start and End unchanged.
        /// </summary>
        public static void GetCubeFace(int Id, ref VectorI3 Start, ref VectorI3 End, int Size, int OffNegative, int OffPositive)
        {
            if (Id == 0)
            {
                Start = new VectorI3(0, 0, 0);
                End = new VectorI3(Size, Size, Size);
            }
            else if (Id == 1)
            {
                Start = new VectorI3(0, 0, OffNegative);
                End = new VectorI3(Size, Size, 0);
            }
            else if (Id == 2)
            {
                Start = new VectorI3(0, 0, Size);
                End = new VectorI3(Size, Size, Size + OffPositive);
            }
            else if (Id == 3)
            {
                Start = new VectorI3(OffNegative, 0, 0);
                End = new VectorI3(0, Size, Size);
            }
            else if (Id == 4)
            {
                Start = new VectorI3(Size, 0, 0);
                End = new VectorI3(Size + OffPositive, Size, Size);
            }
            else if (Id == 5)
            {
                Start = new VectorI3(0, Size, 0);
                End = new VectorI3(Size, Size + OffPositive, Size);
            }
            else if (Id == 6)
            {
                Start = new VectorI3(0, OffNegative, 0);
                End = new VectorI3(Size, 0, Size);
            }
            else if (Id == 7)
            {
                Start = new VectorI3(OffNegative, OffNegative, OffNegative);
                End = new VectorI3(0, 0, 0);
            }
            else if (Id == 8)
            {
                Start = new VectorI3(Size, OffNegative, OffNegative);
                End = new VectorI3(Size + OffPositive, 0, 0);
            }
            else if (Id == 9)
            {
                Start = new VectorI3(OffNegative, OffNegative, Size);
                End = new VectorI3(0, 0, Size + OffPositive);
            }
            else if (Id == 10)
            {
                Start = new VectorI3(Size, OffNegative, Size);
                End = new VectorI3(Size + OffPositive, 0, Size + OffPositive);
            }
            else if (Id == 11)
            {
                Start = new VectorI3(OffNegative, Size, OffNegative);
                End = new VectorI3(0, Size + OffPositive, 0);
            }
            else if (Id == 12)
            {
                Start = new VectorI3(Size, Size, OffNegative);
                End = new VectorI3(Size + OffPositive, Size + OffPositive, 0);
            }
            else if (Id == 13)
            {
                Start = new VectorI3(OffNegative, Size, Size);
                End = new VectorI3(0, Size + OffPositive, Size + OffPositive);
            }
            else if (Id == 14)
            {
                Start = new VectorI3(Size, Size, Size);
                End = new VectorI3(Size + OffPositive, Size + OffPositive, Size + OffPositive);
            }
            else if (Id == 15)
            {
                Start = new VectorI3(OffNegative, Size, 0);
                End = new VectorI3(0, Size + OffPositive, Size);
            }
            else if (Id == 16)
            {
                Start = new VectorI3(0, Size, Size);
                End = new VectorI3(Size, Size + OffPositive, Size + OffPositive);
            }
            else if (Id == 17)
            {
                Start = new VectorI3(Size, Size, 0);
                End = new VectorI3(Size + OffPositive, Size + OffPositive, Size);
            }
            else if (Id == 18)
            {
                Start = new VectorI3(0, Size, OffNegative);
                End = new VectorI3(Size, Size + OffPositive, 0);
            }
            else if (Id == 19)
            {
                Start = new VectorI3(OffNegative, OffNegative, 0);
                End = new VectorI3(0, 0, Size);
            }
            else if (Id == 20)
            {
                Start = new VectorI3(0, OffNegative, Size);
                End = new VectorI3(Size, 0, Size + OffPositive);
            }
            else if (Id == 21)
            {
                Start = new VectorI3(Size, OffNegative, 0);
                End = new VectorI3(Size + OffPositive, 0, Size);
            }
            else if (Id == 22)
            {
                Start = new VectorI3(0, OffNegative, OffNegative);
                End = new VectorI3(Size, 0, 0);
            }
            else if (Id == 23)
            {
                Start = new VectorI3(OffNegative, 0, OffNegative);
                End = new VectorI3(0, Size, 0);
            }
            else if (Id == 24)
            {
                Start = new VectorI3(OffNegative, 0, Size);
                End = new VectorI3(0, Size, Size + OffPositive);
            }
            else if (Id == 26)
            {
                Start = new VectorI3(Size, 0, Size);
                End = new VectorI3(Size + OffPositive, Size, Size + OffPositive);
            }
            else if (Id == 27)
            {
                Start = new VectorI3(Size, 0, OffNegative);
                End = new VectorI3(Size + OffPositive, Size, 0);
            }
        }
    }
}
