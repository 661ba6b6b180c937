/*
 * Ticks a block's processors on worker threads and on the Unity main thread. Each ProcessorUpdater
 * wraps one IBlockProcessor, and its State decides which side calls it.
 * TerrainBlockProcessorUpdateAction keeps those updaters for one block. On every thread or Unity
 * update it walks them round-robin from a cursor kept per thread, and stops early when the thread
 * runs out of time. Init must run before the updates, AddProcessor fills the list, and Clear stops
 * the action and resets every cursor.
 */
using System;
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
	public class ProcessorUpdater
	{
		/// <summary>
		/// THREAD runs only in UpdateThread, UNITY only in UpdateUnity, and ALL runs in both.
		/// </summary>
		public enum ProcessorStates:byte
		{
			THREAD,
			UNITY,
			ALL
		}

		public ICustomTerrainData CustomData;
		public IBlockProcessor Processor;
		public ProcessorStates State = ProcessorStates.ALL;
		
		public ProcessorUpdater()
		{

		}
		public void UpdateThread(ActionThread Thread ,TerrainBlockProcessorUpdateAction Action)
        {
			if (State == ProcessorStates.THREAD || State == ProcessorStates.ALL)
			{
				if (Processor.OnTerrainThreadUpdate(Thread, Action,this))
				{
					// Interlaced processors ping-pong between the two sides: a true return on the
					// thread side moves the updater to UNITY, and UpdateUnity moves it back. ALL
					// never flips.
					if (State == ProcessorStates.THREAD && Processor.InterlacedUpdate)
						State = ProcessorStates.UNITY;
				}
			}			
        }
		public void UpdateUnity(ActionThread Thread , TerrainBlockProcessorUpdateAction Action)
		{
			if (State == ProcessorStates.UNITY || State == ProcessorStates.ALL)
			{
				if (Processor.OnTerrainUnityUpdate(Thread, Action,this))
				{
					if (State == ProcessorStates.UNITY && Processor.InterlacedUpdate)
						State = ProcessorStates.THREAD;
				}
			}
		}
		/// <summary>
		/// The lookup happens only on the first call, so later calls return the cached data
		/// whatever Name they pass; Clear drops the cache.
		/// </summary>
		public ICustomTerrainData GetCustomData(TerrainBlock Block,string Name)
		{
			if (CustomData == null)
				CustomData = Block.Voxels.GetCustomData<ICustomTerrainData>(Name);
			return CustomData;
		}
        public void Clear()
        {
			State = ProcessorStates.ALL;
			CustomData = null;
			Processor = null;
        }
    }
	public class TerrainBlockProcessorUpdateAction:IAction
	{
		public TerrainBlock Block;

		public FList<ProcessorUpdater> Updaters = new FList<ProcessorUpdater>(1);
		/// <summary>
		/// Holds one resume cursor per thread. It has ThreadManager's thread count plus one slots,
		/// read at ThreadId + 1, so ThreadId may start at -1.
		/// </summary>
		public int[] Threads;
		public bool IsStopped;

		public TerrainBlockProcessorUpdateAction() : base()
		{

		}
        public void Init(TerrainBlock Block)
        {
			this.Block = Block;
			IsStopped = false;
        }
		public void AddProcessor(IBlockProcessor Processor)
		{
			if (Threads == null)
				Threads = new int[ThreadManager.Instance.Threads.Length + 1];
			ProcessorUpdater Updater = new ProcessorUpdater();
			Updater.Processor = Processor;
			// Interlaced processors start on the thread side and then alternate.
			if(Processor.InterlacedUpdate)
			{
				Updater.State = ProcessorUpdater.ProcessorStates.THREAD;
			}
			else if(Processor.EnableUnityUpdateFunction && Processor.EnableThreadUpdateFunction)
			{
				Updater.State = ProcessorUpdater.ProcessorStates.ALL;
			}
			else if(Processor.EnableUnityUpdateFunction)
			{
				Updater.State = ProcessorUpdater.ProcessorStates.UNITY;
			}
			else
			{
				Updater.State = ProcessorUpdater.ProcessorStates.THREAD;
			}
			Updaters.Add(Updater);
		}
		public override bool OnThreadUpdate(ActionThread Thread)
		{
			// Returning true once stopped ends the action.
			if (IsStopped)
				return true;
			int From = Threads[Thread.ThreadId + 1];
			for (int i = 0; i < Updaters.Count; i++)
			{
				// Wraps the cursor. For example, with 3 updaters and a stored cursor of 2, the
				// updaters run in the order 2, 0, 1, and each call runs at most Count of them.
				if (From >= Updaters.Count)
					From = 0;
				Updaters.array[From].UpdateThread(Thread, this);
				if (!Thread.HasTime())
				{
					// Advances past the updater that just ran, so the next call resumes with the
					// following one and doesn't repeat it.
					From++;
					break;
				}
				From++;
			}
			Threads[Thread.ThreadId + 1] = From;
			return false;
		}
		public override bool OnUpdate(ActionThread Thread)
		{
			if (IsStopped)
				return true;
			int From = Threads[Thread.ThreadId + 1];
			for (int i = 0; i < Updaters.Count; i++)
			{
				if (From >= Updaters.Count)
					From = 0;
				Updaters.array[From].UpdateUnity(Thread, this);
				if (!Thread.HasTime())
				{
					From++;
					break;
				}
				From++;
			}
			Threads[Thread.ThreadId + 1] = From;
			return false;
		}

		public override void Clear()
		{
			IsStopped = true;
			Updaters.Clear();
			for (int i = 0; i < Threads.Length; i++)
			{
				Threads[i] = 0;
			}
		}
	}
}
