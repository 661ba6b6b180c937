/*
 * Builds one chunk over two Unity updates. The first update builds the mesh from its generate
 * info, fires the callback and returns false. The second tells every TerrainManager processor that
 * the chunk was built and returns true to finish.
 */
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
	public class TerrainChunkBuildMeshAction:TerrainChunkBuildAction
    {
        ChunkGenerateInfo Build;
        public TerrainChunkBuildMeshAction(ChunkGenerateInfo Build) : base()
        {
			this.Build = Build;
			HasCalledEvents = false;
			OnActionEvent = null;
		}
        public override bool OnUpdate(ActionThread Thread)
        {
            TerrainBlock Script = null;
            if (!HasCalledEvents)
            {
                HasCalledEvents = true;
                if (Build.ChunkRef.IsValid(ref Script))
                {
                    Script.Build(Build.Data, Build.ChunkRef.ChunkId,true,false,true);
                }
                if (OnActionEvent != null)
                    OnActionEvent(Thread, this);
                return false;
            }

            // The reference is checked again because the block may have become invalid between the
            // two updates.
            if (Build.ChunkRef.IsValid(ref Script))
            {

                int Count = TerrainManager.Instance.Processors.Count;
                for (int i = 0; i < Count; i++)
                {
                    TerrainManager.Instance.Processors[i].OnChunkBuild(Script, Build.ChunkRef.ChunkId, null);
                }
            }

            return true;
        }
    }
}
