/*
 * Runs a state machine over Step. UpdateThread takes the builder's next action only while
 * IsGenerating is false, and starts either an add (BUILDING) or a removal (CLOSING). UpdateUnity
 * polls and finishes that step, and Done returns everything to idle, so only one block is in
 * flight at a time, held in Block and Group. The nested BuilderEvent wraps the caller's Event so
 * processors hear about the new block's chunks while the group runs. Once nothing is queued or
 * pending, processors are told a single time that all terrain is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Builds or removes one client block at a time. Adding (a worker thread) creates the block
    /// of the manager's engine on the server block's voxels, links it with its neighbours and
    /// queues its chunks, and the neighbours' border chunks, in a generate-and-build group; once
    /// the group is built (Unity thread) the block is loaded and the processors start updating it.
    /// Removing closes the block on the thread, then on Unity, and releases its voxels.
    /// </summary>
    public class TerrainBlockBuilder
    {
        public TerrainContainer Container;
        public TerrainInformation Information;
        public TerrainManager Manager;
        public TerrainBuilder Builder;

        /// <summary>
        /// True from the moment an action is taken until Done, so UpdateThread starts nothing else
        /// in between.
        /// </summary>
        public bool IsGenerating;
        public byte Step;
        public TerrainBuilder.BuilderAction CurrentAction;
        /// <summary>
        /// Chunks queued for the current block: its own plus the neighbours' border chunks.
        /// </summary>
        public int ChunksToGenerate;
        /// <summary>
        /// Sum over all built blocks. It stays 0 until the first block finishes, which keeps the
        /// all-loaded notice from firing before any build.
        /// </summary>
        public int TotalGeneratedCount;
        public FList<ChunkGenerateInfo> GeneratedChunks = new FList<ChunkGenerateInfo>(64);
        /// <summary>
        /// Progress of the running group, refreshed from its counter on each Unity update.
        /// </summary>
        public int GeneratingChunkId;
        public FList<TerrainChunkRef> AroundChunksToGenerate = new FList<TerrainChunkRef>(64);
        /// <summary>
        /// Counts every chunk the group builds, neighbours' border chunks included; reset on each
        /// add.
        /// </summary>
        public int BuildPosition;
        public GenerateAndBuildGroupEvent Event;

        private TerrainBlock Block;
        private TerrainChunkGenerateAndBuildGroup Group;
        /// <summary>
        /// Reset on each add, so the all-loaded notice can fire again after new blocks arrive.
        /// </summary>
        private bool AllLoadedSent;

        private const byte IDLE = 0, BUILDING = 1, CLOSING = 2;

        public TerrainBlockBuilder(TerrainContainer Container, TerrainInformation Information)
        {
            this.Container = Container;
            this.Information = Information;
        }

        private List<IBlockProcessor> Processors
        {
            // Returns an empty list when there is no manager, so the processor loops simply do
            // nothing.
            get { return Manager != null && Manager.Processors != null ? Manager.Processors : new List<IBlockProcessor>(); }
        }

        public void UpdateThread(ActionThread Thread)
        {
            // GetNextAction fills CurrentAction, and nothing is taken while a previous action is
            // still running.
            if (IsGenerating || Builder == null || !Builder.GetNextAction(ref CurrentAction))
                return;
            IsGenerating = true;
            if (CurrentAction.Remove)
                StartRemove();
            else
                StartAdd();
        }

        private void StartAdd()
        {
            TerrainBlockServer Server = CurrentAction.ServerBlock;
            // The action is skipped with no change if the server block has no usable voxels, a
            // block already sits at that position, or there is no manager. Done then frees the
            // builder for the next action.
            if (Server == null || Server.Voxels == null || Server.HasState(TerrainBlockStates.CLOSED) || Container.GetBlock(CurrentAction.LocalPosition) != null || Manager == null)
            {
                Done();
                return;
            }
            AllLoadedSent = false;
            Block = Manager.CreateTerrain();
            if (Block == null)
            {
                Done();
                return;
            }
            Block.Init(Information, CurrentAction.LocalPosition, Server.BlockId);
            // The client block uses the server's voxel data directly; IsUsedByClient is cleared
            // again on removal.
            Block.Voxels = Server.Voxels;
            Block.Voxels.IsUsedByClient = true;
            // Linked before the block is added to the container; Link ignores any lookup that
            // returns B itself.
            Link(Block, true);
            Container.AddBlock(Block, Block.BlockId);
            foreach (IBlockProcessor P in Processors)
                P.OnCreateTerrain(Block);
            foreach (IBlockProcessor P in Processors)
                P.OnTerrainLoadingStart(Block);

            GeneratedChunks.Clear();
            AroundChunksToGenerate.Clear();
            ChunkGenerateInfo Info = new ChunkGenerateInfo();
            for (int c = 0; c < Information.TotalChunksPerBlock; c++)
            {
                // Only chunks that are their own parent are queued.
                if (Block.GetChunkParent(c) != c)
                    continue;
                Info.ChunkRef = new TerrainChunkRef(Block, c);
                GeneratedChunks.Add(Info);
            }
            // Fills AroundChunksToGenerate with chunks of neighbouring blocks, which are queued
            // after the block's own chunks.
            Block.InitChunks(AroundChunksToGenerate);
            for (int i = 0; i < AroundChunksToGenerate.Count; i++)
            {
                Info.ChunkRef = AroundChunksToGenerate.array[i];
                GeneratedChunks.Add(Info);
            }
            ChunksToGenerate = GeneratedChunks.Count;
            GeneratingChunkId = 0;
            BuildPosition = 0;

            Group = new TerrainChunkGenerateAndBuildGroup();
            Group.Init(GeneratedChunks);
            // The group reports through a BuilderEvent that wraps the caller's Event. A new one is
            // made for each add, so its once-only flags start fresh.
            Group.Event = new BuilderEvent(this, Event);
            Group.Start();
            ActionProcessor.AddToUnity(Group);
            Step = BUILDING;
        }

        private void StartRemove()
        {
            // A position with no block, or with one that is not a TerrainBlock, ends the action at
            // once.
            Block = Container.GetBlock(CurrentAction.LocalPosition) as TerrainBlock;
            if (Block == null)
            {
                Done();
                return;
            }
            foreach (IBlockProcessor P in Processors)
                P.OnTerrainThreadClose(Block);
            // The thread-side close happens here; the Unity-side half waits for UpdateUnity in the
            // CLOSING step.
            Block.CloseThread();
            Step = CLOSING;
        }

        public void UpdateUnity(ActionThread Thread)
        {
            if (Step == BUILDING)
            {
                // Used only for display; the step keeps waiting until the group reports that it is
                // done.
                GeneratingChunkId = Group.Counter != null ? Group.Counter.Count() : 0;
                if (!Group.IsDone())
                    return;
                TotalGeneratedCount += ChunksToGenerate;
                // Order: the block is marked loaded, then the caller's event runs, then every
                // processor's OnTerrainLoadingDone, then every processor's ActiveUpdaters.
                Block.LoadingDone();
                if (Event != null)
                    Event.OnTerrainBuilded(Thread, Block);
                foreach (IBlockProcessor P in Processors)
                    P.OnTerrainLoadingDone(Block);
                foreach (IBlockProcessor P in Processors)
                    P.ActiveUpdaters(Block);
                // A value of 100 removes this task from the progress system, which later lets
                // GetProgress reach 100 for the all-loaded check. ProgressSystem.Instance must be
                // set.
                ProgressSystem.Instance.SetProgress("Building : " + Block.LocalPosition, 100, ThreadManager.UnityTime);
                if (GeneralLog.DrawLogs)
                    GeneralLog.Log("Builder", Block.LocalPosition + " Block built : " + ChunksToGenerate + " chunks generated, " + Count(Block, false) + " meshes");
                Done();
            }
            else if (Step == CLOSING)
            {
                foreach (IBlockProcessor P in Processors)
                    P.OnTerrainUnityClose(Block);
                Block.CloseUnity();
                // Processors see the voxel data close before the client releases it and drops its
                // reference.
                if (Block.Voxels != null)
                {
                    foreach (IBlockProcessor P in Processors)
                        P.OnBlockDataClose(Block.Voxels);
                    Block.Voxels.IsUsedByClient = false;
                    Block.Voxels = null;
                }
                // Unlinked while still in the container, then removed from it.
                Link(Block, false);
                Container.RemoveBlock(Block, Block.BlockId);
                Done();
            }
            else if (!IsGenerating && !AllLoadedSent && TotalGeneratedCount != 0 && Builder.Actions.Count == 0 && ProgressSystem.Instance.GetProgress(ThreadManager.UnityTime) >= 100f)
            {
                // Reached only when idle, after at least one block has been built, with no queued
                // actions and no fresh pending progress task. The flag keeps this from repeating
                // every frame.
                AllLoadedSent = true;
                if (GeneralLog.DrawLogs)
                {
                    int Blocks = 0, Meshes = 0, Colliders = 0;
                    // Blocks advances together with i, so it ends equal to Container.Blocks.Count.
                    // Entries that are not TerrainBlocks count zero meshes.
                    for (int i = 0; i < Container.Blocks.Count; i++, Blocks++)
                    {
                        Meshes += Count(Container.Blocks[i] as TerrainBlock, false);
                        Colliders += Count(Container.Blocks[i] as TerrainBlock, true);
                    }
                    GeneralLog.Log("Builder", "All terrain loaded (" + Manager.State + ") : " + Blocks + " blocks, " + Meshes + " chunk meshes, " + Colliders + " colliders on layer " + LayerMask.LayerToName(Manager.ChunkPrefab != null ? Manager.ChunkPrefab.layer : 0));
                }
                foreach (IBlockProcessor P in Processors)
                    P.OnAllTerrainLoaded();
            }
        }

        /// <summary>
        /// Chunk objects of the block holding a mesh (or a collider mesh).
        /// </summary>
        private static int Count(TerrainBlock B, bool Colliders)
        {
            int N = 0;
            // A null block, or one without chunks, counts 0.
            for (int c = 0; B != null && B.Chunks != null && c < B.Information.TotalChunksPerBlock; c++)
            {
                TerrainChunkScript S = B.HasScript[c] ? B.GetChunkScript(c) : null;
                Mesh M = S == null ? null : Colliders ? (S.CCollider != null ? S.CCollider.sharedMesh : null) : S.GetMesh(false);
                // Meshes with no vertices are not counted.
                if (M != null && M.vertexCount != 0)
                    N++;
            }
            return N;
        }

        /// <summary>
        /// Returns to IDLE so UpdateThread can take the next action; it is also used when an action
        /// is skipped.
        /// </summary>
        private void Done()
        {
            Block = null;
            Group = null;
            Step = IDLE;
            IsGenerating = false;
        }

        /// <summary>
        /// Sets (or clears) the 27 neighbour links of B and their mirror links.
        /// </summary>
        private void Link(TerrainBlock B, bool Add)
        {
            // Offset (x, y, z) goes into slot [x + 1, y + 1, z + 1], and the neighbour gets B in
            // the mirrored slot. For (1, 0, -1), B[2, 1, 0] = Other and Other[0, 1, 2] = B. Slots
            // for missing neighbours are left untouched.
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                    for (int z = -1; z <= 1; z++)
                    {
                        if (x == 0 && y == 0 && z == 0)
                        {
                            B[1, 1, 1] = Add ? B : null;
                            continue;
                        }
                        ITerrainBlock Other = Container.GetBlock(new VectorI3(B.LocalPosition.x + x, B.LocalPosition.y + y, B.LocalPosition.z + z));
                        if (Other == null || Other == B)
                            continue;
                        B[x + 1, y + 1, z + 1] = Add ? Other : null;
                        Other[1 - x, 1 - y, 1 - z] = Add ? B : null;
                    }
        }

        /// <summary>
        /// Forwards the group hooks to the builder's event and tells the processors when the
        /// chunks of the new block are generated and built.
        /// </summary>
        private class BuilderEvent : GenerateAndBuildGroupEvent
        {
            private TerrainBlockBuilder Owner;
            private GenerateAndBuildGroupEvent Inner;
            /// <summary>
            /// Makes the generation-done and start-building hooks fire only once for this group.
            /// </summary>
            private bool Started;
            /// <summary>
            /// Chunks of the new block already reported, so OnFirstChunkBuild fires once per chunk.
            /// </summary>
            private HashSet<TerrainChunkRef> Built = new HashSet<TerrainChunkRef>();

            public BuilderEvent(TerrainBlockBuilder Owner, GenerateAndBuildGroupEvent Inner)
            {
                this.Owner = Owner;
                this.Inner = Inner;
            }

            public override void OnCreateGenerateAction(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkGenerateAction Action)
            {
                // Set before the inner hook so that hook sees this wrapper, and set again
                // afterwards so the action reports here whatever the hook assigned.
                Action.Event = this;
                if (Inner != null)
                    Inner.OnCreateGenerateAction(Current, Action);
                Action.Event = this;
            }

            public override void OnCreateBuildGroupAction(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkBuildGroupAction Action)
            {
                if (Inner != null)
                    Inner.OnCreateBuildGroupAction(Current, Action);
                // Assigned after the inner hook, so this wrapper replaces whatever the hook set.
                Action.Event = this;
            }

            public override void OnGenerateChunk(ActionThread Thread, TerrainBlock Block, int ChunkId)
            {
                if (Inner != null)
                    Inner.OnGenerateChunk(Thread, Block, ChunkId);
                // Owner.Block is the block being added and Block owns the generated chunk; the two
                // differ for neighbours' border chunks.
                foreach (IBlockProcessor P in Owner.Processors)
                    P.OnFirstChunkGenerate(Thread, Owner.Block, Block, ChunkId, null);
            }

            public override bool CanStartToBuild()
            {
                // The inner event can veto first, then every processor must report the new block
                // ready. Returning false keeps the group from building.
                if (Inner != null && !Inner.CanStartToBuild())
                    return false;
                foreach (IBlockProcessor P in Owner.Processors)
                    if (Owner.Block != null && !P.OnTerrainIsReadyToDraw(Owner.Block))
                        return false;
                // On the first approval only, processors hear that generation is done and then
                // that building starts.
                if (!Started && Owner.Block != null)
                {
                    Started = true;
                    foreach (IBlockProcessor P in Owner.Processors)
                        P.OnChunksGenerationDone(Owner.Block);
                    foreach (IBlockProcessor P in Owner.Processors)
                        P.OnChunksStartBuilding(Owner.Block);
                }
                return true;
            }

            public override void OnBuildCheckGameObject(ActionThread Thread, TerrainBlock Block, int ChunkId)
            {
                if (Inner != null)
                    Inner.OnBuildCheckGameObject(Thread, Block, ChunkId);
            }

            public override void OnBuildChunk(ActionThread Thread, TerrainBlock Block, int ChunkId)
            {
                // Counted before the inner hook, for every chunk, neighbours' chunks included.
                Owner.BuildPosition++;
                if (Inner != null)
                    Inner.OnBuildChunk(Thread, Block, ChunkId);
                // Only chunks of the new block reach OnFirstChunkBuild.
                if (Block == Owner.Block && Built.Add(new TerrainChunkRef(Block, ChunkId)))
                    foreach (IBlockProcessor P in Owner.Processors)
                        P.OnFirstChunkBuild(Block, ChunkId, null);
            }

            public override bool CanFinish()
            {
                return Inner == null || Inner.CanFinish();
            }

            public override void Clear()
            {
                if (Inner != null)
                    Inner.Clear();
            }
        }
    }
}
