/*
 * Spreads block generation across calls to Udpate. Blocks are queued with a completion callback;
 * each call, under a lock it will not wait for, does one step: start the next usable block and
 * work its first column, work one chunk column, or finish the current block. GeneratingBlock is
 * the shared state that the progress getters read without locking. A block loaded from its save
 * file skips every column and goes straight to completion.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace TerrainEngine
{
    /// <summary>
    /// Generates the server blocks, one block at a time, one chunk column per call of Udpate:
    /// creates the block's TerrainDatas (plugins hear OnTerrainDataCreate), loads it from its file
    /// when saved, otherwise runs the TERRAIN then CUSTOM generators, collects the ground points
    /// and runs the GROUND generators on every column, then marks the block GENERATED and calls
    /// its callback.
    /// </summary>
    public class ITerrainWorldGenerator
    {
        /// <summary>
        /// NextColumn counts finished chunk columns out of TotalColumns, which is ChunkPerBlock
        /// squared.
        /// </summary>
        public class GeneratingBlockInfo
        {
            public TerrainBlockServer Block;
            public TerrainWorldServer.OnBlockEventDelegate OnDone;
            public int NextColumn;
            public int TotalColumns;
        }

        public TerrainWorldServer Server;
        public GeneratingBlockInfo GeneratingBlock;
        /// <summary>
        /// ToGenerate is locked for every enqueue and dequeue, while GenerateLock keeps a single
        /// thread advancing the current block.
        /// </summary>
        private Queue<GeneratingBlockInfo> ToGenerate = new Queue<GeneratingBlockInfo>();
        private object GenerateLock = new object();

        public bool IsGenerating
        {
            // Both values are read without a lock, so the result is only a snapshot.
            get { return GeneratingBlock != null || ToGenerate.Count != 0; }
        }

        public virtual void Init(TerrainWorldServer Server)
        {
            this.Server = Server;
        }

        public void AddBlockToGenerate(TerrainBlockServer Block, TerrainWorldServer.OnBlockEventDelegate OnDone)
        {
            lock (ToGenerate)
            {
                GeneratingBlockInfo Info = new GeneratingBlockInfo();
                Info.Block = Block;
                Info.OnDone = OnDone;
                ToGenerate.Enqueue(Info);
            }
            // Progress is reported at 0 as soon as the block is queued, before its generation
            // starts.
            ProgressSystem.Instance.SetProgress("Generating : " + Block.LocalPosition, 0, ThreadManager.UnityTime);
        }

        public int GetGeneratingBlocksCount()
        {
            return ToGenerate.Count + (GeneratingBlock != null ? 1 : 0);
        }

        public int GetGeneratedChunks()
        {
            GeneratingBlockInfo Info = GeneratingBlock;
            return Info != null ? Info.NextColumn : 0;
        }

        public int GetTotalChunksToGenerate()
        {
            GeneratingBlockInfo Info = GeneratingBlock;
            return Info != null ? Info.TotalColumns : 0;
        }

        public virtual void Udpate(ActionThread Thread)
        {
            // TryEnter makes a concurrent caller return immediately instead of waiting; that call
            // does no work.
            if (!Monitor.TryEnter(GenerateLock))
                return;
            try
            {
                // After a successful start, the same call goes on to the first column, or for a
                // loaded block falls through to the column check.
                if (GeneratingBlock == null && !StartBlock(Thread))
                    return;
                GeneratingBlockInfo Info = GeneratingBlock;
                if (Info.NextColumn < Info.TotalColumns)
                {
                    // A column that some generator has not finished is not advanced, so the next
                    // call reruns every generator on it, including those that already reported
                    // done.
                    if (GenerateColumn(Thread, Info, Info.NextColumn))
                        Info.NextColumn++;
                    return;
                }
                // Finishing gets its own call: EndBlock runs on the first call made after the last
                // column completed.
                EndBlock(Info);
            }
            finally
            {
                Monitor.Exit(GenerateLock);
            }
        }

        private bool StartBlock(ActionThread Thread)
        {
            GeneratingBlockInfo Info = null;
            lock (ToGenerate)
            {
                // Closed blocks and blocks now owned by another server are discarded, and
                // dequeuing continues until a usable block is found or the queue is empty.
                while (ToGenerate.Count != 0 && Info == null)
                {
                    Info = ToGenerate.Dequeue();
                    if (Info.Block.HasState(TerrainBlockStates.CLOSED) || Info.Block.Server != Server)
                        Info = null;
                }
            }
            if (Info == null)
                return false;

            TerrainBlockServer Block = Info.Block;
            TerrainDatas Datas = Server.Information.GetData(Block.LocalPosition);
            Datas.BlockId = Block.BlockId;
            // The data is attached before the plugins hear about it and before loading, so both
            // work on the block's own Voxels.
            Block.Voxels = Datas;
            FList<IServerPlugin> Current = Server.Plugins;
            for (int s = 0; s < Current.Count; s++)
                Current.array[s].OnTerrainDataCreate(Datas);

            int C = Server.Information.ChunkPerBlock;
            Info.TotalColumns = C * C;
            Info.NextColumn = 0;
            // A successful load sets NextColumn to TotalColumns, so no generator runs and the
            // block ends on the next step.
            if (Server.TerrainSave != null && Server.TerrainSave.LoadTerrain(Thread, Block, Datas))
                Info.NextColumn = Info.TotalColumns;
            GeneratingBlock = Info;
            return true;
        }

        /// <summary>
        /// Runs every generator on chunk column Column. False when a generator asked to be called
        /// again.
        /// </summary>
        private bool GenerateColumn(ActionThread Thread, GeneratingBlockInfo Info, int Column)
        {
            WorldGenerator World = Server.Generator;
            int C = Server.Information.ChunkPerBlock;
            // Example with ChunkPerBlock 4: Column 6 gives ChunkX 1, ChunkZ 2 and ChunkId 1*16+2 =
            // 18.
            int ChunkX = Column / C, ChunkZ = Column % C;
            int ChunkId = ChunkX * C * C + ChunkZ;
            TerrainDatas Datas = Info.Block.Voxels;
            BiomeData Data = Thread.Pool.GetData<BiomeData>("BiomeData", false);
            Data.ChunkX = ChunkX;
            Data.ChunkZ = ChunkZ;
            Data.ChunkId = ChunkId;
            Data.ChunkIndex = Column;
            // Results are combined with &= so every generator type still runs even after one
            // reports it is not done.
            bool Done = true;
            try
            {
                Done &= Run(Thread, World, IWorldGenerator.GeneratorTypes.TERRAIN, Info.Block, Datas, Data, ChunkId, ChunkX, ChunkZ);
                Done &= Run(Thread, World, IWorldGenerator.GeneratorTypes.CUSTOM, Info.Block, Datas, Data, ChunkId, ChunkX, ChunkZ);
                if (World.GetGeneratorsCount(IWorldGenerator.GeneratorTypes.GROUND) != 0)
                {
                    // Ground points are gathered only when ground generators exist, and after
                    // TERRAIN and CUSTOM so they reflect those results.
                    Datas.GenerateGroundPoints(Data, Datas, this, ChunkX, ChunkZ);
                    Done &= Run(Thread, World, IWorldGenerator.GeneratorTypes.GROUND, Info.Block, Datas, Data, ChunkId, ChunkX, ChunkZ);
                }
            }
            finally
            {
                // The pooled BiomeData is closed in finally, even when a generator throws.
                Data.Close();
            }
            return Done;
        }

        private static bool Run(ActionThread Thread, WorldGenerator World, IWorldGenerator.GeneratorTypes Type, TerrainBlockServer Block, TerrainDatas Datas, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            // A type with no generator list counts as done.
            if (World.WorldGenerators == null || World.WorldGenerators[(byte)Type] == null)
                return true;
            bool Done = true;
            IWorldGenerator[] Gens = World.WorldGenerators[(byte)Type];
            for (int i = 0; i < Gens.Length; i++)
                Done &= Gens[i].OnGenerate(Thread, Gens[i], Block, Datas, Data, ChunkId, ChunkX, ChunkZ);
            return Done;
        }

        private void EndBlock(GeneratingBlockInfo Info)
        {
            // GeneratingBlock is cleared before the callback, so IsGenerating and the progress
            // getters no longer count this block when OnDone runs.
            GeneratingBlock = null;
            Info.Block.SetState(TerrainBlockStates.GENERATED, true);
            if (Info.OnDone != null)
                Info.OnDone(Info.Block);
            ProgressSystem.Instance.SetProgress("Generating : " + Info.Block.LocalPosition, 100, ThreadManager.UnityTime);
        }

        public override string ToString()
        {
            StringBuilder B = new StringBuilder();
            B.Append("Queued blocks: ").Append(ToGenerate.Count).Append('\n');
            GeneratingBlockInfo Info = GeneratingBlock;
            if (Info != null)
                B.Append("Block ").Append(Info.Block.LocalPosition.ToString()).Append(": column ").Append(Info.NextColumn).Append('/').Append(Info.TotalColumns);
            return B.ToString();
        }
    }
}
