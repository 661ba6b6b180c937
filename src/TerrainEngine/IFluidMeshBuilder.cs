/*
 * Turns the cells of a fast fluid into meshes, chunk by chunk. A flow marks a chunk for
 * generation. Generation loads the chunk's voxels into a pooled FastFluidTranvoxelArray and runs
 * the transvoxel generator, then enqueues a TempGeneratedFluid whose mesh may be null. The build
 * step later sets the mesh state before the mesh is applied and closes the mesh data afterwards.
 */
using System;

namespace TerrainEngine
{
    /// <summary>
    /// Builds the meshes of one fast fluid. A chunk whose cells moved during a flow is queued for
    /// meshing; meshing samples the fluid with a FastFluidTranvoxelArray (transvoxel manager
    /// only) and queues the result for the Unity step, which applies it between OnChunkStartBuild
    /// and OnChunkEndBuild. OnChunkEndBuild closes the mesh data once it has been applied.
    /// </summary>
    [Serializable]
    public class IFluidMeshBuilder
    {
        /// <summary>
        /// Not serialized; Init sets it again.
        /// </summary>
        [NonSerialized]
        public AdvancedFastFluidProcessor Processor;

        public virtual void Init(AdvancedFastFluidProcessor Processor)
        {
            this.Processor = Processor;
        }

        public virtual void OnChunkFlow(TerrainBlock Block, AdvancedFastFluidData Data, byte FluidIndex, int ChunkId)
        {
            Data.AddChunkToGenerate(ChunkId, FluidIndex);
        }

        /// <summary>
        /// Without a transvoxel manager, a result with null Data is still queued, so the chunk
        /// still reaches the build step.
        /// </summary>
        public virtual void OnChunkGenerate(ActionThread Thread, TerrainBlock Block, AdvancedFastFluidData Data, FastFluidInformation Information, byte FluidIndex, int ChunkId, bool IsLod)
        {
            IMeshData MData = null;
            TransvoxelManager Manager = TerrainManager.Instance as TransvoxelManager;
            if (Manager != null && Manager.TransvoxelInfo != null)
            {
                int x = 0, y = 0, z = 0;
                int Size = Block.Information.VoxelPerChunk;
                // Converts ChunkId into the chunk's first voxel within the block.
                TerrainChunk.GetChunkStart(Block.Information.ChunkPerBlock, Size, ref x, ref y, ref z, ChunkId);
                FastFluidTranvoxelArray Array = Thread.Pool.GetData<FastFluidTranvoxelArray>("FastFluidTranvoxelArray", false);
                Array.FData = Data;
                Array.TransvoxelInfo = Manager.TransvoxelInfo;
                Array.GenerateUVs = true;
                Array.ChunkWorldPosition = Block.GetChunkWorldPosition(ChunkId);
                Array.State = TerrainManager.Instance.DefaultMeshState;
                Array.Palette = TerrainManager.Instance.Palette;
                Array.Init(Size, Size, Size, 3, Array.Palette.DataCount);
                Array.LoadVoxels(Block, 0, x, y, z);
                TempMeshData Info = null;
                if (Array.IsValidChunk)
                    Array.Generate(Thread, Array, Manager.Informations, Block.WorldPosition, ref Info, ref MData);
                // The pooled array and the temporary mesh info are closed whether or not
                // generation ran.
                Array.Close();
                if (Info != null)
                    Info.Close();
                // An invalid mesh is closed here and passed on as null.
                if (MData != null && !MData.IsValid())
                {
                    MData.Close();
                    MData = null;
                }
            }
            AdvancedFastFluidData.TempGeneratedFluid Result = new AdvancedFastFluidData.TempGeneratedFluid();
            Result.Data = MData;
            Result.ChunkId = ChunkId;
            Result.FluidIndex = FluidIndex;
            Result.Position = Block.GetChunkWorldPosition(ChunkId);
            Result.IsLod = IsLod;
            // Enqueued under a lock on the queue, since generation takes an ActionThread and may
            // run off the Unity thread.
            lock (Data.GeneratedChunks)
                Data.GeneratedChunks.Enqueue(Result);
        }

        public virtual void OnChunkStartBuild(ActionThread Thread, TerrainBlock Block, AdvancedFastFluidData Data, AdvancedFastFluidData.TempGeneratedFluid Fluid)
        {
            if (Fluid.Data != null)
                Fluid.Data.States = TerrainManager.Instance.DefaultMeshState;
        }

        /// <summary>
        /// Null mesh data, from an empty or failed generation, is skipped.
        /// </summary>
        public virtual void OnChunkEndBuild(ActionThread Thread, TerrainBlock Block, AdvancedFastFluidData Data, AdvancedFastFluidData.TempGeneratedFluid Fluid)
        {
            if (Fluid.Data != null)
                Fluid.Data.Close();
        }
    }
}
