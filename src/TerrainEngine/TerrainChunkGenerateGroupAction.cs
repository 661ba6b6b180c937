/*
 * Generates mesh data for a list of chunks in a single call, then chooses how to build it. With
 * InstantBuild each chunk is built and reported to the processors at once. With ForceGroup or more
 * than one chunk, everything goes to one pooled TerrainChunkBuildGroupAction on Unity. Otherwise
 * the single chunk gets its own TerrainChunkBuildMeshAction. OnActionEvent fires here first and is
 * then handed to the follow-up action.
 */
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
	public class TerrainChunkGenerateGroupAction:TerrainChunkBuildAction
    {
		public FList<ChunkGenerateInfo> Chunks;
		bool ForceGroup;
		public PhysicsFlushHandler PhysicsFlush;
		public TerrainChunkGenerateGroupAction() : base()
		{
			
		}
		public override void Clear()
		{
			Chunks.Clear();
			OnActionEvent = null;
			PhysicsFlush = null;
		}
		public void Init(FList<ChunkGenerateInfo> Chunks, bool ForceGroup = false)
		{
			// Copies the caller's list into a new list, so later changes to either don't affect
			// the other.
			this.Chunks = new FList<ChunkGenerateInfo>(Chunks);
			this.ForceGroup = ForceGroup;
		}
		public void Init(FList<TerrainChunkRef> Chunks, bool ForceGroup = false)
		{
			this.Chunks = new FList<ChunkGenerateInfo>(Chunks.Count + 1);
			for(int i = 0; i < Chunks.Count;i++)
			{
				this.Chunks.Add(new ChunkGenerateInfo
				{
					ChunkRef = Chunks.array[i],
					Data = null
				});
			}
			this.ForceGroup = ForceGroup;
		}
		public override bool OnExecute(ActionThread Thread)
		{
			ExecuteAction(Thread);
			return true;
		}
		public void AddChunk(ChunkGenerateInfo Info)
		{
			Chunks.Add(Info);
		}
        public IAction ExecuteAction(ActionThread Thread,bool InstantBuild = false)
        {
			TerrainChunkRef ChunkRef;
			int j = 0;
			IMeshData Data;
			TerrainBlock Script = null;
			TerrainChunkScript ChunkScript = null;
			if (OnActionEvent != null)
				OnActionEvent(Thread, this);
			for (int i = 0; i < Chunks.Count; i++)
			{
				ChunkRef = Chunks.array[i].ChunkRef;
				if (!ChunkRef.IsValid(ref Script))
				{
					// An invalid chunk is logged and skipped, so its Data stays as it was given.
					Debug.LogError("Can not generate Chunk. Block not found :" + ChunkRef.BlockId);
					continue;
				}

				Data = Script.GenerateChunk(Thread, ChunkRef.ChunkId);
				

				if (InstantBuild)
                {
                    Script.CheckChunkGameObject(ChunkRef.ChunkId, ref ChunkScript, Data != null ? Data.IsValid() : false);
                    Script.Build(Data, ChunkRef.ChunkId, true,false,true);
					int k = TerrainManager.Instance.Processors.Count;
					for (j = 0; j < k; j++)
					{
						TerrainManager.Instance.Processors[j].OnChunkBuild(Script, ChunkRef.ChunkId, null);
					}
					continue;
				}
				// The updated entry is stored back so the generated Data travels with Chunks to
				// the build actions.
				var V = Chunks.array[i];
				V.Data = Data;
				Chunks.array[i] = V;
			}
			if (InstantBuild)
			{
				return null;
			}
			// For example, one chunk without ForceGroup gets one mesh action, while three chunks
			// share a single group action.
			if (ForceGroup || Chunks.Count > 1)
			{
				TerrainChunkBuildGroupAction BuildGroup = PoolManager.Pool.GetData<TerrainChunkBuildGroupAction>("TerrainChunkBuildGroupAction",false);
				
				BuildGroup.Init(Chunks, false);
				BuildGroup.OnActionEvent = OnActionEvent;
				// Cleared here so that only the follow-up action keeps the callback.
				OnActionEvent = null;
				ActionProcessor.AddToUnity(BuildGroup);
				return BuildGroup;
			}
			for (int i = 0; i < Chunks.Count; i++)
			{
				TerrainChunkBuildMeshAction BuildMesh = new TerrainChunkBuildMeshAction(Chunks.array[i]);
				BuildMesh.OnActionEvent = OnActionEvent;
				ActionProcessor.AddToUnity(BuildMesh);
			} 
			OnActionEvent = null;
			return null;
        }
    }
}
