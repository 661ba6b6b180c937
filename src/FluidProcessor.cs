/*
 * Simulates and renders fluid voxels for each terrain block. Setup runs in order: OnInitManager
 * resolves the fluid definitions, CanStart fills the static flow-direction table and checks mesh
 * constructors, and OnStart creates the pooled template object. For each block,
 * TerrainThreadFluidProcess moves the FluidDatas stored under InternalDataName through flow and
 * mesh-generation steps, sharing chunk work among threads with one coordinating thread.
 * TerrainUnityFluidProcess then applies the generated meshes to pooled sub-objects and resets the
 * step to NONE. Flow reads a padded window of cells, including neighbour blocks, and reports every
 * changed cell to all processors through OnFlushVoxels.
 */
using System;
using UnityEngine;
using TerrainEngine;

[AddComponentMenu("TerrainEngine/Processors/Fluids")]
public class FluidProcessor : IBlockProcessor
{
	public static PoolInfo PoolContainer;

	/// <summary>
	/// One entry per fluid kind. The position of an entry in this array is the FluidIndex stored in
	/// mesh entries and appended to sub-object names, so reordering it changes which meshes belong
	/// to which fluid.
	/// </summary>
	public TerrainEngine.FluidInformation[] Fluids;
	/// <summary>
	/// Passed unchanged to each cell's Flow call in FlowFluids.
	/// </summary>
	public bool IgnoreZ;
	/// <summary>
	/// Only forwarded to the generator built in GetGenerator.
	/// </summary>
	public int YOffset;
	public GameObject DefaultWaterObject;
	public bool GenerateOcean = true;

	/// <summary>
	/// Pool id of the template object created in OnStart. BuildChunkFluid takes fluid sub-objects
	/// from this pool and returns them to it, so OnStart must run before any mesh is built or
	/// closed.
	/// </summary>
	int DefaultPoolId;
	public string State = string.Empty;

	public FluidProcessor ()
	{

	}

	public override void OnInitManager (TerrainManager Manager)
	{
		base.OnInitManager (Manager);

		// GetGenerator builds the same key by hand, so per-block data written by the generator and
		// read here must keep matching this string.
		InternalDataName = "Fluid-" + DataName;
		// With no fluids configured, a single water entry is created so the rest of the processor
		// always has at least one fluid.
		if (Fluids == null || Fluids.Length <= 0) {
			Fluids = new FluidInformation[1];
			Fluids [0] = new FluidInformation ();		// Default FluidInformation
			Fluids [0].VoxelName = "Water";
			Fluids [0].Viscosity = 0;
			Fluids [0].MinVolumeToFlow = 0;
			Fluids [0].VoxelID = Manager.Palette.GetVoxelId ("Water");

		}
		foreach (FluidInformation Fi in Fluids) {
			Fi.Init ();									// Init TextureID and Colors infos
			// The voxel id is resolved from VoxelName for every entry, including entries that
			// already had an id.
			Fi.VoxelID = Manager.Palette.GetVoxelId (Fi.VoxelName);
			if (Fi.Constructor == null) {
				// Falls back to a FluidMeshConstructor on the same GameObject. If none exists the
				// constructor stays null and CanStart refuses to start.
				Fi.Constructor = GetComponent<FluidMeshConstructor>();
			}
		}
	}

	public override void OnInitSeed (int Seed)
	{
		base.OnInitSeed (Seed);
	}

	public override bool CanStart ()
	{
		// The table is static and filled only once for all instances. Its index is a bit mask: 1
		// left, 2 right, 4 forward, 8 backward. Combinations are ORs of these bits, for example 5
		// = 4|1 is forward plus left and 15 is all four. Index 0 and indices 16 to 31 stay null.
		if (FluidTempBlock.FlowDirection == null) {
			FluidTempBlock.FlowDirection = new FluidTempBlock.FluidFlowDelegate[32];
			FluidTempBlock.FlowDirection [1] = FluidTempBlock.FlowLeft;
			FluidTempBlock.FlowDirection [2] = FluidTempBlock.FlowRight;
			FluidTempBlock.FlowDirection [4] = FluidTempBlock.FlowForward;
			FluidTempBlock.FlowDirection [8] = FluidTempBlock.FlowBackward;
			FluidTempBlock.FlowDirection [3] = FluidTempBlock.FlowLeftRight;
			FluidTempBlock.FlowDirection [12] = FluidTempBlock.FlowForwardBackward;
			FluidTempBlock.FlowDirection [5] = FluidTempBlock.FlowForwardLeft;
			FluidTempBlock.FlowDirection [6] = FluidTempBlock.FlowForwardRight;
			FluidTempBlock.FlowDirection [9] = FluidTempBlock.FlowBackwardLeft;
			FluidTempBlock.FlowDirection [10] = FluidTempBlock.FlowBackwardRight;	
			FluidTempBlock.FlowDirection [7] = FluidTempBlock.FlowLeftRightForward;
			FluidTempBlock.FlowDirection [11] = FluidTempBlock.FlowLeftRightBackward;
			FluidTempBlock.FlowDirection [13] = FluidTempBlock.FlowForwardBackwardLeft;
			FluidTempBlock.FlowDirection [14] = FluidTempBlock.FlowForwardBackwardRight;
			FluidTempBlock.FlowDirection [15] = FluidTempBlock.FlowAll;
		}

		// Turns on both the thread-side and the Unity-side update, which reach
		// TerrainThreadFluidProcess and TerrainUnityFluidProcess through the two override wrappers
		// below.
		EnableUnityUpdateFunction = true;
		EnableThreadUpdateFunction = true;
		InterlacedUpdate = true;

		// The first fluid without a constructor stops the terrain from starting. Every other fluid
		// gets a back-reference to this processor.
		foreach (FluidInformation Fi in Fluids) {
			if (Fi.Constructor == null) {
				Debug.LogError ("There is no MeshConstructor for the FluidProcessor. Terrain can not start");
				return false;
			}
			Fi.Constructor.Processor = this;
		}
		return true;
	}

	public override void OnStart ()
	{			
		UnityEngine.Debug.Log ("FluidProcessor : Starting");

		// The template is a copy of DefaultWaterObject, or an empty object if none is set. It is
		// named DataName so OnTerrainUnityClose can recognise pooled copies by name. It is
		// inactive and parented to this processor.
		GameObject DefaultFluid = (DefaultWaterObject == null) ? new GameObject () : GameObject.Instantiate<GameObject> (DefaultWaterObject);
		DefaultFluid.name = DataName;
		DefaultFluid.AddComponent<TerrainSubScript> ();
		DefaultFluid.SetActive (false);
		DefaultFluid.transform.parent = transform;
		
		// The pool key includes the template's instance id, so two processors with the same data
		// name get separate pools.
		DefaultPoolId = GameObjectPool.GetPoolId (InternalDataName + DefaultFluid.GetInstanceID (), true);
		GameObjectPool.SetDefaultObject (DefaultPoolId, DefaultFluid);

		// Constructors are started only after the pool exists.
		for (int j = 0; j < Fluids.Length; j++) {
			Fluids [j].Constructor.OnStart ();
		}
	}


	public override void OnBlockDataCreate (TerrainDatas Data)
	{
		// Ensures each block's voxel data carries exactly one FluidDatas under InternalDataName.
		// Later methods cast and use it without null checks.
		FluidDatas FluidData = Data.GetCustomData <TerrainEngine.FluidDatas> (InternalDataName);
		
		if (FluidData == null) {
			FluidData = new FluidDatas ();
			Data.RegisterCustomData (InternalDataName, FluidData);
		}
	}

	public override void OnTerrainUnityClose (TerrainEngine.TerrainBlock Terrain)
	{
		// Returns to the pool every sub-object whose name equals DataName, the name
		// BuildChunkFluid gives every object it takes from the pool.
		ITerrainScript Script = Terrain.Script;
		if (Script != null && Script.Containers != null) {
			ITerrainScript.SubScriptsContainer FC;
			for (int C=0; C<Script.Containers.Count; C++) {
				FC = Script.Containers.array [C];
				for (int i = 0; i < FC.Scripts.Count; i++) {
					// The cast to object makes this a plain reference check rather than Unity's
					// overloaded null comparison.
					if ((object)FC.Scripts.array [i] != null && FC.Scripts.array [i].name == DataName) {
						GameObjectPool.Pools.array [DefaultPoolId].CloseObject (FC.Scripts.array [i].gameObject);
					}
				}
			}
		}
	}

	public override void OnFlushVoxels (ActionThread Thread, TerrainObject Obj, ref VoxelFlush Voxel)
	{
		// FlowFluids reports its own changes with SEND_EVENTS. Skipping that type keeps flow
		// results from being written back over the fluid data here.
		if (Voxel.ModType == VoxelModificationType.SEND_EVENTS)
			return;
		FluidDatas FData = Voxel.Block.Voxels.GetCustomData <FluidDatas> (InternalDataName);
		if (TerrainManager.Instance.Palette.GetType (Voxel.NewType) == VoxelTypes.FLUID) {		
			// The 0..1 voxel volume is scaled by MaxVolume minus 10 and clamped to a byte. For
			// example, NewVolume 0.5 stores half of (MaxVolume - 10). Any non-fluid type clears
			// the volume. Both branches reset the direction to NONE.
			FData.SetVolumeAndDirection (Voxel.x, Voxel.y, Voxel.z, Voxel.ChunkId, (byte)Mathf.Clamp ((((FluidData.MaxVolume - 10) * Voxel.NewVolume)), 0f, 255f), FluidDirections.NONE);
		} else {
			FData.SetVolumeAndDirection (Voxel.x, Voxel.y, Voxel.z, Voxel.ChunkId, 0, FluidDirections.NONE);
		}
	}

	public override void OnChunksGenerationDone (TerrainBlock Terrain)
	{
		// When a block finishes generating, chunks along each shared face with an existing
		// neighbour are flagged on both sides. Flow at a seam reads voxels across the boundary, so
		// both sides must recompute.
		TerrainInformationData FormatSettings = Terrain.Information;
		FluidDatas FData = (FluidDatas)Terrain.Voxels.GetCustomData <FluidDatas> (InternalDataName);
		FluidDatas OFData = null;
		
		int TotalChunks = FormatSettings.TotalChunksPerBlock;
		int i;	
		int x = 0;
		int y = 0;
		int z = 0;
		
		if (Terrain.LeftBlock != null) {
			TerrainBlock B = Terrain.LeftBlock as TerrainBlock;
			OFData = (FluidDatas)B.Voxels.GetCustomData <FluidDatas> (InternalDataName);
			
			// Compare is the last chunk index on an axis. With 4 chunks per block it is 3: this
			// block's x == 0 chunks and the left neighbour's x == 3 chunks get flagged.
			int Compare = FormatSettings.ChunkPerBlock - 1;		
			for (i=0; i<TotalChunks; i++) {
				x = 0;
				y = 0;
				z = 0;
				TerrainChunk.GetChunkLocal (Terrain.Information.ChunkPerBlock, ref x, ref y, ref z, i);			
				if (x == 0)
					FData.States [i].MustReload = true;
				if (x == Compare)
					OFData.States [i].MustReload = true;			
			}		
			// Marking both blocks dirty lets the coordinating thread start a new flow cycle for
			// each of them.
			FData.Dirty = true;
			OFData.Dirty = true;
		}
		
		if (Terrain.RightBlock != null) {
			TerrainBlock B = Terrain.RightBlock as TerrainBlock;
			OFData = (FluidDatas)B.Voxels.GetCustomData <FluidDatas> (InternalDataName);
			
			int Compare = FormatSettings.ChunkPerBlock - 1;
			
			for (i=0; i<TotalChunks; i++) {
				x = 0;
				y = 0;
				z = 0;
				TerrainChunk.GetChunkLocal (Terrain.Information.ChunkPerBlock, ref x, ref y, ref z, i);
				
				if (x == Compare)
					FData.States [i].MustReload = true;
				if (x == 0)
					OFData.States [i].MustReload = true;			
			}		
			FData.Dirty = true;
			OFData.Dirty = true;
		}
		
		if (Terrain.BackwardBlock != null) {
			TerrainBlock B = Terrain.BackwardBlock as TerrainBlock;
			OFData = (FluidDatas)B.Voxels.GetCustomData <FluidDatas> (InternalDataName);
			
			int Compare = FormatSettings.ChunkPerBlock - 1;
			
			for (i=0; i<TotalChunks; i++) {
				x = 0;
				y = 0;
				z = 0;
				TerrainChunk.GetChunkLocal (Terrain.Information.ChunkPerBlock, ref x, ref y, ref z, i);
				
				if (z == 0)
					FData.States [i].MustReload = true;
				if (z == Compare)
					OFData.States [i].MustReload = true;			
			}		
			FData.Dirty = true;
			OFData.Dirty = true;
		}
		
		if (Terrain.ForwardBlock != null) {
			TerrainBlock B = Terrain.ForwardBlock as TerrainBlock;
			OFData = (FluidDatas)B.Voxels.GetCustomData <FluidDatas> (InternalDataName);
			
			int Compare = FormatSettings.ChunkPerBlock - 1;
			
			for (i=0; i<TotalChunks; i++) {
				x = 0;
				y = 0;
				z = 0;
				TerrainChunk.GetChunkLocal (Terrain.Information.ChunkPerBlock, ref x, ref y, ref z, i);
				
				if (z == Compare)
					FData.States [i].MustReload = true;
				if (z == 0)
					OFData.States [i].MustReload = true;			
			}		
			FData.Dirty = true;
			OFData.Dirty = true;
		}
		
		if (Terrain.BottomBlock != null) {
			TerrainBlock B = Terrain.BottomBlock as TerrainBlock;
			OFData = (FluidDatas)B.Voxels.GetCustomData <FluidDatas> (InternalDataName);
			
			int Compare = FormatSettings.ChunkPerBlock - 1;
			
			for (i=0; i<TotalChunks; i++) {
				x = 0;
				y = 0;
				z = 0;
				TerrainChunk.GetChunkLocal (Terrain.Information.ChunkPerBlock, ref x, ref y, ref z, i);
				
				if (y == 0)
					FData.States [i].MustReload = true;
				if (y == Compare)
					OFData.States [i].MustReload = true;					
			}		
			FData.Dirty = true;
			OFData.Dirty = true;
		}
	}

	public override bool OnTerrainThreadUpdate (ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
	{
		return TerrainThreadFluidProcess (Thread, Action.Block, Action, Updater);
	}

	public override bool OnTerrainUnityUpdate (ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
	{
		return TerrainUnityFluidProcess (Thread, Action.Block, Action, Updater);
	}		

	public override IWorldGenerator GetGenerator ()
	{
		// The generator receives the same Fluids array reference as this processor, not a copy.
		FluidGenerator fg = new FluidGenerator ();
		fg.Priority = Priority;
		fg.Name = InternalName;
		fg.DataName = "Fluid-" + DataName;
		fg.GenerateOcean = GenerateOcean;	
		fg.YOffset = YOffset;
		fg.Fluids = Fluids;

		return fg;
	}
	
	/// <summary>
	/// The thread whose ThreadId is a multiple of the thread count acts as coordinator. Only it
	/// starts a cycle when the data is Dirty, advances steps, and reports when Unity-side building
	/// is needed. Other threads only take chunk ids within the current step and always return
	/// false.
	/// </summary>
	public bool TerrainThreadFluidProcess (ActionThread Thread, TerrainBlock Terrain, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
	{
		if (Terrain == null || Terrain.HasState(TerrainBlockStates.CLOSED))
			return false;
			
		FluidDatas FData = Updater.GetCustomData (Terrain, InternalDataName) as FluidDatas;
		bool MustUpdateUnity = false;
		// With 4 threads, thread 0 is the coordinator. So is any id that is a multiple of 4.
		bool MultiThreadProcess = ((Thread.ThreadId % ThreadManager.Instance.Threads.Length) == 0);
		
		if (FData.Step == FluidDatas.FluidSteps.NONE) {
			if (MultiThreadProcess) {
				if (!FData.Dirty)
					return false;
			
				// Created lazily, sized to the thread count so ThreadId indexes it. Each flag
				// records that the thread has run out of work in the current step, and a helper
				// whose flag is set returns at once.
				if (FData.ThreadsState == null)
					FData.ThreadsState = new bool[ThreadManager.Instance.Threads.Length];
					
				// Dirty is cleared before the cycle starts, so any edit that arrives during the
				// cycle sets it again.
				FData.Dirty = false;
				FData.InitStep (FluidDatas.FluidSteps.FLOW_FLUIDS_1);
			} else {
				return false;
			}
		} 
		
		if (FData.ThreadsState == null || (!MultiThreadProcess && FData.ThreadsState[Thread.ThreadId])) {
			return false;
		}
		
		if (FData.Step == FluidDatas.FluidSteps.FLOW_FLUIDS_1 || FData.Step == FluidDatas.FluidSteps.FLOW_FLUIDS_2) {
			int Id =0;
			int xyz=0;
			// GetNextId hands out work ids shared among the threads. Id equal to -1 after the loop
			// marks that this thread found no more work.
			while (FData.GetNextId (ref Id)) {
				xyz = FData.GetChunkId (Id);
				FlowChunk (Thread, FData, Terrain, xyz);
				FData.Finish ();
				// Stops early on the thread's time budget, checked with minus half of
				// MaxActionTime. Ids not yet taken remain for later calls.
				if (!Thread.HasTime (-(Thread.MaxActionTime / 2))) {
					break;
				}
			}
			
			if (Id == -1) {
				FData.ThreadsState [Thread.ThreadId] = true;
			}
			if ((MultiThreadProcess && Id == -1 && FData.IsFinished ())) {			
				// The next step is the next enum value by byte arithmetic, so the declaration
				// order of FluidSteps defines the pipeline.
				FData.InitStep ((FluidDatas.FluidSteps)((byte)FData.Step + 1));
			}
		} else if (FData.Step == FluidDatas.FluidSteps.GENERATE_MESH) {
			// Id starts at -1 so a thread that skips the loop counts as finished for this step.
			int Id=-1;
			// Helper threads generate meshes only for VoxelBlock terrain. For other blocks the
			// coordinator does all of it.
			if ((Terrain as VoxelBlock) != null || MultiThreadProcess) {
				while (FData.GetNextId (ref Id)) {
					GenerateChunk (Thread, FData, Terrain, 
						FData.FluidMesh.array [Id].ChunkId, 
						FData.FluidMesh.array [Id].FluidIndex, Id);				
				
					FData.Finish ();
					if (!Thread.HasTime (-(Thread.MaxActionTime / 2))) {
						break;
					}
				}
			}
			if (Id == -1) {					
				FData.ThreadsState [Thread.ThreadId] = true;
			}
			if ((MultiThreadProcess && Id == -1 && FData.IsFinished ())) {
				FData.InitStep (FluidDatas.FluidSteps.BUILD_MESH);
				// This return value is what asks for the Unity-side build of the finished meshes.
				MustUpdateUnity = true;
			}
		}
    
		if (MultiThreadProcess)
			return MustUpdateUnity;

		return false;
	}
    
	public bool TerrainUnityFluidProcess (ActionThread Thread, TerrainBlock Terrain, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
	{
		if (Terrain == null || Terrain.HasState(TerrainBlockStates.CLOSED))
			return false;
			
		FluidDatas FData = Updater.GetCustomData (Terrain, InternalDataName) as FluidDatas;
		
		// Dirty is cleared when a thread cycle starts and set again by FlowChunk when a chunk
		// changed. False here means the cycle produced nothing to build.
		if (!FData.Dirty) {
			FData.InitStep (FluidDatas.FluidSteps.NONE);
			return true;
		}
		
		int i;
		int FluidLength = Fluids.Length;
		int id = 0;
		IMeshData Data = null;
		
		// On the first build only, each fluid's block-wide combined mesh is applied at ChunkId
		// int.MaxValue, which BuildChunkFluid places at local zero, and is then released.
		if (FData.GenerateCount == 0 && FData.CombinedMesh != null) {
			for (i=0; i<FluidLength; i++) {
				Data = FData.CombinedMesh [i];
				if (Data != null) {
					BuildChunkFluid (Terrain, FData, int.MaxValue, i, true, Data);	
					FData.CombinedMesh [i] = null;
				}
			}
		}
		
		FData.IsModified = false;
		int index = 0;	
		// Entries are walked from last to first, and only dirty ones are processed.
		for (id=FData.FluidMesh.Count-1; id>=0; id--) {
			if (!FData.FluidMesh.array [id].Dirty)
				continue;
			// flag modified if was combined 
			if (FData.FluidMesh.array [id].Combined && FData.GenerateCount != 0) {
				UnityEngine.Debug.Log (Terrain.BlockId + ":" + id + " Fluids are modified. Must Remove Combined Mesh");
				FData.IsModified = true;
			}						
			
			index = FData.FluidMesh.array [id].MeshIndex;
			Data = (index != -1) ? FData.FluidMeshData.array [index] : null;
			
			if (!FData.FluidMesh.array [id].Combined) {				
				BuildChunkFluid (Terrain, FData, FData.FluidMesh.array [id].ChunkId, FData.FluidMesh.array [id].FluidIndex, true, Data);					
				FData.FluidMesh.array [id].HasMesh = (Data != null && Data.IsValid ());
				FData.FluidMesh.array [id].Dirty = false;
				// BuildChunkFluid has already closed Data, so the slot is released and the entry
				// no longer points to it.
				if (index != -1) {
					FData.FluidMeshData.array [index] = null;
					FData.FluidMesh.array [id].MeshIndex = -1;
				}
			} else {
				FData.FluidMesh.array [id].HasMesh = (Data != null && Data.IsValid ());
				FData.FluidMesh.array [id].Dirty = false;
			}
		}
		
		// Building with null data removes each fluid's block-wide object and returns it to the
		// pool. Every previously combined entry is then rebuilt as its own chunk object.
		if (FData.IsModified) {
			Data = null;
			index = 0;		
			for (i=0; i<FluidLength; i++) {				
				BuildChunkFluid (Terrain, FData, int.MaxValue, i, false, null);
			}
			
			for (id=FData.FluidMesh.Count-1; id>=0; id--) {
				if (FData.FluidMesh.array [id].Combined) {
					FData.FluidMesh.array [id].Combined = false;
					index = FData.FluidMesh.array [id].MeshIndex;
					Data = (index != -1) ? FData.FluidMeshData.array [index] : null;
					BuildChunkFluid (Terrain, FData, FData.FluidMesh.array [id].ChunkId, FData.FluidMesh.array [id].FluidIndex, true, Data);
				}
			}
		}
		// Counts builds. Once this is nonzero, later edits to combined chunks trigger the split
		// above.
		FData.GenerateCount++;
		
		FData.InitStep (FluidDatas.FluidSteps.NONE);
		return true;
	}
	#region FLUID_FLOW

	/// <summary>
	/// Returns at once unless the chunk is marked dirty. The flag is cleared first so changes made
	/// during flow mark it again. A null FluidData means the chunk holds no fluid.
	/// </summary>
	public void FlowChunk (ActionThread Thread, FluidDatas FData, TerrainBlock Terrain, int ChunkId)
	{
		if (!FData.States [ChunkId].Dirty)
			return;
		FData.States [ChunkId].Dirty = false;
		
		FluidData Fd = FData.Datas [ChunkId];
		
		if (Fd == null) {
			return;
		}
		
		if (ThreadManager.EnableStats)
			Thread.RecordTime ();
			
		// Local Pos in Fluid
		int x = 0, y = 0, z = 0;		
		// Unlike GenerateChunk, this uses the chunk's start in voxels directly.
		TerrainChunk.GetChunkStart (Terrain.Information.ChunkPerBlock, 
                                    Terrain.Information.VoxelPerChunk, ref x, ref y, ref z, ChunkId);
		
		// Flow					
		FluidInformation FluidInfo;
		FluidInterpolation InterPs;
		int FluidLength = Fluids.Length;
		int Flows = 0;
		int FlowsCount = 0;
		bool FluidModified = false;
		int MeshDataIndex = 0;
		bool GenerateMesh = false;
		for (int i=0; i<FluidLength; i++) {
			FluidInfo = Fluids [i];
			if (!FluidInfo.EnableMesh)
				continue;
			
			if (FluidInfo.CanFlow) {
				// Get interpolations
				InterPs = GetInterpolations (Thread, Terrain, x, y, z, FData, FluidInfo.VoxelID);
				FluidInfo.Constructor.OnFlowStart (Thread, FData, ChunkId);
				FlowsCount = 0;
				// Flows counts cells changed by this pass. FlowsCount counts cells holding this
				// fluid.
				Flows = FlowFluids (Thread, InterPs, Fd, FluidInfo, ChunkId, ref FlowsCount);
				FluidInfo.Constructor.OnFlowDone (Thread, FData, ChunkId);
				InterPs.Close ();	
			}
			
			// A mesh is regenerated when flow changed something or the chunk was flagged for
			// reload. Otherwise it is regenerated only if the fluid is present but has no entry or
			// no built mesh.
			GenerateMesh = (Flows != 0 || FData.States [ChunkId].MustReload);
			if (GenerateMesh) {
				MeshDataIndex = FData.GetMeshIndex (ChunkId, (byte)i);
			} else if (FlowsCount != 0) {
				MeshDataIndex = FData.GetMeshIndex (ChunkId, (byte)i);
				GenerateMesh = (MeshDataIndex == -1 || !FData.FluidMesh.array [MeshDataIndex].HasMesh);
			}
			
			if (GenerateMesh) {					
				// Several threads can add to this block's shared mesh list at the same time.
				lock (FData.FluidMesh) {
					if (MeshDataIndex == -1) {					
						FData.FluidMesh.Add (new FluidMeshData (ChunkId, (byte)i, true));
					} else {					
						FData.FluidMesh.array [MeshDataIndex].Dirty = true;
					}
				}
				FluidModified = true;
			}
			
		}
		
		if (FluidModified) {
			// MustReload is cleared only when some fluid was queued. Setting Dirty on the block
			// makes the Unity side build the queued meshes.
			FData.States [ChunkId].MustReload = false;
			FData.Dirty = true;
		}
		
		if (ThreadManager.EnableStats)
			Thread.AddStats ("FLUID_FLOW_CHUNK", Thread.Time (), false);
	}

	#endregion

	#region FLUID_BUILD
	public void GenerateChunk (ActionThread Thread, FluidDatas FData, TerrainBlock Terrain, int ChunkId, byte FluidIndex, int Index)
	{
		FluidInformation FluidInfo = Fluids [FluidIndex];
		if (!FluidInfo.EnableMesh)
			return;
			
		if (ThreadManager.EnableStats)
			Thread.RecordTime ();
        
		IMeshData Data = null;						
		// Local Pos in Terrain
		int x=0, y=0, z=0;		
		// Chunk coordinates times voxels per chunk give the window start. For example, chunk
		// (1,0,2) with 16 voxels per chunk starts at voxel (16,0,32).
		TerrainChunk.GetChunkLocal (Terrain.Information.ChunkPerBlock, ref x, ref y, ref z, ChunkId);
		// Get Interpolation			
		int FluidLength = Fluids.Length;
		
		bool RegenerateCorners = TerrainManager.Instance.HasTerrainOption (TerrainManager.TerrainOptions.REGENERATE_CORNERS);
		
		FluidInterpolation Ps = GetInterpolations (Thread, Terrain,
			                                x * TerrainManager.Instance.Informations.VoxelPerChunk,
			                                y * TerrainManager.Instance.Informations.VoxelPerChunk,
			                                z * TerrainManager.Instance.Informations.VoxelPerChunk,
			                                FData, FluidInfo.VoxelID);
		
		Data = FluidInfo.Constructor.GenerateMesh (Thread, Terrain, ChunkId, FData, Ps, FluidInfo, (byte)FluidInfo.VoxelID);										
		Ps.Close ();
		
		if (Data != null) {                				
			// The mesh goes into a free data slot. TerrainUnityFluidProcess reads that slot
			// through MeshIndex, and -1 means no mesh.
			FData.FluidMesh.array [Index].MeshIndex = FData.GetMeshDataFreeSlot (Data);
		} else {
			FData.FluidMesh.array [Index].MeshIndex = -1;
		}
		if (ThreadManager.EnableStats)
			Thread.AddStats ("FLUID_GENERATE_CHUNK", Thread.Time (), false);
	}

	/// <summary>
	/// Merges the per-chunk meshes of each fluid into CombinedMesh[i], whose VerticesCount and
	/// IndiceCount must already be set. Only entries of that fluid that are both Combined and Dirty
	/// are merged.
	/// </summary>
	public void CombineChunks (ActionThread Thread, FluidDatas FData, TerrainBlock Block)
	{
		IMeshData FluidMesh = null;
		IMeshData FChunk = null;
		bool RegenerateCorners = TerrainManager.Instance.HasTerrainOption (TerrainManager.TerrainOptions.REGENERATE_CORNERS);
		
		int FluidLength = Fluids.Length;
		int i=0;			
		int i1=0;
		int i2=0;
		int i3=0;
		int[] Index;
		int[] OVertices;
		Vector3 Offset;
		int ChunkId = 0;
		int j = 0;
		
		for ( i=0; i<FluidLength; i++) {	
			
			if (!Fluids [i].EnableMesh)
				continue;
			
			FluidMesh = FData.CombinedMesh [i];			
			if (FluidMesh == null || FluidMesh.VerticesCount == 0) continue;
			FluidMesh.Vertices = new Vector3[FluidMesh.VerticesCount];
			i1 = i2 = 0;

			if (FluidMesh.Indices == null) {
				FluidMesh.Indices = new int[1][];
			}
			// Despite its name, OVertices is the merged index buffer.
			OVertices = FluidMesh.Indices [0] = new int[FluidMesh.IndiceCount];
			for (j=FData.FluidMesh.Count-1; j>=0; j--) {
				if (FData.FluidMesh.array [j].FluidIndex != (byte)i || 
                    !FData.FluidMesh.array [j].Combined ||
                    !FData.FluidMesh.array [j].Dirty)
					continue;
				
				if (FData.FluidMesh.array [j].MeshIndex == -1)
					continue;
					
				FChunk = FData.FluidMeshData.array [FData.FluidMesh.array [j].MeshIndex];
				
				if (FChunk == null || !FChunk.IsValid ())
					continue;
					
				// A chunk that would overflow the preset sizes is skipped with an error rather
				// than written.
				if (FChunk.Vertices.Length + i1 > FluidMesh.VerticesCount) {
					UnityEngine.Debug.LogError ("Too many vertices:" + FChunk.Vertices.Length + ",VerticesCount:" + FluidMesh.VerticesCount + ",Current:" + i1);
					continue;
				}
				
				ChunkId = FData.FluidMesh.array [j].ChunkId;
				Index = FChunk.Indices [0];
				// Vertices are moved by the chunk's position inside the block, so the merged mesh
				// is relative to the block.
				Offset = TerrainChunk.GetLocalWorldPosition (Block, ChunkId);
				if (Index.Length + i2 > OVertices.Length) {
					UnityEngine.Debug.LogError ("Too many Indices:" + Index.Length + ",VerticesCount:" + OVertices.Length + ",Current:" + i2);
					continue;
				}
				// should be releative to Terrain					
				for ( i3=0; i3<FChunk.Vertices.Length; i3++) {
					FluidMesh.Vertices [i1 + i3] = (FChunk.Vertices [i3] + Offset);								
				}
				
				for ( i3=0; i3<Index.Length; i3++) {
					// Indices are shifted by the vertices already written. If the first chunk had
					// 100 vertices, index 0 of the second chunk becomes 100.
					OVertices [i3 + i2] = Index [i3] + i1;
				}
				
				// Each optional attribute array is allocated at full size by the first chunk that
				// has it.
				if (FChunk.UVs != null) {
					if (FluidMesh.UVs == null)
						FluidMesh.UVs = new Vector2[FluidMesh.VerticesCount];
					for ( i3=0; i3<FChunk.UVs.Length; i3++)
						FluidMesh.UVs [i1 + i3] = FChunk.UVs [i3];									
				}
				
				if (FChunk.Normals != null) {
					if (FluidMesh.Normals == null)
						FluidMesh.Normals = new Vector3[FluidMesh.VerticesCount];
					for ( i3=0; i3<FChunk.Normals.Length; i3++)			
						FluidMesh.Normals [i1 + i3] = FChunk.Normals [i3];							
				} 
				
				if (FChunk.Tangents != null) {
					if (FluidMesh.Tangents == null)
						FluidMesh.Tangents = new Vector4[FluidMesh.VerticesCount];
					for (i3=0; i3<FChunk.Tangents.Length; i3++) 
						FluidMesh.Tangents [i1 + i3] = FChunk.Tangents [i3];													
				}
				
				if (FChunk.Colors != null) {
					if (FluidMesh.Colors == null)
						FluidMesh.Colors =  new Color[FluidMesh.VerticesCount];
					for ( i3=0; i3<FChunk.Colors.Length; i3++) 
						FluidMesh.Colors [i1 + i3] = FChunk.Colors [i3];
				}
				
				i1 += FChunk.Vertices.Length;
				i2 += FChunk.Indices [0].Length; // All indices with offset
			}
		}
	}

	/// <summary>
	/// Valid data finds or creates the sub-object keyed by the hash of InternalDataName plus
	/// FluidIndex together with ChunkId, applies the data, and sets the renderer. Null or invalid
	/// data returns any existing sub-object to the pool. Non-null data is always closed, so callers
	/// must drop their reference. The method always returns true.
	/// </summary>
	public bool BuildChunkFluid (TerrainBlock Block, FluidDatas FData, int ChunkId, int FluidIndex, bool EnableRenderer, IMeshData Data)
	{
		ITerrainScript TerrainScript = null;
		if (Data != null && Data.IsValid ()) {					
			Block.CheckGameObject ();
			TerrainScript = Block.Script;
			
			string MeshName = InternalDataName + FluidIndex;
			TerrainSubScript SubScript = TerrainScript.GetSubScript<TerrainSubScript> (MeshName.GetHashCode (), ChunkId);
			if (SubScript == null) {					
				GameObject GMesh = GameObjectPool.Pools.array [DefaultPoolId].GetDefaultObject (false, true);
				Transform gchunk = GMesh.transform;
				GMesh.layer = LayerMask.NameToLayer ("Water");
				// The name DataName is what lets OnTerrainUnityClose find this object again.
				GMesh.name = DataName;
				SubScript = GMesh.GetComponent <TerrainSubScript> ();
				SubScript.Init (MeshName.GetHashCode (), ChunkId, this, TerrainScript);
				gchunk.parent = TerrainScript.transform;
				// int.MaxValue marks a block-wide mesh placed at the block script's origin. Any
				// other value is placed at the chunk's world position.
				if (ChunkId != int.MaxValue)
					gchunk.position = Block.GetChunkWorldPosition (ChunkId);
				else
					gchunk.localPosition = Vector3.zero;
			}
			FluidInformation Fi = Fluids [FluidIndex];
			Data.States = Fi.State;
			SubScript.Apply (Data);
			
			if (EnableRenderer) {
				SubScript.CRenderer.enabled = true;
			} else {
				SubScript.CRenderer.enabled = false;
			}
		} else {
			TerrainScript = Block.Script;
			if (TerrainScript != null) {
				string MeshName = InternalDataName + FluidIndex;
				TerrainSubScript SubScript = TerrainScript.GetSubScript<TerrainSubScript> (MeshName.GetHashCode (), ChunkId);
				if (SubScript != null) {
					SubScript.Apply (null);
					SubScript.CRenderer.enabled = false;
					SubScript.Close (true);
					GameObjectPool.Pools.array [DefaultPoolId].CloseObject (SubScript.gameObject);
				}
			}
		}
		if (Data != null)
			Data.Close ();
		return true;
	}

	#endregion

	#region FLUID_INTERPOLATE
	public FluidInterpolation GetInterpolations (ActionThread Thread, TerrainBlock Terrain,
		int StartX, int StartY, int StartZ, FluidDatas FData, int FluidType)
	{
		// The window has a one-voxel border on every side. With 16 voxels per chunk it is 18 per
		// axis, or 5832 cells, indexed ix*Count*Count + iy*Count + iz. The caller must Close it to
		// return it to the thread pool.
		int Count = TerrainManager.Instance.Informations.VoxelPerChunk + 2;
		FluidInterpolation Interp = Thread.Pool.GetData <FluidInterpolation> ("FluidInterpolation", false);
		Interp.Reset (Count, Count, Count);
		Interp.Data = FData;
		int x;
		int y;
		int z;
		int ix;
		int iy;
		int iz;
		int t = 0;
		TerrainBlock TerrBlock = null;
		FluidDatas TerrainFluidData = null;
		
		int TerrainMaxAxis = Terrain.Voxels.VoxelsPerAxis;
		t = 0;
		int FCustomIndex = FData.CustomIndex;
		for (ix=0; ix<Count; ix++) {
			x = StartX + ix - 1;
			bool ValidX = (x > -1 && x < TerrainMaxAxis);
			
			for (iy=0; iy<Count; iy++) {
				y = StartY + iy - 1;
				
				bool ValidY = (y > -1 && y < TerrainMaxAxis);
				for (iz=0; iz<Count; iz++) {
					
					z = StartZ + iz - 1;
					// These copies are passed by ref, so GetAroundBlock can change them without
					// disturbing the loop coordinates.
					int X = x;
					int Y = y;
					int Z = z;
					TerrBlock = null;
					TerrainFluidData = null;
					if (!ValidX || !ValidY || (z <= -1 || z >= TerrainMaxAxis)) {
						TerrBlock = Terrain.GetAroundBlock (ref X, ref Y, ref Z) as TerrainBlock;		
						
						if (TerrBlock != null) {							
							// The neighbour's fluid data is looked up by this block's CustomIndex,
							// which assumes every block registers FluidDatas at the same index.
							TerrainFluidData = TerrBlock.Voxels.Customs.array [FCustomIndex] as FluidDatas;													
						}						
					} else {
						TerrBlock = Terrain;
						TerrainFluidData = FData;
					}
					
					// returns null if no terrain
					Interp.Temp [t].Init (TerrBlock, TerrainFluidData, X, Y, Z, FluidType);
					
					t++;
				}
			}
		}
		return Interp;
	}

	#endregion

	#region FLUID_FLOW

	public int FlowFluids (ActionThread Thread, FluidInterpolation Interpolations, FluidData Fdata, FluidInformation FluidInfo, int ChunkId, ref int FluidCount)
	{
		int Flows = 0;
		
		int a, z, i;
		int l = 0;
		VoxelFlush Voxel;
		Voxel = new VoxelFlush (); 
		FluidTempBlock F = null;
		
		int Max = TerrainManager.Instance.Informations.VoxelPerChunk + 2;

		int p = 0;
		
		for (a=0; a<Max; a++) {				
			for (z=0; z<Max; z++) {					
				for (i=0; i<Max; i++) {
					// The middle loop variable, named z here, walks the window's y axis. So (z +
					// 1) in the evaporation pass is the cell above.
					Interpolations.Temp [a * Max * Max + z * Max + i].Flow (FluidInfo, ChunkId, IgnoreZ);
				}
			}
		}

		// evaporate blocks that have nothing above them
		if (FluidInfo.Evaporation != 0) {
			// do nothing on top and bottom layer
			for (z=1; z<Max-1; z++) {
				for (a=0; a<Max; a++) {				
					for (i=0; i<Max; i++) {
						if (Interpolations.Temp [a * Max * Max + (z + 1) * Max + i].IsEmpty ())
							Interpolations.Temp [a * Max * Max + z * Max + i].Evaporate (FluidInfo);
					}
				}
			}
		}

		// cache the processors
		int ProcessorsMax = TerrainManager.Instance.Processors.Count;
			
		bool Modified = false;
		
		// Apply pass over every cell, border included. Each changed cell is reported to every
		// processor as SEND_EVENTS, which this processor's own OnFlushVoxels ignores.
		for (l=(Max * Max * Max) - 1; l>=0; l--) {
			F = Interpolations.Temp [l];
			if (F.Apply (FluidInfo)) {
				Modified = true;
				// One VoxelFlush value is reused, and Init overwrites it for each changed cell.
				Voxel.Init (F.Block, F.ChunkId, F.x, F.y, F.z, 0, F.Type, 0, F.Volume, VoxelModificationType.SEND_EVENTS);
				
				for (p=0; p<ProcessorsMax; p++) {
					TerrainManager.Instance.Processors [p].OnFlushVoxels (Thread, null, ref Voxel);
				}
				Flows++;
			}
			if (F.Type == FluidInfo.VoxelID) {
				// Counts cells of this fluid after Apply, including border cells from neighbouring
				// chunks.
				FluidCount += 1;
			}
		}
		
		// Processors get one OnVoxelFlushDone call per pass, and only if some cell changed.
		if (Modified) {
			for (p=0; p<ProcessorsMax; p++) {
				TerrainManager.Instance.Processors [p].OnVoxelFlushDone ();
			}
		}
		
		return Flows;
	}

	#endregion
}
