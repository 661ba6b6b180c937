/*
 * Runs the stages of a terrain flush as separate actions around a shared TerrainFlushAction
 * parent. TerrainFlushHandler is the hook base, with no-op or permissive defaults, and the stages
 * call every handler in Parent.Handlers. TerrainFlushOperators applies the parent's operators to
 * its container. TerrainFlushGenerate regenerates mesh data for the modified chunks.
 * TerrainFlushBuild checks game objects, builds, then reports each chunk. Parent.Chunks must be
 * index-aligned with Parent.ModifiedChunks, since generation writes slot i and building reads slot
 * i.
 */
using System;
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
	public class TerrainFlushHandler:IPoolable
	{
		public TerrainFlushHandler() : base()
		{

		}


		public virtual void OnFlushStart(TerrainFlushAction Action)
		{
	
		}

		/// <summary>
		/// Passed to the operator flush through Parent.CanModifyVoxel, and a false return
		/// presumably vetoes that voxel change.
		/// </summary>
		public virtual bool CanModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
		{
			return true;
		}
		public virtual bool OnModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
		{
			return true;
		}
		public virtual void OnOperatorFlush(ITerrainOperator Operator)
        {
		}
		public virtual bool CanFinishStep(TerrainFlushAction Action)
		{
			return true;
        }
        public virtual void OnFlushApplied(TerrainFlushAction Action)
        {
			
        }
		public virtual void OnFlushDone(TerrainFlushAction Action)
        {
			
        }


		/// <summary>
		/// Returning false holds TerrainFlushBuild at step 0 unless it is Instant.
		/// </summary>
		public virtual bool OnChunkCheckGameObject(ActionThread Thread)
        {
			return true;

		}
		public virtual void OnChunkGenerate(TerrainBlock Block, int ChunkId)
		{
		}
		public virtual void OnChunksGenerationDone(TerrainFlushAction Action)
        {

        }
		public virtual void OnChunkBuild(TerrainBlock Block, int ChunkId)
		{
        }
		public virtual void OnChunksBuildDone(TerrainFlushAction Action)
		{
			
		}
		public virtual void OnClose(TerrainFlushAction Action)
		{

		}

		public override void Clear()
		{

		}
	}
	public class TerrainFlushOperators : IAction
	{
		public TerrainFlushAction Parent;
		public TerrainFlushOperators()
		{
		}

		public override bool OnExecute(ActionThread Thread)
		{
			for (int i = 0; i < Parent.Handlers.Count; i++)
				Parent.Handlers.array[i].OnFlushStart(Parent);
			// The parent's own callbacks are passed in, and they fan out to the handlers.
			Parent.Operators.Flush(Parent, Parent.Container, Parent.CanModifyVoxel, Parent.OnModifyVoxel, Parent.OnOperatorFlush);
			for (int i = 0; i < Parent.Handlers.Count; i++)
				Parent.Handlers.array[i].OnFlushApplied(Parent);
			// Closes itself after one pass, since the whole flush runs in a single execute.
			Close();
			return true;
		}
	}
	public class TerrainFlushGenerate : IAction
	{
		public TerrainFlushAction Parent;
		/// <summary>
		/// -1 regenerates every modified chunk, and any other value regenerates only that slot,
		/// which lets the work be split across actions.
		/// </summary>
		public int Index = -1;
		public TerrainFlushGenerate()
		{
		}

		public override bool OnExecute(ActionThread Thread)
		{
			TerrainBlock Script = null;
			TerrainChunkRef Ref;
			IMeshData Data = null;
			if (Index == -1)
			{

				for (int i = 0; i < Parent.ModifiedChunks.Count; i++)
				{
					Ref = Parent.ModifiedChunks.array[i];
					Data = null;
					if (Ref.IsValid(ref Script))
						Data = Script.GenerateChunk(Thread, Ref.ChunkId);
					for (int j = 0; j < Parent.Handlers.Count; j++)
						Parent.Handlers.array[j].OnChunkGenerate(Script, Ref.ChunkId);
					// An invalid reference leaves a null in its slot, so the later build gets no
					// data for it.
					Parent.Chunks.array[i] = Data;
				}
			}
			else
			{
				Ref = Parent.ModifiedChunks.array[Index];
				Data = null;
				if (Ref.IsValid(ref Script))
					Data = Script.GenerateChunk(Thread, Ref.ChunkId);
				for (int j = 0; j < Parent.Handlers.Count; j++)
					Parent.Handlers.array[j].OnChunkGenerate(Script, Ref.ChunkId);
				Parent.Chunks.array[Index] = Data;
			}
			Close();
			return true;
		}
	}
    public class TerrainFlushBuild : IAction
    {
        public TerrainFlushAction Parent;
		public byte Step;
		public bool Instant;
		public TerrainFlushBuild() : base()
        {
        }

        public override bool OnExecute(ActionThread Thread)
        {
			if(Step == 0)
			{
				// Waits across calls until every valid chunk's game object is ready.
				if (!CheckGameObjects())
					return false;
				// Instant flushes skip the handler gate, so handlers can't delay them.
				if (!Instant)
				{
					for (int i = 0; i < Parent.Handlers.Count; i++)
					{
						if (!Parent.Handlers.array[i].OnChunkCheckGameObject(Thread))
							return false;
					}
				}
					
				Step = 1;
			}
			if(Step == 1)
			{
				TerrainChunkRef Ref;
				TerrainBlock Script = null;
				for (int i = 0; i < Parent.ModifiedChunks.Count; i++)
				{
					Ref = Parent.ModifiedChunks.array[i];
					if (!Ref.IsValid(ref Script))
						continue;
					Script.Build(Parent.Chunks.array[i], Ref.ChunkId, true,false,true);
				}
				// Runs once after all chunks are built and before the per-chunk OnChunkBuild calls
				// in step 2.
				for (int k = 0; k < Parent.Handlers.Count; k++)
					Parent.Handlers.array[k].OnChunksBuildDone(Parent);
				Step = 2;
			}
            if(Step == 2)
            {
				TerrainChunkRef Ref;
				TerrainBlock Script = null;
				for (int i = 0; i < Parent.ModifiedChunks.Count; i++)
				{
					Ref = Parent.ModifiedChunks.array[i];
					if (!Ref.IsValid(ref Script))
						continue;
					int k;
					for (k = 0; k < Parent.Handlers.Count; k++)
					{
						Parent.Handlers.array[k].OnChunkBuild(Script, Ref.ChunkId);
					}

				}
				Close();
				return true;

			}
			return false;
        }
		public bool CheckGameObjects()
		{
			TerrainChunkRef Ref;
			TerrainBlock Script = null;
			TerrainChunkScript ChunkScript = null;
			bool Ok = true;
			for (int i = 0; i < Parent.ModifiedChunks.Length; i++)
			{
				Ref = Parent.ModifiedChunks.array[i];
				if (!Ref.IsValid(ref Script))
					continue;
				if (!Script.CheckChunkGameObject(Ref.ChunkId, ref ChunkScript, Parent.Chunks.array[i] != null ? Parent.Chunks.array[i].IsValid() : false))
					Ok = false;
			}
			// Instant still runs CheckChunkGameObject on every chunk but ignores the result.
			if (Instant)
				return true;
			return Ok;
		}

        public override void Clear()
        {
			// Resets the stage so a pooled instance starts from the game object check.
			Step = 0;
        }
    }
}
