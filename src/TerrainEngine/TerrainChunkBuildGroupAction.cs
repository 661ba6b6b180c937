/*
 * Builds a batch of already generated chunks over several OnExecute calls. Step 0 makes sure each
 * chunk's game object exists. Step 1 builds every mesh and fires OnActionEvent. Step 2 notifies
 * the group event and every TerrainManager processor chunk by chunk, resuming from
 * CallEventPosition when the thread runs out of time. OnExecute returns true only once every chunk
 * has been notified.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
	public class TerrainChunkBuildGroupAction:TerrainChunkBuildAction
	{
		public FList<ChunkGenerateInfo> Builds;
		bool Force;
		int CallEventPosition;
		public byte Step;
		public bool CanBuild = true;
		public GenerateAndBuildGroupEvent Event;
		public TerrainChunkBuildGroupAction() : base()
		{
		}
		public void Init(FList<ChunkGenerateInfo> ToBuild, bool Force)
		{
			if (Builds == null)
				Builds = new FList<ChunkGenerateInfo>(ToBuild.Count + 1);
			// AddRange appends, so the list must be emptied through Clear before a pooled instance
			// is initialised again.
			Builds.AddRange(ToBuild);
			this.Force = Force;
			CallEventPosition = 0;
			Event = null;
			OnActionEvent = null;
		}
		public override void Clear()
		{
			Step = 0;
			CanBuild = true;
			Builds.Clear();
			Force = false;
			CallEventPosition = 0;
			OnActionEvent = null;
			Event = null;
		}
		public void Build(ActionThread Thread)
		{
			HasCalledEvents = true;
			Generate(Thread);
			if (OnActionEvent != null)
				OnActionEvent(Thread, this);
			Step = 2;
		}
		public override bool OnExecute(ActionThread Thread)
		{
			if(Step == 0)
			{
				// If any chunk's game object isn't ready and Force is off, the step stays at 0 and
				// the check is repeated on the next call.
				if (!CheckGameObjects(Thread) && !Force)
					return false;
				Step = 1;
				if (!Thread.HasTime())
					return false;
			}
			if (Step == 1)
			{
				if (CanBuild)
					Build(Thread);
				if (!Thread.HasTime())
					return false;
			}
			if(Step == 2)
			{
				CallEvents(Thread);
				if (CallEventPosition >= Builds.Length)
					return true;
				return false;
			}
			return false;
		}
		public bool CheckGameObjects(ActionThread Thread)
		{
			TerrainChunkRef Handle;
			TerrainBlock Script = null; 
			TerrainChunkScript ChunkScript = null;
			bool Ok = true;
			for (int i = 0; i < Builds.Length; i++)
			{
				Handle = Builds.array[i].ChunkRef;
				if (!Handle.IsValid(ref Script))
					continue;
				// A chunk whose Data is null counts as having invalid mesh data.
				if (!Script.CheckChunkGameObject(Handle.ChunkId, ref ChunkScript, Builds.array[i].Data != null ? Builds.array[i].Data.IsValid() : false))
					Ok = false;
				if (Event != null)
					Event.OnBuildCheckGameObject(Thread, Script, Handle.ChunkId);
			}
			return Ok;
		}
		void Generate(ActionThread Thread)
		{
			TerrainChunkRef Handle;
			TerrainBlock Script = null;
			for (int i = 0; i < Builds.Count; i++)
			{
				Handle = Builds.array[i].ChunkRef;
				if (!Handle.IsValid(ref Script))
					continue;
				Script.Build(Builds.array[i].Data, Handle.ChunkId, true, false, true);
			}
		}
		public void CallEvents(ActionThread Thread)
		{
			TerrainChunkRef Handle;
			TerrainBlock Script = null;
			int j;
			int Count = TerrainManager.Instance.Processors.Count;
			while (CallEventPosition < Builds.Count)
			{
				Handle = Builds.array[CallEventPosition].ChunkRef;
				// The position advances before the validity check, so an invalid chunk is skipped
				// and never revisited.
				CallEventPosition++;

				if (!Handle.IsValid(ref Script))
					continue;
				if (Event != null)
					Event.OnBuildChunk(Thread, Script, Handle.ChunkId);

				for (j = 0; j < Count; j++)
					TerrainManager.Instance.Processors[j].OnChunkBuild(Script, Handle.ChunkId, null);

				// Time is checked after each chunk, so every call handles at least one chunk.
				if (!Thread.HasTime())
					break;
			}
		}
	}
}
