/*
 * Runs one terrain modification flush as a three-step action that is executed repeatedly until it
 * returns true. Step 0 runs a pooled TerrainFlushOperators task, step 1 fills Chunks with one
 * IMeshData slot per entry in ModifiedChunks through TerrainFlushGenerate tasks, and step 2 runs a
 * TerrainFlushBuild task. Each step sends its tasks to the thread named by its TerrainThreads
 * field, waits on Counter, and lets every handler hold the step open. Handlers are also consulted
 * per voxel edit, and the static helpers collect the chunks an edit touches, including neighbors
 * across chunk borders.
 */
using System;
using UnityEngine;

namespace TerrainEngine
{
	public class TerrainFlushAction : IAction
	{
		public FList<TerrainFlushHandler> Handlers;
		public TerrainOperatorContainer Operators;
		public TerrainContainer Container;

		public FList<TerrainChunkRef> ModifiedChunks;
		public FList<IMeshData> Chunks;
		public FastDictionary<string,object> CustomObjects;

		public TerrainThreads FlushThread = TerrainThreads.UNITY;
		public TerrainThreads GenerationThread;
		public TerrainThreads BuildThread = TerrainThreads.UNITY;

		public ActionProgressCounter Counter;
		public byte Step;

		public TerrainFlushAction()
		{
		}

		public void Init(TerrainContainer Container, TerrainOperatorContainer Operators)
		{
			this.Container = Container;
			this.Operators = Operators;
			Step = 0;

			if (Handlers == null)
				Handlers = new FList<TerrainFlushHandler>(2);

			if (ModifiedChunks == null)
				ModifiedChunks = new FList<TerrainChunkRef>(2);

			if (CustomObjects == null)
                CustomObjects = new FastDictionary<string, object>(2);

			if (Chunks == null)
				Chunks = new FList<IMeshData>(2);

			if (Counter == null)
				Counter = new ActionProgressCounter();

			// Each registered processor is told about the new flush only after the lists and
			// counter exist, so it can use them.
			for (var i = 0; i < TerrainManager.Instance.Processors.Count; i++)
			{
				TerrainManager.Instance.Processors[i].OnCreatingFlush(this);
			}
		}

		/// <summary>
		/// Handlers are closed before the lists are emptied; the collections keep their storage for
		/// the next pooled use.
		/// </summary>
		public override void Clear()
		{
			for (var i = 0; i < Handlers.Count; i++)
			{
				Handlers.array[i].Close();
			}

			Counter.Clear();
			Chunks.Clear();
			Handlers.Clear();
			ModifiedChunks.Clear();
			CustomObjects.Clear();
		}

		/// <summary>
		/// A single handler returning false holds the step open; OnExecute then returns false and
		/// checks again on its next call.
		/// </summary>
		public bool CanFinishStep()
		{
			for (var i = 0; i < Handlers.Count; i++)
			{
				if (Handlers.array[i].CanFinishStep(this) == false)
				{
					return false;
				}
			}

			return true;
		}

		public override bool OnExecute(ActionThread Thread)
		{
			// Steps fall through: when one step completes, the next one begins within the same
			// call.
			if (Step == 0)
			{
				if (Counter.Count() == 0)
				{
					var op = Thread.Pool.GetData<TerrainFlushOperators>("TerrainFlushOperators", false);
					op.Parent = this;
					Counter.Add(op);

					if (FlushThread == TerrainThreads.UNITY)
					{
						ActionProcessor.AddToUnity(op);
					}
					else if (FlushThread == TerrainThreads.THREAD)
					{
						ActionProcessor.AddToThread(op);
					}
					else if (FlushThread == TerrainThreads.ALL_THREADS)
					{
						ActionProcessor.AddToThreadFast(op);
					}
					else
					{
						// Any other thread setting runs the task right away on the calling thread.
						op.Execute(Thread);
					}
				}

				if (Counter.Count() != 0)
				{
					if (Counter.IsDone())
					{
						if (CanFinishStep() == false)
							return false;

						for (var i = 0; i < Handlers.Count; i++)
						{
							Handlers.array[i].OnFlushDone(this);
						}

						// With nothing modified there is nothing to generate or build, so the
						// flush closes here.
						if (ModifiedChunks.Count == 0)
						{
							Close();
							return true;
						}

						Counter.Clear();
						Step = 1;
					}
				}
			}

			if (Step == 1)
			{
				if (Counter.Count() == 0)
				{
					//Allocating Chunks
					Chunks.Clear();
					// Chunks gets one null slot per modified chunk, matching ModifiedChunks index
					// for index.
					for (var i = 0; i < ModifiedChunks.Count; i++)
					{
						Chunks.Add(null);
					}

					var op = Thread.Pool.GetData<TerrainFlushGenerate>("TerrainFlushGenerate", false);
					op.Parent = this;
					// A single task is queued with Index -1; only ALL_THREADS instead queues one
					// task per chunk, with Index 0 to count-1.
					op.Index = -1;
					if (GenerationThread == TerrainThreads.UNITY)
					{
						ActionProcessor.AddToUnity(op);
					}
					else if (GenerationThread == TerrainThreads.THREAD)
					{
						ActionProcessor.AddToThread(op);
					}
					else if (GenerationThread == TerrainThreads.ALL_THREADS)
					{
						op.Index = 0;
						ActionProcessor.AddToThreadFast(op);
						Counter.Add(op);
						
						for (var i = 1; i < ModifiedChunks.Count; i++)
						{
							op = Thread.Pool.GetData<TerrainFlushGenerate>("TerrainFlushGenerate", false);
							op.Parent = this;
							op.Index = i;
							ActionProcessor.AddToThreadFast(op);
							Counter.Add(op);
						}
						// The per-chunk tasks are already counted, so the call ends here and their
						// completion is checked on the next call.
						return false;
					}
					else
					{
						op.Execute(Thread);
					}

					Counter.Add(op);
				}

				if (Counter.Count() != 0)
				{
					if (Counter.IsDone())
					{
						if (CanFinishStep() == false)
							return false;

						for (var i = 0; i < Handlers.Count; i++)
						{
							Handlers.array[i].OnChunksGenerationDone(this);
						}

						Counter.Clear();
						Step = 2;
					}
				}
			}

			if (Step == 2)
			{
				if (Counter.Count() == 0)
				{
					var op = Thread.Pool.GetData<TerrainFlushBuild>("TerrainFlushBuild", false);
					op.Parent = this;
					op.Instant = false;
					// Only INSTANT builds inline on this thread; every other setting queues the
					// build on the Unity thread.
					if (BuildThread == TerrainThreads.INSTANT)
					{
						op.Instant = true;
						op.Execute(Thread);
					}
					else
					{
						ActionProcessor.AddToUnity(op);	
					}

					Counter.Add(op);
				}

				if (Counter.Count() != 0)
				{
					if (Counter.IsDone())
					{
						if (CanFinishStep() == false)
							return false;

						Counter.Clear();
						Close();
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Every handler is asked even after one refuses, so all of them see the voxel; the result
		/// is true only if none returned false.
		/// </summary>
		public bool OnModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
		{
            bool Ret = true;
			for (var i = Handlers.Count - 1; i >= 0; i--)
			{
				if (Handlers.array[i].OnModifyVoxel(Operator, ref Flush) == false)
				{
					Ret = false;
				}
			}

			return Ret;
		}

		public bool CanModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
		{
			bool Ret = true;
			for (var i = Handlers.Count - 1; i >= 0; i--)
			{
				if (Handlers.array[i].CanModifyVoxel(Operator, ref Flush) == false)
				{
					Ret = false;
				}
			}

			return Ret;
		}

		public void OnOperatorFlush(ITerrainOperator Operator)
		{
			for (var i = Handlers.Count - 1; i >= 0; i--)
			{
				Handlers.array[i].OnOperatorFlush(Operator);
			}
		}

		public override void Close()
		{
			// Processors are notified before handlers, and both before the base close.
			for (var i = 0; i < TerrainManager.Instance.Processors.Count; i++)
			{
				TerrainManager.Instance.Processors[i].OnClosingFlush(this);
			}
			
			for (var i = 0; i < Handlers.Count; i++)
			{
				Handlers.array[i].OnClose(this);
			}
			
			base.Close();
		}

		public static void AddChunkVoxelToGenerate(ActionThread Thread, TerrainBlock Block, int ChunkId, int x, int y, int z,FList<TerrainChunkRef> ModifiedChunks)
		{
			// ChunkId decomposes with z fastest: for ChunkPerBlock 4 and ChunkId 27, i = 3, j = 6
			// % 4 = 2 and k = 27 / 16 = 1, so k pairs with x, j with y and i with z. Subtracting
			// the chunk origins leaves chunk-local voxel coordinates.
			var ChunkPerBlock = Block.Information.ChunkPerBlock;
			var VoxelPerChunk = Block.Information.VoxelPerChunk;

			//Chunk position inside the block
			var i = ChunkId % ChunkPerBlock;
			var j = (ChunkId / ChunkPerBlock) % ChunkPerBlock;
			var k = ChunkId / (ChunkPerBlock * ChunkPerBlock);

			//Voxel in Chunk Space
			x = x - k * VoxelPerChunk;
			y = y - j * VoxelPerChunk;
			z = z - i * VoxelPerChunk;

			//Part any +/-1
			int l = 0, m = 0, n = 0;
			// Each axis gets -1 when the local voxel lies in its first two layers and +1 in its
			// last two, else 0.
			if (x <= 1)
				l = -1;
			else if (x >= TerrainManager.Instance.Informations.VoxelPerChunk - 2)
				l = 1;

			if (y <= 1)
				m = -1;
			else if (y >= TerrainManager.Instance.Informations.VoxelPerChunk - 2)
				m = 1;

			if (z <= 1)
				n = -1;
			else if (z >= TerrainManager.Instance.Informations.VoxelPerChunk - 2)
				n = 1;

			// Around is passed by reference through every lookup and add, so each call starts from
			// the values the previous one left.
			TerrainChunkRef Around = new TerrainChunkRef(Block.BlockId,ChunkId);

			TerrainBlock BX = null;

			CheckAndAddToList(Thread, Block,ModifiedChunks, Block, ref Around);

			// Neighbor offsets are applied along x, y, z, y with z, and all three; a zero offset
			// repeats the unshifted position, and the duplicate check drops chunks already listed.
			if (Block.GetAroundChunk(ref BX, k + 1 + l, j + 1, i + 1, ref Around))
			{
				CheckAndAddToList(Thread, Block,ModifiedChunks, BX, ref Around);
            }

			if (Block.GetAroundChunk(ref BX, k + 1, j + 1 + m, i + 1, ref Around))
			{
				CheckAndAddToList(Thread, Block,ModifiedChunks, BX, ref Around);
			}

			if (Block.GetAroundChunk(ref BX, k + 1, j + 1, i + 1 + n, ref Around))
			{
				CheckAndAddToList(Thread, Block,ModifiedChunks, BX, ref Around);
			}

			if (Block.GetAroundChunk(ref BX, k + 1, j + 1 + m, i + 1 + n, ref Around))
			{
				CheckAndAddToList(Thread, Block,ModifiedChunks, BX, ref Around);
			}

			if (Block.GetAroundChunk(ref BX, k + 1 + l, j + 1 + m, i + 1 + n, ref Around))
			{
				CheckAndAddToList(Thread, Block,ModifiedChunks, BX, ref Around);
			}
		}

		public static bool IsFlushing(uint BlockId, int ChunkId,FList<TerrainChunkRef> ModifiedChunks)
		{
			for (var i = ModifiedChunks.Count - 1; i >= 0; i--)
			{
				if (ModifiedChunks.array[i].ChunkId == ChunkId &&
				    ModifiedChunks.array[i].BlockId == BlockId)
				{
					return true;
				}
			}
			return false;
		}

		public static void CheckAndAddToList(ActionThread Thread, TerrainBlock Block, FList<TerrainChunkRef> ModifiedChunks, TerrainBlock AroundBlock, ref TerrainChunkRef Around)
		{
			// Chunks are recorded by their parent id, so two chunks with the same parent produce
			// one entry.
			Around.ChunkId = AroundBlock.GetChunkParent(Around.ChunkId);

			if (IsFlushing(Around.BlockId, Around.ChunkId, ModifiedChunks))
			{
				return;
			}

			ModifiedChunks.Add(Around);
		}

		/// <summary>
		/// Linear duplicate check on (BlockId, ChunkId), the same test IsFlushing makes.
		/// </summary>
		public void AddModifiedChunk(UInt16 BlockId, Int32 ChunkId)
		{
			for (var i = ModifiedChunks.Count-1; i >= 0; i--)
			{
				if (ModifiedChunks.array[i].ChunkId == ChunkId &&
				    ModifiedChunks.array[i].BlockId == BlockId)
				{
					return;
				}
			}
			
			ModifiedChunks.Add(new TerrainChunkRef(){BlockId = BlockId, ChunkId = ChunkId});
		}

		/// <summary>
		/// Returns null both when the name is missing and when the stored object is not a T.
		/// </summary>
		public T GetCustomObject<T>(string Name) where T:class
		{
			object Ret;
			if (CustomObjects.TryGetValue(Name, out Ret) == true)
			{
				return Ret as T;
			}

			return null;
		}

		/// <summary>
		/// The first object stored under a name is kept; later calls with that name are ignored.
		/// </summary>
		public void SetCustomObject(string Name, object obj)
		{
			lock (CustomObjects)
			{
				if (CustomObjects.ContainsKey(Name) == false)
				{
					CustomObjects.Add(Name, obj);
				}
			}
		}
	}
}
