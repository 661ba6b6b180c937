/*
 * Places prefab objects on voxel terrain blocks and controls how they are shown by distance. On
 * its first call, CanStart starts the GenerateScriptLOD coroutine, and it returns false until that
 * coroutine ends. The coroutine builds, for each GameObjectInfo, a set of spawn scripts with
 * distance ranges: the full model, batched copies, and flat textured planes with fades. It also
 * caches rendered plane textures as PNG files. Generated placements become spawn requests in
 * OnChunksGenerationDone, and edits come through ApplyPoint and are sent to the Unity thread in
 * OnVoxelFlushDone. Each frame, OnUpdate spends a shared stopwatch budget on rebuilding dirty
 * batched meshes, then updates either the static cell list or the static LOD switcher list.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TerrainEngine;
using System.Diagnostics;

[ExecuteInEditMode]
[AddComponentMenu("TerrainEngine/Processors/GameObjects")]
public class GameObjectProcessor : IBlockProcessor
{
    /// <summary>
    /// Static, so only one processor runs LOD generation at a time. CanStart claims it before
    /// starting the coroutine and releases it after generation has finished.
    /// </summary>
    public static GameObjectProcessor ProcessorGeneratingLod;

    /// <summary>
    /// Converted to VectorI2 in GetGenerator and handed to the generator as its density.
    /// </summary>
    public Vector2 Density;
    public GameObjectsContainer Container;
    /// <summary>
    /// Relative folder for cached LOD textures. OnInitManager joins it to the process's current
    /// directory to form FileFolder.
    /// </summary>
    public string LODFileFolder="LOD\\";
    /// <summary>
    /// Distance over which LOD levels fade. With fading, the full model's range is stretched by
    /// this amount, and plane levels fade in over half of it on each side of their start distance.
    /// </summary>
    public float FadeLenght = 40;
    /// <summary>
    /// Per-frame time budget in milliseconds. OnUpdate copies it into the static MaxUpdateTime each
    /// time it runs.
    /// </summary>
    public int MaxLODUpdateMS = 3;
    /// <summary>
    /// Forwards to the container, so it needs Container to be set; CanStart checks that before
    /// anything reads Objects.
    /// </summary>
    public List<GameObjectInfo> Objects
    {
        get { return Container.Objects; }
    }

    /// <summary>
    /// When set, each procedurally textured plane level also gets a GS_Batching script that takes
    /// over shortly after the plane's fade-in.
    /// </summary>
    public bool CombineLODPlane = true;
    /// <summary>
    /// Optional shader swapped onto the combined plane's own material copy.
    /// </summary>
    public Shader CombineLODShader;

    /// <summary>
    /// IsGeneratingLod is set when the coroutine starts and LodGenerationDone when it ends.
    /// CanStart reads both to tell apart the first run, a run still in progress and a finished run.
    /// </summary>
    private bool IsGeneratingLod;
    private bool LodGenerationDone;
    /// <summary>
    /// Keeps the progress entries from being registered again when CanStart is called repeatedly.
    /// </summary>
    private bool AddedToProgress;
    /// <summary>
    /// Shared by every instance. OnUpdate starts and resets it, and UpdateCells and UpdateSwitchers
    /// compare its elapsed time against MaxUpdateTime.
    /// </summary>
    private static System.Diagnostics.Stopwatch Watch;
    /// <summary>
    /// Capture camera and light, created on demand by InitCamera and destroyed at the end of
    /// GenerateScriptLOD.
    /// </summary>
    private Camera Cam;
    private Light CamLight;
    private RenderTexture RTexture;
    /// <summary>
    /// Collects remove and add actions from ApplyPoint until OnVoxelFlushDone sends them and clears
    /// the field.
    /// </summary>
    public WaitActionDone UpdateAction;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        EnableGenerationFunction = true;
    }

    /// <summary>
    /// Gets the info.
    /// </summary>
    /// <returns>The info.</returns>
    /// <param name="Name">Name.</param>
    public GameObjectInfo GetInfo(string Name)
    {
        // Returns null when no container is assigned.
        if (Container != null)
        {
            return Container.GetInfo(Name);
        }
        return null;
    }

    /// <summary>
    /// Raises the init manager event.
    /// </summary>
    /// <param name="Manager">Manager.</param>
    public override void OnInitManager(TerrainManager Manager)
    {
        // Both data names share DataName with different prefixes. GetGenerator uses the same "GO-"
        // prefix, so OnBlockDataCreate finds the generator's output under InternalDataName.
        FileFolder = Path.Combine(Environment.CurrentDirectory, LODFileFolder);
        ClientDataName = "GO-Client-" + DataName;
        InternalDataName = "GO-" + DataName;
        // The static cell list is replaced whenever it is missing or already holds entries, so
        // client data from an earlier run is not carried over.
        if (Cells == null || Cells.Count!=0)
        {
            Cells = new FList<GameObjectClientDatas>(1);
        }
        // All static per-frame state is recreated here, so every instance that initialises resets
        // the shared stopwatch, lists, queue and cell index.
        Watch = new System.Diagnostics.Stopwatch();
        DirtyLODContainer = new List<BatchingScript.BatchingContainer>();
        DirtyLODQueue = new Queue<BatchingScript.BatchingContainer>();
        LastCellIndex = 0;
        MaterialContainers = new List<GS_MaterialContainer>();
        base.OnInitManager(Manager);
        // An inactive BatchingScript object, parented to this processor, is registered as the
        // pool's template under that name.
        GameObject GO = new GameObject("BatchingScript");
        GO.AddComponent<BatchingScript>();
        GO.transform.parent = transform;
        GO.SetActive(false);
        GameObjectPool.SetDefaultObject("BatchingScript", GO);
    }

    /// <summary>
    /// Raises the start event.
    /// </summary>
    public override bool CanStart()
    {
        // Called repeatedly until it returns true. It returns false while LOD generation is
        // pending or running, or while another processor holds the generation claim.
        EnableThreadUpdateFunction = true;
        EnableUnityUpdateFunction = true;
        if (Container == null)
        {
            UnityEngine.Debug.LogError("No objects in GameObjectProcessor.");
            this.enabled = false;
            return false;
        }
        // Each info's list index becomes its ObjectId once; GetDataIdByName and GetCursor rely on
        // ids matching list positions.
        if (!ObjectsInited)
        {
            ObjectsInited = true;
            //For Later Fetch
            for (int i = 0; i < Objects.Count; i++)
            {
                Objects[i].ObjectId = i;
                Objects[i].RandomScale.UseXOnly = true;
                Objects[i].RandomOrientation.Init();
                Objects[i].RandomScale.Init();
            }
        }

        if (!AddedToProgress)
        {
            AddedToProgress = true;
            TerrainManager.Instance.SubProgress.Name = "Generating LOD";
            foreach (GameObjectInfo Info in Objects)
            {
                TerrainManager.Instance.SubProgress.SetProgress(Info.Name, 0, ThreadManager.UnityTime);
            }
        }
        // Stored placements keep object index plus one in a byte, with 0 meaning empty, so 1 to
        // 254 objects fit. For example, index 253 is stored as 254.
        if (Objects.Count == 0 || Objects.Count >= 255)
        {
            UnityEngine.Debug.LogError(name + " GameObjects must have 255 gameobjects max");
            return false;
        }
        if (IsGeneratingLod )
        {
            //Still Generating, Return !
            if (!LodGenerationDone)
               return false;
        }

        // Once the coroutine has finished, the static claim is released and start-up is allowed.
        if (IsGeneratingLod && LodGenerationDone)
        {
            if (ProcessorGeneratingLod == this)
            {
                ProcessorGeneratingLod = null;
            }
            return true;
        }
        // Another processor is generating, so this one waits instead of running a second
        // generation at the same time.
        if (ProcessorGeneratingLod!=null && ProcessorGeneratingLod!=this)
        {
            return false;
        }
        else
        {
            ProcessorGeneratingLod = this;
        }
        //First Run
        IsGeneratingLod = true;
        LodGenerationDone = false;
        
        // The coroutine sets LodGenerationDone at its end, so later calls reach the finished
        // branch above.
        StartCoroutine(GenerateScriptLOD());
        return false;
    }

    /// <summary>
    /// Raises the chunk data create event.
    /// </summary>
    /// <param name="Block">Block.</param>
    public override void OnBlockDataCreate(TerrainDatas Data)
    {
        // Creates both custom data entries for a block when absent, reusing existing ones, and
        // links the client data to this processor and to the placement data.
        GameObjectClientDatas ClientData = Data.GetCustomData<GameObjectClientDatas>(ClientDataName);
        if (ClientData == null)
        {
            ClientData = new GameObjectClientDatas();
            Data.RegisterCustomData(ClientDataName, ClientData);
        }
        GameObjectDatas ProcessorData = Data.GetCustomData<GameObjectDatas>(InternalDataName);
        if (ProcessorData == null)
        {
            ProcessorData = new GameObjectDatas();
            Data.RegisterCustomData(InternalDataName, ProcessorData);
        }
        ClientData.Processor = this;
        ClientData.Data = ProcessorData;
    }

    /// <summary>
    /// Gets the generator.
    /// </summary>
    /// <returns>The generator.</returns>
    public override IWorldGenerator GetGenerator()
    {
        // The generator writes placement data under the same "GO-" name that InternalDataName
        // holds, which OnBlockDataCreate and the methods below read.
        return new GameObjectGenerator()
        {
            Priority = Priority,
            Name = InternalName,
            DataName = "GO-"+DataName,
            Density = (VectorI2)Density,
            GameObjects = Objects
        };
    }

    /// <summary>
    /// Raises the chunks generation done event.
    /// </summary>
    /// <param name="Block">Block.</param>
    public override void OnChunksGenerationDone(TerrainBlock Block)
    {
        // Turns every stored placement in the block into a GameObjectSpawnInfo queued on the
        // client data. Chunks are walked with z innermost, so ChunkIndex equals (x*N + y)*N + z
        // for N chunks per side, matching the layout of Datas.Chunks.
        GameObjectClientDatas ClientData = Block.Voxels.GetCustomData<GameObjectClientDatas>(ClientDataName);
        GameObjectDatas Datas = ClientData.Data;
        int x, y, z;
        GameObjectSpawnInfo Info = new GameObjectSpawnInfo();
        // A 90 degree turn about X moves the model's up axis onto its forward axis, so after
        // LookRotation toward the normal the model stands along the terrain normal.
        Quaternion ModifiedRotation = Quaternion.Euler(90, 0, 0);
        Quaternion Rand;
        SFastRandom Random=new SFastRandom();
        GameObjectDatas.LocalObjectPositionId P;
        GameObjectInfo GO;
        int ChunkIndex = 0;
        int ArrayIndex = 0;
        for (x = 0; x < GameObjectDatas.ChunkPerBlock; x++)
        {
            for (y = 0; y < GameObjectDatas.ChunkPerBlock; y++)
            {
                for (z = 0; z < GameObjectDatas.ChunkPerBlock; z++, ChunkIndex++)
                {
                    if (Datas.Chunks[ChunkIndex] == null)
                    {
                        continue;
                    }
                    // Each chunk's entries are read from the end of its list back to the start.
                    ArrayIndex = Datas.Chunks[ChunkIndex].Count - 1;
                    while (ArrayIndex >= 0)
                    {
                        P = Datas.Chunks[ChunkIndex].array[ArrayIndex];
                        // Id 0 marks an empty slot; any other id is the object's list index plus
                        // one.
                        if (P.Id != 0)
                        {
                            //Calcul Position
                            GO = Objects[P.Id - 1];
                            Info.InfoId = (byte)(P.Id - 1);
                            // Chunk-local coordinates become block coordinates by adding the chunk
                            // offset. For example, with 8 voxels per chunk, chunk x=2 and P.x=3
                            // give 19.
                            Info.x = (ushort)(P.x + x * GameObjectDatas.VoxelPerChunk);
                            Info.y = (ushort)(P.y + y * GameObjectDatas.VoxelPerChunk);
                            Info.z = (ushort)(P.z + z * GameObjectDatas.VoxelPerChunk);
                            Info.MaxDrawDistance = GO.MaxDrawDistance;
                            // BOTTOM objects use the voxel's position and the others its
                            // top-surface position. The object's Y offset and then the block's
                            // position offset are added.
                            Info.WorldPosition = (GO.HeightSide == HeightSides.BOTTOM ?
                                Block.GetWorldPosition(Info.x, Info.y, Info.z, GO.AutoAlignToGround)
                                : Block.GetTopWorldPosition(Info.x, Info.y, Info.z, GO.AutoAlignToGround));
                            Info.WorldPosition.y += GO.YOffset;
                            Block.GetPositionOffset(ref Info.WorldPosition.x, ref Info.WorldPosition.y, ref Info.WorldPosition.z);
                            if (GO.AlignToTerrain)
                            {
								// Seeding with the object id gives every object of one type the
								// same clamp factor.
								Random.InitSeed(P.Id);
								if (GO.IsClimbingPlant)
								{
									Vector3 Normal=Block.GetNormal(Info.x, Info.y, Info.z,false);
									// Climbing plants face along the surface normal and are pushed
									// one normal length out from the surface.
									Info.Orientation = Quaternion.LookRotation(Block.GetNormal(Info.x, Info.y, Info.z,false));
									Info.WorldPosition +=Normal;
								}
								else
								{
									// (r + 1) * 0.5 scales AlignmentClamp: r = 0 gives half the
									// clamp and r = 1 the full clamp.
									Rand = Quaternion.LookRotation(Block.GetNormal(Info.x, Info.y, Info.z, 
									                                               GO.AlignmentClamp * ((Random.randomFloat() + 1) * 0.5f),false));
									// The order matters: the yaw applies first in local space,
									// then the upright correction, then the alignment to the
									// clamped normal.
									Info.Orientation = Rand * ModifiedRotation * Quaternion.Euler(0, Datas.ConvertOrientation(P.AngleY), 0);
								}
                            }
                            else
                            {
                                Info.Orientation = Quaternion.Euler(0, Datas.ConvertOrientation(P.AngleY), 0);
                            }
                            // Angle and scale are stored in compact form and expanded by the
                            // data's Convert methods.
                            Info.Scale = Datas.ConvertScale(P.Scale);
                            ClientData.WaitingObjects.AddUnsafe(Info);
                        }

                        ArrayIndex--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Raises the terrain close event.
    /// </summary>
    /// <param name="Terrain">Terrain.</param>
    public override void OnTerrainThreadClose(TerrainBlock Terrain)
    {
        // Runs on the terrain thread, so it only gathers the block's objects into a pooled action.
        // That action removes them on the Unity thread, where scene objects must be changed.
        if (Terrain == null)
            return;
        GameObjectClientDatas ClientData = Terrain.Voxels.GetCustomData<GameObjectClientDatas>(ClientDataName);
        if (ClientData.Objects.Count == 0)
            return;
        //Insert Unity Action
        GameObjectPoolRemoveListAction Action = PoolManager.UPool.GameObjectPoolRemoveActionListPool.GetData<GameObjectPoolRemoveListAction>();
        Action.Init(this);
        // The client data is cleared directly below, so the action only has to release the copied
        // objects.
        Action.RemoveFromClientData = false;
        Action.Objects.AddRange(ClientData.Objects);
        Action.GameObjects.AddRange(ClientData.GameObjects);
        // An action with nothing to remove goes back to its pool instead of being queued.
        if (Action.Objects.Count != 0)
        {
            ActionProcessor.AddToUnity(Action);
        }
        else
        {
            Action.Close();
        }
        ClientData.ClearGameObjects();
    }

    /// <summary>
    /// Raises the flush voxels event.
    /// </summary>
    /// <param name="Obj">Object.</param>
    /// <param name="Thread">Thread.</param>
    /// <param name="Voxel">Voxel.</param>
    public override void OnFlushVoxels(ActionThread Thread, TerrainObject Obj, ref VoxelFlush Voxel)
    {
        // Asks the scripts at the changed voxel whether the change affects them; a true answer
        // clears that object slot.
        GameObjectClientDatas ClientData = Voxel.Block.Voxels.GetCustomData<GameObjectClientDatas>(ClientDataName);
        IGameObjectsScriptsContainer Scripts = ClientData.GetScripts(Voxel.x, Voxel.y, Voxel.z);
        if (Scripts!=null && Scripts.OnVoxelChange(Voxel)==true)
        {
            ClientData.SetObject(Voxel.x, Voxel.y, Voxel.z, null, null);
        }
    }

    /// <summary>
    /// Raises the terrain update event.
    /// </summary>
    /// <param name="Action">Action.</param>
    public override bool OnTerrainThreadUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
    {
        // Skips the work while a camera is required but none is present yet, and still reports
        // success.
        if (ITerrainCameraHandler.Instance.IsUsingCamera() && !ITerrainCameraHandler.Instance.HasCamera)
        {
            return true;
        }
        GameObjectClientDatas ClientData = Updater.GetCustomData(Action.Block, ClientDataName) as GameObjectClientDatas;
        ClientData.UpdateThread(Thread);
        return true;
    }

    public override bool OnTerrainUnityUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action,ProcessorUpdater Updater)
    {
        // Unity-thread half of the per-block update, given the block so it can touch scene
        // objects.
        GameObjectClientDatas ClientData = Updater.GetCustomData(Action.Block, ClientDataName) as GameObjectClientDatas;
        ClientData.UpdateUnity(Thread, Action.Block);
        return true;
    }

    /// <summary>
    /// Gets the stats.
    /// </summary>
    /// <returns>The stats.</returns>
    public static string GetStats()
    {
        // The format depends on the mode: the cell system reports queue sizes and cell counts, the
        // switcher system only its count. ElapsedMS is the time measured in the last update.
        if (UseCellSystem)
        {
            return "LODCont:" + (DirtyLODContainer != null ? DirtyLODContainer.Count : 0) + ",LODQueue:" + (DirtyLODQueue != null ? DirtyLODQueue.Count : 0)
                + "Cells:" + GetCellsCount() + ",Swi:" + GetCellsObjectsCount() + ",Time:" + ElapsedMS;
        }
        return "Swi:" + Switchers.Count + ",Time:"+ElapsedMS;
    }

    //Unity Update
    static int LastFrameUpdate = 0;
    /// <summary>
    /// Total time of the last OnUpdate pass in milliseconds, read by GetStats.
    /// </summary>
    public static long ElapsedMS = 0;
    /// <summary>
    /// Shared budget that each instance's OnUpdate overwrites with its own MaxLODUpdateMS.
    /// </summary>
    public static int MaxUpdateTime = 6;
    /// <summary>
    /// Chooses between per-block cells and the global switcher list. AddLodSwitcher,
    /// RemoveLodSwitcher, OnChunksStartBuilding and OnTerrainUnityClose all branch on it.
    /// </summary>
    public static bool UseCellSystem = true;
 
    /// <summary>
    /// Raises the update event.
    /// </summary>
    public override void OnUpdate()
    {
        // Does nothing until the terrain manager has loaded and a camera handler exists.
        if (TerrainManager.Instance == null || !TerrainManager.Instance.isLoaded)
            return;
        if (ITerrainCameraHandler.Instance == null) 
            return;
        MaxUpdateTime = MaxLODUpdateMS;
        //Limit Update to once per frame
        if (LastFrameUpdate != Time.frameCount)
        {
            // LastFrameUpdate is static, so across all instances only the first call each frame
            // does this work. A missing required camera leaves the frame unmarked, so a later call
            // in the same frame may try again.
            if (!(ITerrainCameraHandler.Instance.IsUsingCamera() && !ITerrainCameraHandler.Instance.HasCamera))
            {
                LastFrameUpdate = Time.frameCount;
                Watch.Start();
                // Containers left over from the last frame are moved to the back of the queue,
                // newest list entry first, so containers already queued are served before them.
                for (int i = DirtyLODContainer.Count - 1; i >= 0; i--)
                {
                    DirtyLODQueue.Enqueue(DirtyLODContainer[i]);
                }
                DirtyLODContainer.Clear();
                BatchingScript.BatchingContainer Container=null;
                // Mesh rebuilds stop after 2 ms, whatever MaxUpdateTime is. A container whose
                // UpdateMesh returns false goes back into the list for the next frame.
                while (DirtyLODQueue.Count != 0 && Watch.ElapsedMilliseconds < 2)
                {
                    Container = DirtyLODQueue.Dequeue();
                    if (!Container.UpdateMesh())
                    {
                        DirtyLODContainer.Add(Container);
                    }
                }
                // The same stopwatch keeps running, so time spent on meshes counts against the
                // cell or switcher budget.
                if (UseCellSystem)
                {
                    UpdateCells();
                }
                else
                {
                    UpdateSwitchers();
                }
                // The elapsed time is read before the reset so GetStats can report it.
                ElapsedMS= Watch.ElapsedMilliseconds;
                Watch.Stop();
                Watch.Reset();
            }
        }
    }
    public static int SwitchersCount
    {
        get
        {
            return Switchers.Count;
        }
    }
    public static void UpdateSwitchers()
    {
        // Round-robin update of the global switcher list within the time budget, resuming from
        // LastLODId. Example with 10 switchers and LastLODId 4: the first pass covers 4 to 9. If
        // the budget runs out at 7, LastLODId becomes 7. Otherwise a second pass covers 0 to 3,
        // and if it completes, LastLODId is 4 again.
        int Max=Switchers.Count;
        int Index = LastLODId;
        int MaxCount = LastLODId;
        for (; Index < Max && Watch.ElapsedMilliseconds < MaxUpdateTime; Index++)
        {
            Switchers[Index].UnityUpdate();
        }
        // When the first pass stops early, the next call resumes where it stopped.
        if (Index < Max)
        {
            LastLODId = Index;
            return;
        }
        Index = 0;
        for (; Index < MaxCount && Index < Max && Watch.ElapsedMilliseconds < MaxUpdateTime; Index++)
        {
            Switchers[Index].UnityUpdate();
        }
        // Otherwise LastLODId becomes the point where the second pass stopped, or 0 when it reached the end.
        if (Index >= Max)
            Index = 0;
        LastLODId = Index;
    }

    public static void AddLodSwitcher(GS_LODSwitcher Switcher,GameObjectClientDatas.ClientGameObjectSpawn Spawn)
    {
        // Each switcher is tracked in one place only: the global list without cells, or the
        // block's client data with cells.
        if (!UseCellSystem)
        {
            Switchers.Add(Switcher);
        }
        else
        {
            Switcher.Container.GetClientData().AddSwitcher(Spawn);
        }
    }

    public static void RemoveLodSwitcher(GS_LODSwitcher Switcher,GameObjectClientDatas.ClientGameObjectSpawn Spawn)
    {
        if (!UseCellSystem)
        {
            Switchers.Remove(Switcher);
        }
        else
        {
            GameObjectClientDatas ClientData=Switcher.Container.GetClientData();
            // The client data may already be gone once its block has closed, and then there is
            // nothing to remove.
            if (ClientData != null)
            {
                Switcher.Container.GetClientData().RemoveSwitcher(Spawn);
            }
        }
    }
    /// <summary>
    /// Counts objects across all client data in Cells; a missing or empty list gives 0.
    /// </summary>
    public static int GetCellsObjectsCount()
    {
        int Count=0;
        if (Cells != null)
        {
            for (int i = Cells.Count - 1; i >= 0; i--)
            {
                Count += Cells.array[i].GetCellObjectsCount();
            }
        }
        return Count;
    }
    /// <summary>
    /// Sums the sizes of each client data's own Cells list.
    /// </summary>
    public static int GetCellsCount()
    {
        int Count=0;
        if (Cells != null)
        {
            for (int i = Cells.Count - 1; i >= 0; i--)
            {
                Count += Cells.array[i].Cells.Count;
            }
        }
        return Count;
    }
    /// <summary>
    /// Index order 0,1,3,2 runs around the edge of the plane, whose vertices are laid out
    /// bottom-left, bottom-right, top-left, top-right.
    /// </summary>
    public static int[] PlaneIndice = new int[4] { 0, 1,3,2 };
    /// <summary>
    /// Four quads: each of the two planes once in 0,1,3,2 order and once reversed, so both sides of
    /// each plane have a front-facing quad.
    /// </summary>
    public static int[] CrossPlaneIndice = new int[16] { 0, 1,3,2, 
         4, 5,7,6,
        2,3,1,0,
        6,7,5,4,};
    /// <summary>
    /// When Swithing Cells
    /// </summary>
    public static int LastCellIndex=0;
    /// <summary>
    /// Filled and read only when UseCellSystem is false.
    /// </summary>
    private static List<GS_LODSwitcher> Switchers = new List<GS_LODSwitcher>();
    private static int LastLODId = 0;

    /// <summary>
    /// Orders client data by distance to Position. The difference is truncated to int, so distances
    /// of 10.4 and 10.9 compare as equal.
    /// </summary>
    public class ClientDatasComparer : IComparer<GameObjectClientDatas>
    {
        public Vector3 Position;
        public int Compare(GameObjectClientDatas x, GameObjectClientDatas y)
        {
            return (int)(Vector3.Distance(Position, x.GetWorldPosition()) - Vector3.Distance(Position, y.GetWorldPosition()));
        }
    }
    /// <summary>
    /// Same truncated-distance ordering as ClientDatasComparer, applied to the cells inside one
    /// client data.
    /// </summary>
    public class CellComparer : IComparer<GameObjectClientDatas.Cell>
    {
        public Vector3 Position;
        public int Compare(GameObjectClientDatas.Cell x, GameObjectClientDatas.Cell y)
        {
            return (int)(Vector3.Distance(Position, x.WorldPosition) - Vector3.Distance(Position, y.WorldPosition));
        }
    }

    /// <summary>
    /// Static list of client data for built blocks, filled by OnChunksStartBuilding and emptied by
    /// OnTerrainUnityClose.
    /// </summary>
    public static FList<GameObjectClientDatas> Cells;
    ClientDatasComparer ClientComparer;
    CellComparer CComparer;
    /// <summary>
    /// Set once a full round over all cells has been counted, which lets UpdateCells re-sort on its
    /// next call.
    /// </summary>
    bool IsOkToCompare = false;
    int TotalChecked = 0;
    /// <summary>
    /// Batched containers waiting for a mesh rebuild. The list collects new and failed containers,
    /// and the queue holds those being worked through this frame.
    /// </summary>
    public static List<BatchingScript.BatchingContainer> DirtyLODContainer;
    public static Queue<BatchingScript.BatchingContainer> DirtyLODQueue;
    public void UpdateCells()
    {
        // Updates client data round-robin from LastCellIndex until the budget is spent.
        // TotalChecked counts updates across frames; once it reaches the cell count, the next call
        // may re-sort. That re-sort is keyed to the camera position closest to the first cell and
        // happens only if that position moved more than 12 units since the last sort.
        int Max = Cells.Count;
        int Index = LastCellIndex;
        int Checked = 0;
        if (IsOkToCompare)
        {
            IsOkToCompare = false;
            if (Max > 0)
            {
                if (ClientComparer == null)
                {
                    ClientComparer = new ClientDatasComparer();
                    CComparer = new CellComparer();
                }
                Vector3 Closest = ITerrainCameraHandler.Instance.Container.GetClosest(Cells.array[0].GetWorldPosition(), true);
                //Sort
                if (Vector3.Distance(ClientComparer.Position, Closest) > 12)
                {
                    CComparer.Position = Closest;
                    ClientComparer.Position = Closest;
                    Index = Max = 0;
                    Cells.Sort(ClientComparer);
                    Checked = 0;
                    for (; Checked < Max; Checked++)
                    {
                        Cells.array[Checked].Sort(CComparer);
                    }
                }
            }
        }
        Checked = 0;
        while (Checked < Max)
        {
            // Wraps so a round that starts mid-list continues at the front, while Checked limits
            // it to one lap.
            if (Index >= Max)
                Index = 0;
            Cells.array[Index].UpdateCells(ActionProcessor.Instance.UnityThread, Watch, MaxUpdateTime);
            // The cell that uses up the budget was updated but not counted, so the next frame
            // starts again at that same index.
            if (Watch.ElapsedMilliseconds >= MaxUpdateTime)
                break;
            TotalChecked++;
            Checked++;
            Index++;
        }
        if (TotalChecked >= Max)
        {
            IsOkToCompare = true;
            TotalChecked = 0;
        }
        LastCellIndex = Index;
    }

    /// <summary>
    /// Raises the chunks instanciate event.
    /// </summary>
    /// <param name="Terrain">Terrain.</param>
    public override void OnChunksStartBuilding(TerrainBlock Terrain)
    {
        // Only the cell system tracks blocks in Cells.
        if (!UseCellSystem)
            return;
        GameObjectClientDatas ClientData = Terrain.Voxels.GetCustomData<GameObjectClientDatas>(ClientDataName);
        //Add To Client Container
        if (ClientData != null)
        {
            Cells.Add(ClientData);
        }
    }

    /// <summary>
    /// Raises the terrain unity close event.
    /// </summary>
    /// <param name="Terrain">Terrain.</param>
    public override void OnTerrainUnityClose(TerrainBlock Terrain)
    {
        if (!UseCellSystem)
            return;
        GameObjectClientDatas ClientData = Terrain.Voxels.GetCustomData<GameObjectClientDatas>(ClientDataName);
        //Remove From Client Container
        if (ClientData != null)
        {
            Cells.Remove(ClientData);
        }
    }

    /// <summary>
    /// The material containers so that we can use 2,3 mesh renderer on a same object
    /// </summary>
    [HideInInspector]
    public List<GS_MaterialContainer> MaterialContainers;

    /// <summary>
    /// Returns the container that already holds this renderer, or adds a new one. Index records the
    /// container's position in MaterialContainers.
    /// </summary>
    public GS_MaterialContainer GetContainer(MeshRenderer Renderer)
    {
        for (int i = 0; i < MaterialContainers.Count; i++)
        {
            if (MaterialContainers[i].Contains(Renderer))
            {
                return MaterialContainers[i];
            }
        }
        GS_MaterialContainer Container= this.gameObject.AddComponent<GS_MaterialContainer>();
        Container.SetRenderer(Renderer);
        Container.Index = MaterialContainers.Count;
        MaterialContainers.Add(Container);
        return Container;
    }
    /// <summary>
    /// Builds a capsule description for an object. An existing CapsuleCollider is copied into a
    /// GS_AddCollider and destroyed. Otherwise the mesh is measured: height from all measured
    /// vertices, width and depth only from vertices below local y 1, so only the base of the mesh
    /// sets the radius.
    /// </summary>
    public GS_AddCollider GenerateColliders(GameObject Parent,GameObject Obj)
    {
        GS_AddCollider Collider=null;

        if (Obj.GetComponent<CapsuleCollider>() != null)
        {
            //Copie Paste Capsule Collider
            CapsuleCollider Copy = Obj.GetComponent<CapsuleCollider>();
            Collider = Obj.AddComponent<GS_AddCollider>();
            Collider.Center = Copy.center;
            Collider.Radius = Copy.radius;
            Collider.Height = Copy.height;
            GameObject.Destroy(Copy);
            return Collider;
        }

        // The object is left active when a collider is built from its mesh, and deactivated when
        // no mesh is found.
        Obj.SetActive(true);
        //Calcul Good position
        //Get Mesh
        MeshFilter Filter = Obj.GetComponent<MeshFilter>();
        MeshRenderer Renderer = Obj.GetComponent<MeshRenderer>();
        if (Filter != null)
        {
            Mesh Mesh = Filter.sharedMesh;
            if (Mesh != null)
            {
                // Bounds start at the int extremes so the first vertex replaces them.
                float MaxX = int.MinValue;
                float MinX = int.MaxValue;

                float MaxZ = int.MinValue;
                float MinZ = int.MaxValue;

                float MaxY = int.MinValue;
                float MinY = int.MaxValue;
                int TrunkMatIndex = -1;

                // The first material whose name or shader name contains bark or trunk, ignoring
                // case, picks the submesh to measure; otherwise all vertices are used.
                for (int j = 0; j < Renderer.sharedMaterials.Length; j++)
                {
                    if (Renderer.sharedMaterials[j] != null)
                    {
                        if (Renderer.sharedMaterials[j].shader.name.ToLower().Contains("bark")
                            || Renderer.sharedMaterials[j].name.ToLower().Contains("bark")
                            || Renderer.sharedMaterials[j].name.ToLower().Contains("trunk")
                            || Renderer.sharedMaterials[j].shader.name.ToLower().Contains("trunk"))
                        {
                            TrunkMatIndex = j;
                            break;
                        }
                    }
                }
                Vector3[] Verteces = Mesh.vertices;
                if (TrunkMatIndex != -1)
                {
                    int[] Indeces = Mesh.GetIndices(TrunkMatIndex);
                    foreach (int I in Indeces)
                    {
                        Vector3 Pos = Verteces[I];
                        if (Pos.y < MinY)
                            MinY = Pos.y;
                        if (Pos.y > MaxY)
                            MaxY = Pos.y;
                        if (Pos.y < 1)
                        {
                            if (Pos.x < MinX)
                                MinX = Pos.x;
                            if (Pos.x > MaxX)
                                MaxX = Pos.x;
                            if (Pos.z < MinZ)
                                MinZ = Pos.z;
                            if (Pos.z > MaxZ)
                                MaxZ = Pos.z;
                        }
                    }
                }
                else
                {
                    foreach (Vector3 Pos in Verteces)
                    {
                        if (Pos.y < MinY)
                            MinY = Pos.y;
                        if (Pos.y > MaxY)
                            MaxY = Pos.y;
                        if (Pos.y < 1)
                        {
                            if (Pos.x < MinX)
                                MinX = Pos.x;
                            if (Pos.x > MaxX)
                                MaxX = Pos.x;
                            if (Pos.z < MinZ)
                                MinZ = Pos.z;
                            if (Pos.z > MaxZ)
                                MaxZ = Pos.z;
                        }
                    }
                }
                //Generate Collider
                Collider = Obj.AddComponent<GS_AddCollider>();
                // Example: MinX -1 and MaxX 3 give (1 + 3) * 0.5 - 1 = 1, the middle of that span.
                float X = (Mathf.Abs(MinX) + Mathf.Abs(MaxX)) * 0.5f + MinX;
                float Y = (Mathf.Abs(MinY) + Mathf.Abs(MaxY)) * 0.5f + MinY;
                float Z = (Mathf.Abs(MinZ) + Mathf.Abs(MaxZ)) * 0.5f + MinZ;
                Collider.Center = new Vector3(X, Y, Z);
                // The radius is half the wider of the X and Z spans; spans of 4 and 2 give 2.
                Collider.Radius = (Mathf.Max(Mathf.Abs(MaxX) + Mathf.Abs(MinX), Mathf.Abs(MaxZ) + Mathf.Abs(MinZ))) * 0.5f;
                Collider.Height = MaxY - MinY;
                return Collider;
            }
        }
        Obj.SetActive(false);
        return Collider;
    }

    /// <summary>
    /// Delete the old GS Container
    /// </summary>
    public override void OnStop()
    {
        DeleteGSContainers();
        base.OnStop();
    }

    public void DeleteGSContainers()
    {
        // Destroy is deferred while playing, and DestroyImmediate is used in edit mode.
        GS_MaterialContainer[] OldContainers = this.gameObject.GetComponents<GS_MaterialContainer>();
        foreach(GS_MaterialContainer Container in OldContainers)
        {
            if (Application.isPlaying)
                Destroy(Container);
            else
                DestroyImmediate(Container);
        }
    }

    public IEnumerator GenerateScriptLOD()
    {
        //DeleteOld
        DeleteGSContainers();
        // Coroutine that builds every object's runtime form and LOD scripts, yielding while
        // textures render. Old material containers and batching infos are removed first, so a
        // repeated run starts empty. At the end it restores the lights, sets LodGenerationDone and
        // destroys the capture camera.
        UnityEngine.Debug.Log(this.name + " : LOD Textures : Generating ...");
        GS_BatchingInfo[] Infos = GetComponents<GS_BatchingInfo>();
        if (Infos != null)
        {
            for (int k = 0; k < Infos.Length; k++)
            {
                DestroyImmediate(Infos[k]);
            }
        }
        //Test Camera For Light
        Light[] Light = GameObject.FindObjectsOfType<Light>();
        // Every light is switched off and its state remembered, so only the capture light affects
        // rendered textures. States are restored by index after all objects are done.
        bool[] LightStates=null;
        int i = 0;
        if (Light != null)
        {
            LightStates = new bool[Light.Length];
            foreach (Light Light2 in Light)
            {
                LightStates[i] = Light2.enabled;
                Light2.enabled = false;
                i++;
            }
        }
        float LastRange = 0;
        List<IGameObjectSpawnScript> SubScripts = new List<IGameObjectSpawnScript>();
        GS_ActiveDisable LODScript = null;
        GameObject Obj = null;
        MeshFilter Filter = null;
        MeshRenderer Renderer = null;
        // Each script gets a new negative id by pre-decrement, giving -1, -2 and so on; fade
        // scripts also store their parent script's id.
        int UniqueScriptId = 0;
        foreach (GameObjectInfo Info in Objects)
        {
            SubScripts.Clear();
            GameObject Original = null;
            // Reset so objects without LOD keep 0, while LOD objects get their final range below.
            Info.MaxDrawDistance = 0;
            if (Info.UseLod)
            {
                LastRange = 0;
                // A leftover child with the same name from an earlier run is removed first.
                Transform Exist = transform.FindChild(Info.Object.name);
                if (Exist != null)
                {
                    if (!Application.isPlaying)
                        DestroyImmediate(Exist.gameObject);
                    else
                        Destroy(Exist.gameObject);
                }
                // Hierarchy: a parent named after the object holds the script container and the
                // instantiated LOD models side by side.
                GameObject ScriptParentContainer = new GameObject();
                ScriptParentContainer.name = Info.Object.name;
                ScriptParentContainer.transform.parent = transform;

                GameObject Container = new GameObject();
                Container.transform.parent = ScriptParentContainer.transform;
                Container.name = Info.Object.name + "(Container)";
                Info.LodObject = Container;
                //Generate Switcher
                GS_LODSwitcher Switcher = Container.AddComponent<GS_LODSwitcher>();
                // The switcher starts disabled and is enabled only after all levels are built.
                Switcher.ScriptId = (--UniqueScriptId);
                SubScripts.Add(Switcher);
                Switcher.enabled = false;

                Original = Instantiate(Info.Object) as GameObject;
                Original.name += "LOD";
                Original.transform.parent = ScriptParentContainer.transform;
                Original.transform.localPosition = Vector3.zero;
                if (Info.AutoGenerateCollider)
                {
                    GS_AddCollider Collider = GenerateColliders(Container, Original);
                    if (Collider != null)
                    {
                        Collider.ScriptId = (--UniqueScriptId);
                        // Generated colliders are active for half the full-model distance.
                        Collider.SetRanges(0, Info.LodDistance / 2);
                        SubScripts.Add(Collider);
                    }
                }
                GS_ActiveDisable OriginalScript = Container.AddComponent<GS_ActiveDisable>();
                OriginalScript.ScriptId = (--UniqueScriptId);
                SubScripts.Add(OriginalScript);
                OriginalScript.Prefab = Original;
                // Example: LodDistance 50 and FadeLenght 40 give the full model 0 to 50 and a
                // fade-out of 50 to 90 for each renderer. The model's own range is then widened to
                // 0 to 90.
                OriginalScript.SetRanges(0, Info.LodDistance);
                LastRange = Info.LodDistance;
                MeshFilter[] OriginalFilters = Original.GetComponentsInChildren<MeshFilter>();
                MeshRenderer[] OriginalMeshRenderer = Original.GetComponentsInChildren<MeshRenderer>();
                SubScripts.AddRange(Original.GetComponentsInChildren<IGameObjectSpawnScript>());
                if (Info.UseFading)
                {
                    for (i = 0; i < OriginalMeshRenderer.Length; i++)
                    {
                        GS_LODFadeOut FadeOut = Original.AddComponent<GS_LODFadeOut>();
                        FadeOut.ScriptId = (--UniqueScriptId);
                        FadeOut.ParentScriptId = OriginalScript.ScriptId;
                        SubScripts.Add(FadeOut);
                        FadeOut.SetRanges(OriginalScript.MaxRange, OriginalScript.MaxRange + FadeLenght);
                        FadeOut.FadeLenght = FadeLenght;
                        FadeOut.MatContainers= GetContainer(OriginalMeshRenderer[i]);
                    }
                    OriginalScript.SetRanges(OriginalScript.MinRange, OriginalScript.MaxRange + FadeLenght);
                }
                Mesh CreatedMesh=null;
                foreach (LodInfo LInfo in Info.Lods)
                {
                    Obj = null;
                    LODScript = null;
                    if (LInfo.Type == LodTypes.GAMEOBJECT)
                    {
                        Obj = Instantiate(LInfo.LodObject) as GameObject;
                        SubScripts.AddRange(Obj.GetComponentsInChildren<IGameObjectSpawnScript>());
                    }
                    else if (LInfo.Type == LodTypes.BATCHING)
                    {
                        // BATCHING adds one batched copy per mesh filter, active from 0 to the
                        // current range plus ActiveRange. It also disables the original renderers
                        // so only the batches draw them.
                        for (i = 0; i < OriginalFilters.Length; i++)
                        {
                            GS_Batching Batching = Container.AddComponent<GS_Batching>();
                            GS_BatchingInfo BInfo = transform.gameObject.AddComponent<GS_BatchingInfo>();
                            Batching.Info = BInfo;
                            BInfo.BatchPatchSize = LInfo.BatchPatchSize;
                            BInfo.Shadow = LInfo.Shadow;
                            Batching.ScriptId = (--UniqueScriptId);
                            Batching.SetRanges(0, LastRange + LInfo.ActiveRange);
                            BInfo.CMesh = OriginalFilters[i].sharedMesh;
                            BInfo.MatContainer = GetContainer(OriginalMeshRenderer[i]);
                            BInfo.RotationOffset = OriginalMeshRenderer[i].transform.rotation;
                            BInfo.Alignment = LInfo.Alignment;
                            Batching.Info = BInfo;
                            SubScripts.Add(Batching);
                            OriginalMeshRenderer[i].enabled = false;
                        }
                        LastRange += LInfo.ActiveRange;
                    }
                    else
                    {
                        if (LInfo.ProceduralTexture && OriginalFilters == null || OriginalFilters.Length == 0)
                        {
                            UnityEngine.Debug.LogError("Can not create texture without a Mesh in gameobject : " + Info.Object.name);
                            continue;
                        }

                        // The original must be active so its filters can be rendered into the
                        // texture.
                        Original.SetActive(true);//Enable Original For Filters

                        //Creating Obj And Components
                        Obj = new GameObject();
                        Obj.name = Info.Object.name + "-LOD-" + LastRange;
                        Filter = Obj.AddComponent<MeshFilter>();
                        Renderer = Obj.AddComponent<MeshRenderer>();
                        
                        Renderer.receiveShadows = true;
                        Renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.On;
                        //Create Mesh
                        CreatedMesh = new Mesh();
                        Filter.sharedMesh = CreatedMesh;
                        LODTextureMaker Maker = this.gameObject.AddComponent<LODTextureMaker>();
                        // Init runs without a camera before any texture check. The Center, Extend
                        // and YOffset used for the mesh below come from the maker whether the
                        // texture is loaded or rendered.
                        Maker.Init(null, OriginalFilters, LInfo.Resolution, OriginalMeshRenderer[0].bounds);
                        if (LInfo.ProceduralTexture)
                        {
                            //If Procedural, Get The Procedural Texture
                            LInfo.PlaneTexture = GetLODTexture(Info);
                            if (LInfo.PlaneTexture == null)
                            {
                                // A newly created camera gets one frame before use.
                                if (InitCamera())
                                {
                                    yield return new WaitForEndOfFrame();
                                }
                                //If Not Generated, Generate It
                                Cam.backgroundColor = LInfo.ProceduralCameraBackground;
                                CamLight.intensity = LInfo.LodLightPower;

                                Maker.Init(Cam, OriginalFilters, LInfo.Resolution, OriginalMeshRenderer[0].bounds);
                                Maker.Generate();

                                // Polls once per frame and reports progress until the maker is
                                // done.
                                while (!Maker.IsDone)
                                {
                                    yield return new WaitForEndOfFrame();
                                    TerrainManager.Instance.SubProgress.SetProgress(Info.Name, Maker.Progress, ThreadManager.UnityTime);
                                }
                                LInfo.PlaneTexture = Maker.Result;
                                SaveLODTexture(Info, Maker.Result);
                            }
                        }
                        else
                        {
                            // Non-procedural levels still yield one frame.
                            yield return new WaitForEndOfFrame();
                        }
                        //Create Mesh
                        if (LInfo.Type == LodTypes.PLANE)
                        {
                            // PLANE gives a single quad; the other types get a crossed pair.
                            GeneratePlaneMesh(CreatedMesh, Maker.Center, Maker.Extend, Maker.YOffset);
                        }
                        else
                        {
                            GenerateCrossPlaneMesh(CreatedMesh, Maker.Center, Maker.Extend, Maker.YOffset);
                        }
                        //Set Mesh Info
                        if (LInfo.PlaneMaterial == null)
                        {
                            UnityEngine.Debug.LogError("Invalid LOD Material : " + Info.Object + ",Using Default Diffuse Shader");
                            LInfo.PlaneMaterial = new Material(Shader.Find("Hidden/Diffuse"));
                        }
                        // The material is shared unless the level is procedural, where a copy
                        // keeps each object's texture separate.
                        LInfo.ProceduralMaterial = LInfo.PlaneMaterial;
                        //Set Material
                        if (LInfo.ProceduralTexture)
                        {
                            LInfo.ProceduralMaterial = new Material(LInfo.PlaneMaterial);
                        }
                        if (LInfo.ProceduralMaterial == null)
                        {
                            UnityEngine.Debug.LogError("Invalid Material :" + Info.Object.name);
                        }
                        LInfo.ProceduralMaterial.mainTexture = LInfo.PlaneTexture;
                        Renderer.sharedMaterial = LInfo.ProceduralMaterial;
                        // The maker component is only needed while its results are read.
                        DestroyImmediate(Maker);
                    }
                    if (Obj != null)
                    {
                        // Shared by GAMEOBJECT and plane levels: the level shows from the current
                        // range to that range plus ActiveRange. With LastRange 50 and ActiveRange
                        // 100 that is 50 to 150, and LastRange moves to 150.
                        LODScript = Container.AddComponent<GS_ActiveDisable>();
                        LODScript.ScriptId = (--UniqueScriptId);
                        LODScript.Prefab = Obj;
                        LODScript.SetRanges(LastRange, LastRange + LInfo.ActiveRange);
                        float DisableRange = LastRange;
                        float StartRange = LastRange + LInfo.ActiveRange;
                        LastRange += LInfo.ActiveRange;//Add Last Range
                        Obj.transform.parent = ScriptParentContainer.transform;
                        Obj.transform.localPosition = Vector3.zero;

                        if (LInfo.ProceduralTexture)
                        {
                            if (Info.UseFading)
                            {
                                MeshRenderer[] PlaneRenderer = Obj.GetComponentsInChildren<MeshRenderer>();
                                for (i = 0; i < PlaneRenderer.Length; i++)
                                {
                                    GS_LODFadeIn FadeIn = Obj.AddComponent<GS_LODFadeIn>();
                                    FadeIn.ScriptId = (--UniqueScriptId);
                                    FadeIn.ParentScriptId = LODScript.ScriptId;
                                    SubScripts.Add(FadeIn);
                                    // The fade-in is centred on the level's start. With start 50
                                    // and FadeLenght 40 it runs from 30 to 70, and the level
                                    // itself then starts at 30.
                                    FadeIn.SetRanges(DisableRange - (FadeLenght * 0.5f), DisableRange + (FadeLenght * 0.5f));
                                    FadeIn.FadeLenght = FadeLenght;
                                    FadeIn.MatContainers =GetContainer(PlaneRenderer[i]);
                                }
                                LODScript.SetRanges(DisableRange - (FadeLenght * 0.5f), LODScript.MaxRange);
                            }
                            if (CombineLODPlane)
                            {
                                //Generate Batching Script
                                GS_Batching Batching = Container.AddComponent <GS_Batching>();
                                GS_BatchingInfo BInfo = transform.gameObject.AddComponent<GS_BatchingInfo>();
                                Batching.Info = BInfo;
                                Batching.ScriptId = --UniqueScriptId;
                                // The batched copy starts at MinRange + FadeLenght - 1, and the
                                // plane object ends 2 units past that. Continuing the example,
                                // batching covers 69 to 150 and the plane 30 to 71. Without
                                // fading, the plane would start at 50, so batching covers 89 to
                                // 150 and the plane 50 to 91.
                                Batching.SetRanges(LODScript.MinRange + FadeLenght - 1, LODScript.MaxRange);
                                BInfo.CMesh = CreatedMesh;
                                BInfo.IsQuad = true;
                                BInfo.BatchPatchSize = LInfo.BatchPatchSize;
                                BInfo.Shadow = LInfo.Shadow;
                                // The combined plane gets a new material container with its own
                                // material copy rather than going through GetContainer.
                                GS_MaterialContainer Container2= this.gameObject.AddComponent<GS_MaterialContainer>();
                                Container2.MatArray=new RendererMaterialsArray();
                                Container2.MatArray.SharedMaterials=new Material[]{new Material(LInfo.ProceduralMaterial)};
                                Container2.Index=MaterialContainers.Count;
                                MaterialContainers.Add(Container2);
                                BInfo.MatContainer = Container2;
                                if (CombineLODShader != null)
                                {
                                    Container2.MatArray.SharedMaterials[0] = new Material(LInfo.ProceduralMaterial);
                                    Container2.MatArray.SharedMaterials[0].shader=CombineLODShader;
                                }
                                BInfo.RotationOffset=Container.transform.rotation;
                                SubScripts.Add(Batching);
                                LODScript.SetRanges(LODScript.MinRange, LODScript.MinRange + FadeLenght+1);
                            }
                        }
                        // The prefabs stay inactive, and their scripts activate copies.
                        Obj.SetActive(false);
                        Original.SetActive(false);
                        SubScripts.Add(LODScript);
                    }
                }
                Original.SetActive(false);
                Switcher.enabled = true;
                Container.SetActive(false);
                // The end distance of the last level becomes the object's maximum draw distance.
                Info.MaxDrawDistance = LastRange;
            }
            else
            {
                if (Info.Object == null)
                {
                    UnityEngine.Debug.LogError(name + ":" + DataName + " Invalid GameObject:" + Info.Name);
                }
                // Without LOD, a single inactive clone is the object, and any spawn scripts inside
                // it are collected.
                Info.LodObject = Instantiate(Info.Object) as GameObject;
                SubScripts.AddRange(Info.LodObject.GetComponentsInChildren<IGameObjectSpawnScript>());
                Info.LodObject.transform.parent = transform;
                Info.LodObject.transform.localPosition = Vector3.zero;
                if (Info.AutoGenerateCollider)
                {
                    GenerateColliders(Info.LodObject, Info.LodObject);
                }
                Info.LodObject.SetActive(false);
            }
            //Get All Components
            GameObject Default = Info.GetObject();
            // The default object is briefly active while its script container is found or added,
            // then deactivated again.
            Default.SetActive(true);
            IGameObjectsScriptsContainer ScriptContainer = null;
            ScriptContainer = Default.GetComponent<IGameObjectsScriptsContainer>();
            if (ScriptContainer == null)
            {
                ScriptContainer = Default.AddComponent<IGameObjectsScriptsContainer>();
            }
            Default.SetActive(false);
            // Existing scripts keep their order, and generated ones are appended without
            // duplicates.
            if (SubScripts.Count != 0)
            {
                List<IGameObjectSpawnScript> Scripts = new List<IGameObjectSpawnScript>();
                if (ScriptContainer.Scripts != null)
                    Scripts.AddRange(ScriptContainer.Scripts);
                foreach (IGameObjectSpawnScript Script in SubScripts)
                {
                    if (!Scripts.Contains(Script))
                    {
                        Scripts.Add(Script);
                    }
                }
                ScriptContainer.Scripts = Scripts.ToArray();
            }
            if (ScriptContainer.Scripts == null)
            {
                ScriptContainer.Scripts = new IGameObjectSpawnScript[0];
            }
            // ScriptsCount holds the last valid index, so it is -1 for an empty array.
            ScriptContainer.ScriptsCount=ScriptContainer.Scripts.Length-1;
            // Every script gets its array position as ScriptIndex. Entries that belong to other
            // objects are then cleared from the array, keeping their slot and index in place.
            for (int j = 0; j < ScriptContainer.Scripts.Length; j++)
            {
                ScriptContainer.Scripts[j].ScriptIndex = j;
                if (ScriptContainer.Scripts[j].gameObject != Default)
                {
                    ScriptContainer.Scripts[j] = null;
                }
            }
            // Marks this object's progress entry as complete.
            TerrainManager.Instance.SubProgress.SetProgress(Info.Name, 100, ThreadManager.UnityTime);
        }
        if (Light != null)
        {
            i = 0;
            foreach (Light Light2 in Light)
            {
                Light2.enabled = LightStates[i];
                i++;
            }
        }
        // Set before the camera cleanup, so CanStart returns true on its next call.
        LodGenerationDone = true;
        if (Cam != null)
        {
            Cam.targetTexture = null;
            Destroy(CamLight.gameObject);
            Destroy(Cam.gameObject);
        }

    }
    public Texture2D GetLODTexture(GameObjectInfo Info)
    {
        if (!ThreadManager.IsWebPlayer)
        {
            // Looks for a PNG named from DataName's hash and the object name. It returns null in a
            // web player or when no such file exists.
            string Path=System.IO.Path.Combine(FileFolder, (DataName.GetHashCode() + "-" + Info.GetName() + ".png"));
            if (File.Exists(Path))
            {
                //Load Last Presets
                byte[] Raw= File.ReadAllBytes(Path);
                // The 2x2 size is replaced by LoadImage. Apply then builds mipmaps and makes the
                // texture no longer readable.
                Texture2D Texture = new Texture2D(2, 2);
                Texture.LoadImage(Raw);
                Texture.Apply(true,true);
                return Texture;
            }
        }
        return null;
    }
    string ClientDataName,FileFolder;
    bool ObjectsInited;
    /// <summary>
    /// Saves the LOD texture.
    /// </summary>
    /// <param name="Info">Info.</param>
    /// <param name="Texture">Texture.</param>
    public void SaveLODTexture(GameObjectInfo Info,Texture2D Texture)
    {
        // Writes the same file name that GetLODTexture reads. Failures are logged and not
        // rethrown, so generation continues without a cached file.
        if (Texture == null)
            return;
        //Save Last Presets
        try
        {
            Directory.CreateDirectory(FileFolder);

            string Path = System.IO.Path.Combine(FileFolder, (DataName.GetHashCode() + "-" + Info.GetName() + ".png"));
            byte[] Raw = Texture.EncodeToPNG();
            using (FileStream Stream = File.Create(Path))
            {
                Stream.Write(Raw, 0, Raw.Length);
                Stream.Flush();
            }
        }
        catch (Exception E)
        {
            UnityEngine.Debug.LogError(E.ToString());
        }
    }
    /// <summary>
    /// Inits the camera.
    /// </summary>
    /// <returns><c>true</c>, if camera was inited, <c>false</c> otherwise.</returns>
    public bool InitCamera()
    {
        // Returns true only when it creates the camera and light; later calls keep them and return
        // false. It also sets the scene's ambient light.
        if (Cam == null)
        {
            RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f);
            GameObject Camera = new GameObject();
            Camera.transform.parent = this.transform;
            Cam = (Camera).gameObject.AddComponent<Camera>();

            // Orthographic camera looking along +Z, drawn before other cameras through depth -99
            // and cleared to a solid colour.
            Cam.orthographic = true;

            Cam.transform.rotation = new Quaternion(0, 0, 0, 1);
            Cam.nearClipPlane = 0.01f;
            Cam.farClipPlane = 50;
            Cam.fieldOfView = 60;
            Cam.depth = -99;
            Cam.clearFlags = CameraClearFlags.SolidColor;

            GameObject Light = new GameObject();
            CamLight = Light.AddComponent<Light>();
            CamLight.type = LightType.Directional;
            CamLight.shadows = LightShadows.Soft;
            Light.transform.eulerAngles = new Vector3(45, 0, 0);
            return true;
        }
        return false;
    }
    /// <summary>
    /// One normal per vertex, in the same order as the plane vertices.
    /// </summary>
    public static Vector3[] PlaneNormals = new Vector3[]{
		-Vector3.up,-Vector3.up,
		 Vector3.up, Vector3.up,
	};
    public static Vector2[] PlaneUV = new Vector2[]{
		new Vector2(0,0), new Vector2(1,0),
		new Vector2(0,1), new Vector2(1,1),
	};
	public void GeneratePlaneMesh(Mesh CreatedMesh,Vector3 Center,Vector3 Extend,float YOffset=0)
    {
		// Builds a quad 2*Extend.x wide and 2*Extend.y tall in the XY plane with its bottom at
		// YOffset. Extend (1,2) and YOffset 0.5 give corners from (-1,0.5) to (1,4.5).
		CreatedMesh.vertices = new Vector3[]{
		new Vector3(-Extend.x,YOffset,0),
		new Vector3(Extend.x,YOffset,0),
		new Vector3(-Extend.x,Extend.y*2+YOffset,0),
		new Vector3(Extend.x,Extend.y*2+YOffset,0)
		};
        CreatedMesh.SetIndices(PlaneIndice, MeshTopology.Quads, 0);
        CreatedMesh.uv = GameObjectProcessor.PlaneUV;
        CreatedMesh.normals = PlaneNormals;
    }
    public static Vector3[] CrossPlaneNormals = new Vector3[]{
            Vector3.up*0.5f,-Vector3.up*0.5f,Vector3.up,Vector3.up,
            Vector3.up*0.5f,
            Vector3.up*0.5f,
            Vector3.up,Vector3.up
          
        };
    public static Vector4[] CrossPlaneTangents = new Vector4[]{
            new Vector4(1,0,0,-1),new Vector4(1,0,0,-1),
            new Vector4(1,0,0,-1),new Vector4(1,0,0,-1),
            new Vector4(0,0,-1,-1),new Vector4(0,0,-1,-1),
            new Vector4(0,0,-1,-1),new Vector4(0,0,-1,-1)
        };
    public void GenerateCrossPlaneMesh(Mesh CreatedMesh, 
        Vector3 Center, Vector3 Extend, float YOffset=0)
    {
        // The second quad is the first with each corner passed through MeshUtils.RotateVertice by
        // 90 degrees, and both quads use UVs from 0 to 1.
        Vector3 A=  new Vector3(-Extend.x,YOffset,0);
        Vector3 B=  new Vector3(Extend.x,YOffset,0);
        Vector3 C=  new Vector3(-Extend.x,Extend.y*2+YOffset,0);
        Vector3 D= new Vector3(Extend.x,Extend.y*2+YOffset,0);

        CreatedMesh.vertices = new Vector3[]{
		A,B,
		C,D,
		MeshUtils.RotateVertice(A, 90f),MeshUtils.RotateVertice(B, 90f),
		MeshUtils.RotateVertice(C, 90f),MeshUtils.RotateVertice(D, 90f)
		};
        CreatedMesh.SetIndices(GameObjectProcessor.CrossPlaneIndice, MeshTopology.Quads, 0);
        CreatedMesh.uv = GameObjectProcessor.CrossPlaneUvs;
        CreatedMesh.normals = CrossPlaneNormals;
    }

    public static Vector2[] CrossPlaneUvs = new Vector2[]{
		new Vector2(0,0),new Vector2(1,0),
		new Vector2(0,1),new Vector2(1,1),
		new Vector2(0,0),new Vector2(1,0),
		new Vector2(0,1),new Vector2(1,1)
    };

    /// <summary>
    /// Gets the data identifier by name.
    /// </summary>
    /// <returns>The data identifier by name.</returns>
    /// <param name="Name">Name.</param>
    public override int GetDataIdByName(string Name)
    {
        // Relies on ObjectId matching the list index, as set in CanStart.
        return GetInfo(Name).ObjectId;
    }
    /// <summary>
    /// Gets the cursor.
    /// </summary>
    /// <returns>The cursor.</returns>
    /// <param name="Id">Identifier.</param>
    public override GameObject GetCursor(int Id)
    {
        // Id is zero-based here, unlike the stored byte.
        return Objects[Id].Object;
    }
    /// <summary>
    /// Gets the datas.
    /// </summary>
    /// <returns>The datas.</returns>
    public override KeyValuePair<string, int>[] GetDatas()
    {
        // One entry per object, pairing its name with its index.
        KeyValuePair<string, int>[] Results = new KeyValuePair<string, int>[Objects.Count];
        for (int i=0;i<Objects.Count;i++)
        {
            Results[i]=new KeyValuePair<string,int>(Objects[i].GetObject().name,i);
        }
        return Results;
    }
    /// <summary>
    /// Applies the point.
    /// </summary>
    /// <param name="Point">Point.</param>
    public override void ApplyPoint(ProcessorVoxelPoint Point)
    {
        // Only SET changes anything. It queues a removal of whatever is at the point, then the new
        // object, so the slot is free before the add.
        GameObjectDatas Data = Point.Block.Voxels.GetCustomData<GameObjectDatas>(InternalDataName);
        if (Data == null)
            return;
        // Created on demand and kept until OnVoxelFlushDone hands it over.
        if (UpdateAction == null)
        {
            UpdateAction = new WaitActionDone();
        }
        switch (Point.ModifyType)
        {
            case ProcessorVoxelChangeType.ROTATE:

                break;
            case ProcessorVoxelChangeType.SCALE:

                break;
            case ProcessorVoxelChangeType.SET:
                //We remove at first
                GameObjectClientDatas ClientDatas = Point.Block.Voxels.GetCustomData<GameObjectClientDatas>(ClientDataName);
                UpdateAction.AddAction(RemoveObject(Point.Block, Data, ClientDatas,
                    Point.x, Point.y, Point.z));
                UpdateAction.AddAction(AddObject(Point.Block, Data, ClientDatas,
                    Point.x, Point.y, Point.z, Point.Id, Point.Rotation, Point.Scale, Point.UseRandom));
                break;
        }
    }
    /// <summary>
    /// Raises the flush done event.
    /// </summary>
    public override IAction OnVoxelFlushDone()
    {
        // Sends each collected action and then the wait action itself to the Unity thread, and
        // returns it. UpdateAction is cleared first so later points start a new batch. Returns
        // null when nothing was applied.
        if (UpdateAction != null)
        {
            WaitActionDone LastAction = UpdateAction;
            UpdateAction = null;
            foreach (IAction Action in LastAction.Actions)
            {
                ActionProcessor.AddToUnity(Action);
            }
            ActionProcessor.AddToUnity(LastAction);
            return LastAction;
        }
        return null;
    }

    public virtual IAction RemoveObject(TerrainBlock Terrain, GameObjectDatas Data,GameObjectClientDatas ClientData, int x, int y, int z)
    {
        //Just Remove if there
        byte Id = Data.GetByte(x, y, z);
        // When something is stored, a pooled action takes the current object for removal on the
        // Unity thread, and the slot and stored byte are cleared right away. Returns null for an
        // empty voxel.
        if (Id != 0)
        {
            GameObjectPoolRemoveAction Action = PoolManager.Pool.GetData<GameObjectPoolRemoveAction>("GameObjectPoolRemoveAction",false);
            Action.Init(this, ClientData.GetObject(x, y, z, false));
            ClientData.SetObject(x, y, z, null, null);
            Data.SetByte(x, y, z, 0);
            return Action;
        }
        return null;
    }
    public virtual IAction AddObject(TerrainBlock Terrain, GameObjectDatas Data,GameObjectClientDatas ClientData, int x, int y, int z,
                                 int Id, float Rotation, float ScaleModification,bool UseRandom)
    {
        // Id is the zero-based index, and the stored byte is Id + 1. Orientation and scale come
        // either from the info's random ranges or from the given angle and uniform scale. Only the
        // Y angle, as whole degrees, and the X scale are stored, and the spawn request is queued
        // directly.
        GameObjectInfo Info = Objects[Id];
        // Seeded from Unity's global random source, so repeated placements differ.
        SFastRandom Random = new SFastRandom(UnityEngine.Random.Range(0, int.MaxValue));
        Info.RandomScale.UseXOnly = true;
        Vector3 Orientation, Scale;
        if (UseRandom)
        {
            Orientation = Info.RandomOrientation.Random(ref Random);
            Scale= Info.RandomScale.Random(ref Random);
        }
        else
        {
            Orientation = new Vector3(0, Rotation, 0);
            Scale = new Vector3(ScaleModification, ScaleModification, ScaleModification);
        }
        Data.SetByteIntFloat(x, y, z, (byte)(Id + 1), (int)Orientation.y,Scale.x);
            ClientData.WaitingObjects.AddUnsafe(new GameObjectSpawnInfo((byte)Id,
                                                                   (ushort)x,
                                                                   (ushort)y,
                                                                   (ushort)z,
                                                                   Terrain.GetWorldPosition(x, y, z, Info.AutoAlignToGround) + new Vector3(0, Info.YOffset, 0),
                                                                     Quaternion.Euler(Orientation), Scale.x,Objects[Id].MaxDrawDistance));
        return null;
    }

    /// <summary>
    /// UseGameObject is true when the object has more than one mesh filter in its hierarchy.
    /// Otherwise the root's renderer and filter are cached and it stays false.
    /// </summary>
    public class GameObjectLODInfo
    {
        public GameObject Obj;
        public float MinRange;
        public float MaxRange;
        public bool Billboard;
        public bool IsLodTexture;
        public Vector3 ProceduralTextureOffset;
        public MeshRenderer CRenderer;
        public MeshFilter CFilter;
        public bool UseGameObject;

        public GameObjectLODInfo(GameObject Obj, float MinRange, float MaxRange, bool IsLodTexture, bool Billboard, Vector3 ProceduralTextureOffset = default(Vector3))
        {
            this.Obj = Obj;
            this.MinRange = MinRange;
            this.MaxRange = MaxRange;
            this.Billboard = Billboard;
            this.IsLodTexture = IsLodTexture;
            this.ProceduralTextureOffset = ProceduralTextureOffset;
            if (Obj != null)
            {
                MeshFilter[] Filters = Obj.transform.GetComponentsInChildren<MeshFilter>();
                if (Filters != null && Filters.Length > 1)
                {
                    UseGameObject = true;
                }
                else
                {
                    CRenderer = Obj.GetComponent<MeshRenderer>();
                    CFilter = Obj.GetComponent<MeshFilter>();
                    if (CRenderer != null && CFilter != null)
                    {
                        UseGameObject = false;
                    }
                }
            }
        }
    }
}
