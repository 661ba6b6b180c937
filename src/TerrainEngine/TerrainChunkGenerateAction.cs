/*
 * Generates chunk mesh data on worker threads and builds it on the Unity thread.
 * TerrainChunkGenerateAction generates one chunk in OnThreadUpdate and, when BuildMesh is set,
 * queues itself to Unity, where OnUpdate builds that chunk. GenerateAndBuildGroupEvent is a set of
 * overridable hooks whose defaults do nothing or allow everything.
 * TerrainChunkGenerateAndBuildGroup starts one pooled generate action per chunk and waits on their
 * counter, then copies their data into a pooled TerrainChunkBuildGroupAction and runs it on Unity.
 * Once that finishes, it closes the generate actions, the build group, the event and itself.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
	public class TerrainChunkGenerateAction:IAction
    {
		public TerrainChunkRef ChunkRef;
		public IMeshData Data;
		public bool BuildMesh = true;

		public GenerateAndBuildGroupEvent Event;

		public TerrainChunkGenerateAction() : base()
		{
			
		}
		public TerrainChunkGenerateAction(TerrainChunkRef ChunkRef, bool BuildMesh = true) : base()
		{
			this.ChunkRef = ChunkRef;
			this.BuildMesh = BuildMesh;
			Data = null;
            Event = null;
		}
		/// <summary>
		/// Built from the current fields, so its Data is null until OnThreadUpdate has run.
		/// </summary>
		public ChunkGenerateInfo Info
		{
			get
			{
				return new ChunkGenerateInfo(ChunkRef,Data);
			}
		}
		public void Init(TerrainChunkRef ChunkRef, bool BuildMesh = true)
		{
			this.ChunkRef = ChunkRef;
			this.BuildMesh = BuildMesh;
			Data = null;
            Event = null;
		}
        public override void Clear()
        {
            base.Clear();
            Event = null;
        }
		public override bool OnThreadUpdate(ActionThread Thread)
		{
			TerrainBlock Script = null;
			if (ChunkRef.IsValid(ref Script))
			{
				Data = Script.GenerateChunk(Thread, ChunkRef.ChunkId);
                if (Event != null)
                    Event.OnGenerateChunk(Thread, Script, ChunkRef.ChunkId);
                if (BuildMesh)
				{
					// The same instance is requeued, and Data carries the generated mesh over to
					// OnUpdate on the Unity side.
					ActionProcessor.AddToUnity(this);
					return true;
				}
			}
			return true;
		}
		public override bool OnUpdate(ActionThread Thread)
		{
			TerrainBlock Script = null;
			if (ChunkRef.IsValid(ref Script))
            {
                Script.Build(Data, ChunkRef.ChunkId, true, false, true);
                if (Event != null)
                    Event.OnBuildChunk(Thread, Script, ChunkRef.ChunkId);
            }

			return true;
		}
	}
	public class GenerateAndBuildGroupEvent : IPoolable
	{
		public GenerateAndBuildGroupEvent() : base()
		{

		}

        /// <summary>
        /// Called once for each generate action that Start creates, before the action is queued.
        /// </summary>
        public virtual void OnCreateGenerateAction(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkGenerateAction Action)
        {

        }
        public virtual void OnCreateBuildGroupAction(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkBuildGroupAction Action)
        {

        }

        public virtual void OnCloseActions(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkGenerateAndBuildGroup Action)
        {

        }

        public virtual void OnGenerateChunk(ActionThread Thread, TerrainBlock Block, int ChunkId)
        {
            
        }

        public virtual bool OnTerrainBuilded(ActionThread Thread, TerrainBlock Block)
        {
            return true;
        }
        public virtual void OnBuildCheckGameObject(ActionThread Thread, TerrainBlock Block, int ChunkId)
        {
        }

        public virtual void OnBuildChunk(ActionThread Thread, TerrainBlock Block, int ChunkId)
        {

        }
        /// <summary>
        /// A false return keeps the group at step 0, polling again after generation is done.
        /// </summary>
        public virtual bool CanStartToBuild()
        {
            return true;
        }
        /// <summary>
        /// A false return keeps the group at step 1 before it checks the build group.
        /// </summary>
        public virtual bool CanFinish()
        {
            return true;
        }

        public override void Clear()
        {
           
        }
    }

    public class TerrainChunkGenerateAndBuildGroup : IAction
    {
		public PoolInfoRef Pool;
		public FList<ChunkGenerateInfo> Chunks;
		public ActionProgressCounter Counter;

		public TerrainChunkBuildGroupAction BuildGroup;
		public GenerateAndBuildGroupEvent Event;
        public byte Step;
        public bool CanBuild = true;
        public TerrainChunkGenerateAndBuildGroup() : base()
		{
		}
		public override void Clear()
		{
			Chunks.Clear();
			Counter.Clear();
		}
        public void Init(FList<ChunkGenerateInfo> ToGenerate)
        {
            // An Index of 0 is treated as no pool fetched yet.
            if (Pool.Index == 0)
                Pool = PoolManager.Pool.GetPool("TerrainChunkGenerateAction");
            if (Chunks == null)
                Chunks = new FList<ChunkGenerateInfo>(ToGenerate.Count + 1);

            if (Counter == null)
                Counter = new ActionProgressCounter();

            Chunks.AddRange(ToGenerate);
            Step = 0;
            CanBuild = true;
            BuildGroup = null;
        }
		public void Init(ChunkGenerateInfo[] ToGenerate)
		{
            if (Pool.Index == 0)
				Pool = PoolManager.Pool.GetPool("TerrainChunkGenerateAction");
            if (Chunks == null)
                Chunks = new FList<ChunkGenerateInfo>(ToGenerate.Length + 1);
			
			Chunks.AddRange(ToGenerate);

            Step = 0;
            if (Counter == null)
                Counter = new ActionProgressCounter();
            else
                Counter.Clear();
            CanBuild = true;
            BuildGroup = null;
        }
		public void Start()
		{
			for (int i = 0; i < Chunks.Count; i++)
			{
				TerrainChunkGenerateAction Action = Pool.GetData<TerrainChunkGenerateAction>();
				// BuildMesh is false so the generated data stays on the action for the group to
				// collect, and no per-chunk Unity build is queued.
				Action.Init(Chunks.array[i].ChunkRef, false);
				// The counter keeps actions in the order they were added, which step 0 relies on
				// to match Chunks by index.
				Counter.Add(Action);
                if (Event != null)
                    Event.OnCreateGenerateAction(this, Action);
				ActionProcessor.AddToThreadFast(Action);
			}
		}
		public override bool OnExecute(ActionThread Thread)
		{
			if(Step == 0)
			{
                // An empty group finishes at once.
                if (Chunks.Length == 0)
                    return true;
				// Progress follows the counter until generation is done.
				Progress = Counter.DoneProgress;
				if (!Counter.IsDone())
					return false;
                if (Event != null)
                    if(!Event.CanStartToBuild())
                        return false;
				int i = Chunks.Count - 1;
				for (int j = i; j >= 0; j--)
				{
					// Slot j of Counter.Actions was created from Chunks[j] in Start, so the data
					// lands on the matching chunk.
					Chunks.array[j].Data = (Counter.Actions[j] as TerrainChunkGenerateAction).Data;
				}

				// The trailing false is passed on to the pool's GetData.
				BuildGroup = PoolManager.Pool.GetData<TerrainChunkBuildGroupAction>("TerrainChunkBuildGroupAction",false);
				BuildGroup.Init(Chunks, false);
                BuildGroup.CanBuild = CanBuild;
                if (Event != null)
                    Event.OnCreateBuildGroupAction(this, BuildGroup);

				Progress = 100;
				ActionProcessor.AddToUnity(BuildGroup);
                Step = 1;
				return false;
			}
			if(Step == 1)
            {
                if (Event != null)
                    if (!Event.CanFinish())
                        return false;
                if (BuildGroup == null || BuildGroup.IsDone())
				{
                    if (Counter != null)
					{
                        // Generate actions were kept alive so their data could be read, and they
                        // are released only after the build group is done.
                        for (int j = 0; j < Counter.Actions.Count; j++)
						{
							(Counter.Actions[j] as TerrainChunkGenerateAction).ForceClose();
						}
					}
					Counter.Clear();
					Chunks.Clear();
					BuildGroup.Close();
					BuildGroup = null;
                    if (Event != null)
                        Event.Close();
                    Event = null;
					Close();
					return true;
				}
				return false;
			}
			return false;
		}
	}
}
