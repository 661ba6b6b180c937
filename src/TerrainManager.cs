/*
 * Drives terrain startup as a state machine that advances one step per Update, then passes
 * per-frame updates to its block processors. Start resets the static pools and progress systems,
 * claims the static Instance and recreates the "Terrain" child that holds blocks. UpdateState goes
 * from INITIALIZING to LOADED: it sets up the network interface and camera handler and collects
 * the enabled child processors. It then creates the container and builder, runs the overridable
 * init hooks, initializes the processors, waits until all of them can start, registers server
 * plugins and finally tracks loading progress. Processors are kept in a list sorted by priority
 * and in a table indexed by their UniqueId byte, and both are changed under a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

using TerrainEngine;

using UnityEngine;

public abstract class TerrainManager : MonoBehaviour
{
	/// <summary>
	/// Parent of the generated terrain; Start destroys any existing child named "Terrain" and
	/// creates a fresh one here.
	/// </summary>
	[NonSerialized]
	public Transform BlocksParent;

	/// <summary>
	/// Set by Start to the running manager and cleared by ResetStatics, Stop and OnDestroy.
	/// </summary>
	public static TerrainManager Instance = null;

	/// <summary>
	/// Current startup step. The enum order matters because isStarted, isInited and isLoaded
	/// compare it with &gt; and &gt;=.
	/// </summary>
	public TerrainManager.LoadingStates State = TerrainManager.LoadingStates.INITIALIZING;
    
	public TerrainInformation Informations;
	public TerrainWorldServer Server;

	[HideInInspector]
	public TerrainContainer Container;
	
	[HideInInspector]
    public TerrainBuilder Builder;
    
	/// <summary>
	/// Kept sorted ascending by Priority through ProcessorsComparer; Update calls OnUpdate on each
	/// one once State has left INITIALIZING.
	/// </summary>
	[NonSerialized]
	public List<IBlockProcessor> Processors;

	/// <summary>
	/// Indexed by each processor's UniqueId, so slots can be null after a removal or where
	/// SetProcessorId padded gaps.
	/// </summary>
	[NonSerialized]
	public FList<IBlockProcessor> ProcessorsById;

	public ITerrainNetworkInterface ModificationInterface;

    public GameObject ChunkPrefab;
    public IVoxelPalette Palette;
    
	/// <summary>
	/// Realtime at which the current loading burst began, recorded when progress first drops below
	/// 100.
	/// </summary>
	private float LoadingTimeStart;
	/// <summary>
	/// Percentage read from ProgressSystem while LOADED; 100 means nothing is pending.
	/// </summary>
	[HideInInspector]
	public float LoadingProgress = 100f;
	/// <summary>
	/// Progress seen in the previous frame, used to detect the move away from 100.
	/// </summary>
	private float LastLoadingProgress = 100f;

	/// <summary>
	/// Seconds elapsed since LoadingTimeStart, updated only while progress is below 100.
	/// </summary>
	public float LoadingTime;

    [BitMask(typeof(MeshDataStates))]
    public MeshDataStates DefaultMeshState;

    /// <summary>
    /// The base version ignores LOD and returns the inspector value for every level.
    /// </summary>
    public virtual MeshDataStates GetMeshState(int LOD)
    {
        return DefaultMeshState;
    }

    [BitMask(typeof(TerrainManager.TerrainOptions))]
    public TerrainManager.TerrainOptions Options;

	[HideInInspector]
	public ITerrainCameraHandler CameraHandler;
	public ProgressSystem SubProgress;

	/// <summary>
	/// Inspector trigger: when it is set and a server exists, the next Update calls SaveAll once
	/// and clears the flag.
	/// </summary>
	public bool SaveAllTerrains;
	public List<TerrainObject> TerrainObjects;

	/// <summary>
	/// True only in LOADED, the single state after STARTED.
	/// </summary>
	public bool isStarted
    {
		get
		{
			return State > TerrainManager.LoadingStates.STARTED;
		}
	}

	/// <summary>
	/// True from STARTING_PROCESSORS on, after every processor has received OnInitManager and
	/// OnInitSeed; AddProcessor uses it to initialize processors that are added late.
	/// </summary>
	public bool isInited
	{
		get
		{
			return State > TerrainManager.LoadingStates.INIT_PROCESSORS;
		}
	}

	public bool isLoaded
	{
		get
		{
			return State >= TerrainManager.LoadingStates.LOADED;
		}
	}
    
    /// <summary>
    /// A combined Option passes only if all its bits are set. Example: Options 3 with Option 2
    /// gives 3 &amp; 2 = 2, which is true.
    /// </summary>
    public bool HasTerrainOption(TerrainManager.TerrainOptions Option)
    {
        return ((this.Options & Option) == Option);
    }

    /// <summary>
    /// Changes only the given bits. Example: clearing 1 from Options 3 gives 3 &amp; ~1 = 2.
    /// </summary>
    public void SetTerrainOption(TerrainManager.TerrainOptions Option, bool Value)
    {
        if (Value)
        {
            Options |= Option;
        }
        else
        {
            Options &= ~Option;
        }
    }

    public void Start()
    {
        ResetStatics();
        
		Debug.Log("[TerrainManager] Start");
		
        if (Instance != null)
        {
            Debug.LogError("[TerrainManager] already started. Only one TerrainManager by scene is allowed");
        }
        
        if (this.State != TerrainManager.LoadingStates.INITIALIZING)
        {
            Debug.LogWarning("[TerrainManager] State != INITIALIZING. Enum Value of 'State' must be 'INITIALIZING' and must not be changed in Play Mode");
            this.State = TerrainManager.LoadingStates.INITIALIZING;
        }
        
        TerrainManager.Instance = this;
		
        this.TerrainObjects = new List<TerrainObject>(20);
        // A "Terrain" child left from an earlier run is destroyed immediately, so the one created
        // below is the only parent of blocks.
        this.BlocksParent = this.transform.FindChild("Terrain");
        
		if (this.BlocksParent != null)
        {
            UnityEngine.Object.DestroyImmediate(this.BlocksParent.gameObject);
        }

        this.LoadingTime = 0f;
        
        this.BlocksParent = new GameObject().transform;
        this.BlocksParent.name = "Terrain";
        this.BlocksParent.parent = this.transform;
    }

    public virtual IVoxelPalette CreatePalette()
    {
        return null;
    }

    public virtual IVoxelArray GetVoxelArray(int VoxelPerChunk, int ChunkPerBlock)
    {
        return null;
    }

	/// <summary>
	/// Clears the static instance, replaces both progress systems, resets the object pools and
	/// returns the state machine and loading timers to their start values. Start, Stop, OnDestroy
	/// and OnDisable all call it.
	/// </summary>
	public void ResetStatics()
	{
		Debug.Log("[TerrainManager] Reset Statis");
        
        TerrainManager.Instance = null;
		ProgressSystem.Instance = new ProgressSystem();
		this.SubProgress = new ProgressSystem();
        
		GameObjectPool.Reset();
		PoolManager.Reset();
		
		this.State = TerrainManager.LoadingStates.INITIALIZING;
		this.LoadingTime = 0f;
		this.LoadingTimeStart = 0f;
		this.LoadingProgress = 0f;
	}
    
    /// <summary>
    /// Does nothing until ActionProcessor has started. After that it handles a pending save,
    /// advances one state step, mirrors the log flag and frame time, updates the camera handler and
    /// then the processors. CameraHandler is assigned by the INITIALIZING step, which runs in
    /// UpdateState before it is used here.
    /// </summary>
    public void Update()
    {
        if (!ActionProcessor.Started)
        {
            UnityEngine.Debug.LogError("[TerrainManager] ActionProcessor Started==false");
            return;
        }
        
        if (this.SaveAllTerrains && this.Server != null)
        {
            this.SaveAllTerrains = false;
            this.Server.SaveAll();
        }
        
        UpdateState();

        GeneralLog.DrawLogs = this.HasTerrainOption(TerrainOptions.DRAW_LOGS);
        // Worker threads read the frame time from here, and the LOADED step passes it to
        // ProgressSystem.
        ThreadManager.UnityTime = Time.realtimeSinceStartup;
        this.CameraHandler.DoUpdate(this);

        // State is checked after UpdateState, so in the frame that leaves INITIALIZING the newly
        // collected processors are already updated.
        if (this.State != TerrainManager.LoadingStates.INITIALIZING)
        {
            for (int iter = 0; iter < this.Processors.Count; iter++)
            {
                this.Processors[iter].OnUpdate();
            }
        }
    }

    /// <summary>
    /// Resets statics, calls OnStop on each processor and stops the thread manager. Processors is
    /// still null if Stop runs before the first state step.
    /// </summary>
    public void Stop()
    {
		this.ResetStatics();

		TerrainManager.Instance = null;

        if (this.Processors != null)
        {
            for (int iter = 0; iter < this.Processors.Count; iter++)
            {
                this.Processors[iter].OnStop();
            }
        }
        
        if (ThreadManager.Instance != null)
        {
            ThreadManager.Instance.Stop();
        }
    }

    private void OnDestroy()
    {
        this.Stop();
        
        // Outside play mode it also logs an error, frees MemoryAllocator memory and resets the
        // statics again.
        if (!Application.isPlaying)
        {
			UnityEngine.Debug.LogError("TerrainManager destroyed !");
            TerrainManager.Instance = null;
            MemoryAllocator.CleanMemory();
			this.ResetStatics();
        }
    }

    void OnDisable()
    {
        UnityEngine.Debug.LogError("OnDisable");
        this.ResetStatics();
    }

    /// <summary>
    /// Startup steps in the order UpdateState visits them. Each step takes one frame, except
    /// STARTING_PROCESSORS, which repeats until every processor can start.
    /// </summary>
    [Serializable]
	public enum LoadingStates : byte
	{
		INITIALIZING,
		INIT_MANAGER,
		INIT_PROCESSORS,
		STARTING_PROCESSORS,
		STARTING,
		STARTED,
		LOADED
	}
    
    /// <summary>
    /// Flags that are combined in Options. Each value is a distinct power of two, so
    /// HasTerrainOption and SetTerrainOption can test and change them independently.
    /// </summary>
    [HideInInspector]
    public enum TerrainOptions
    {
        OPTIMIZE_BORDERS = 1, 
        COMBINE_CHUNKS = 2, 
        REGENERATE_CORNERS = 4, 
        DRAW_LOGS = 8,
        MARCHING_OPTIMIZE_ENCLOSE = 16, 
        MARCHING_OPTIMIZE_MESH = 32,
        MARCHING_SMOOTH = 64,
        POLYWORLD_COLORS = 128,
        GENERATE_AMBIENT_A = 256,
        
    }
    
    /// <summary>
    /// Advances at most one step per call. A step that fails or must wait returns without changing
    /// State, so it runs again next frame.
    /// </summary>
    private void UpdateState()
    {
		switch (this.State)
		{
			case TerrainManager.LoadingStates.INITIALIZING:
                {
                    // Informations.Init is also called again in INIT_MANAGER and
                    // STARTING_PROCESSORS after other setup.
                    this.Informations.Init();
                    this.Palette.Init();

                    // An interface assigned in the inspector is kept; otherwise a component on the
                    // same object is used, and only when none is found is one added.
                    if (this.ModificationInterface == null)
					{
						this.ModificationInterface = this.GetComponent<ITerrainNetworkInterface>();
                        
						if (this.ModificationInterface == null)
						{
							this.ModificationInterface = base.gameObject.AddComponent<ITerrainNetworkInterface>();
						}
                        
					}
                    this.ModificationInterface.Init(this);
                    

                    this.CameraHandler = this.GetComponent<ITerrainCameraHandler>();

                    if (this.CameraHandler == null)
                    {
                        this.CameraHandler = base.gameObject.AddComponent<ITerrainCameraHandler>();
                    }
                    this.CameraHandler.Init(this);

                    // OnState receives the step that just finished, before State moves on; every
                    // step below follows the same order.
                    this.OnState(this.State);

                    this.State = TerrainManager.LoadingStates.INIT_MANAGER;
                    this.Processors = new List<IBlockProcessor>();
                    this.ProcessorsById = new FList<IBlockProcessor>();


                    // Searches this object and its children; only active and enabled processors
                    // are added, and AddProcessor gives each one a UniqueId.
                    IBlockProcessor[] list = this.gameObject.GetComponentsInChildren<IBlockProcessor>();

                    foreach (IBlockProcessor item in list)
                    {
                        if (item.isActiveAndEnabled)
                            this.AddProcessor(item);
                    }

                    
                    Debug.Log("[TerrainManager] Loaded Processors : " + this.Processors.Count);
                }
				break;
			case TerrainManager.LoadingStates.INIT_MANAGER:
                {

                    // The container and builder are created before the hooks because
                    // InitActionClass schedules Builder's update methods.
                    this.Container = new TerrainContainer(this, this.Informations);
                    this.Builder = new TerrainBuilder(this);

                    this.Informations.Init();
                    // The raycaster's static voxel counts are copied from the information after it
                    // has been initialized.
                    TerrainRaycaster.VoxelCount = this.Informations.VoxelsPerAxis;
                    TerrainRaycaster.VoxelPerChunk = this.Informations.VoxelPerChunk;
                    
                    this.Palette.GetVoxels();

                    // The hooks run in this order and stop at the first failure. State is still
                    // INIT_MANAGER then, so the whole step, including the new Container and
                    // Builder, runs again next frame.
                    if (!this.InitCustomData())
                    {
                        UnityEngine.Debug.LogError("Can not start TerrainManager : InitCustomData() error");
                        return;
                    }
                    if (!this.InitOffsets())
                    {
                        UnityEngine.Debug.LogError("Can not start TerrainManager : InitOffsets() error");
                        return;
                    }

                    if (!this.InitTextures())
                    {
                        UnityEngine.Debug.LogError("Can not start TerrainManager : InitTextures() error");
                        return;
                    }
                    if (!this.InitActionClass())
                    {
                        UnityEngine.Debug.LogError("Can not start TerrainManager : InitActionClass() error");
                        return;
                    }
                    this.Informations.Init();
                    
                    this.OnState(this.State);
                    this.State = TerrainManager.LoadingStates.INIT_PROCESSORS;
					break;
                }
			// Every processor receives OnInitManager before any processor receives OnInitSeed.
			case TerrainManager.LoadingStates.INIT_PROCESSORS:
                for (int i = 0; i < this.Processors.Count; i++)
                {
                    Debug.Log("[TerrainManager] InitManager : " + this.Processors[i]);
                    this.Processors[i].OnInitManager(this);
                }

                for (int i = 0; i < this.Processors.Count; i++)
                {
                    Debug.Log("[TerrainManager] InitSeed : " + this.Processors[i]);
                    this.Processors[i].OnInitSeed(this.Informations.IntSeed);
                }
                this.OnState(this.State);
                this.State = TerrainManager.LoadingStates.STARTING_PROCESSORS;

				break;
			case TerrainManager.LoadingStates.STARTING_PROCESSORS:
				// Every processor is asked each frame, and the step ends early unless all of them
				// return true.
				bool isDone = true;
                for (int i = 0; i < this.Processors.Count; i++)
                {
                    if (!this.Processors[i].CanStart())
                    {
						isDone = false;
                    }
                }

				if (!isDone)
				{
					break;
				}


                Informations.Init();


                this.Server = this.ModificationInterface.GetServer();
				
                // Without a server, BlockManager gets the palette voxels directly; with one, the
                // manager's own plugin is registered with priority -2000.
                if (Server == null)
				{
					BlockManager.Init(this.Palette.GetVoxels());
				}
				else
				{
                    Server.PluginsMgr.AddPlugin(new TerrainManagerServerPluging(this), "TerrainManagerPlugins", -2000);
				}

                if (Server != null)
                {
                    // Processor plugins are registered in reverse list order, named after their
                    // type, with priority -9000 + i. Example: index 0 gets -9000 and index 2 gets
                    // -8998.
                    for (int i = this.Processors.Count - 1; i >= 0; i--)
                    {
                        IServerPlugin plugins = this.Processors[i].GetServerPlugin();
                        if (plugins != null)
                            Server.PluginsMgr.AddPlugin(plugins, plugins.GetType().Name, -9000 + i);
                    }
                }
               
				if (this.Server != null)
				{
					this.Server.Start();
				}

                this.OnState(this.State);
                this.State = TerrainManager.LoadingStates.STARTING;
                
				break;
			// Calls OnStart on each processor, notifies the network interface and, outside the
			// editor, unloads unused assets.
			case TerrainManager.LoadingStates.STARTING:
                for (int i = 0; i < this.Processors.Count; i++)
                {
                    this.Processors[i].OnStart();
                }
                
				this.ModificationInterface.OnManagerInited(this);
				
				if (!UnityEngine.Application.isEditor)
				{
					Resources.UnloadUnusedAssets();
				}
                
                this.OnState(this.State);
                this.State = TerrainManager.LoadingStates.STARTED;
                
				break;
			case TerrainManager.LoadingStates.STARTED:
                
                // This only logs an error; the state still moves to LOADED.
                if (this.Server != null && this.Server.Objects.Count == 0)
                {
                    Debug.LogError("No TerrainObject on server. Please add a new LocalTerrainObjectServer.cs and link your main object transform on 'CTransform' value. Terrain will load around this object");
                }

				this.State = TerrainManager.LoadingStates.LOADED;
				break;
			// Runs every frame once loaded. Example: when progress falls from 100 to 60, the last
			// value is 100, so the start time is recorded and 60 is stored. A later 80 only
			// updates the stored value. While progress is 100, nothing changes, so LoadingTime
			// keeps the duration from the last frame below 100.
			case TerrainManager.LoadingStates.LOADED:
                this.LoadingProgress = ProgressSystem.Instance.GetProgress(ThreadManager.UnityTime);
                
				if (this.LoadingProgress != 100f)
				{
					if (this.LastLoadingProgress != this.LoadingProgress)
					{
						if (this.LastLoadingProgress == 100f)
						{
							this.LoadingTimeStart = Time.realtimeSinceStartup;
						}
						this.LastLoadingProgress = this.LoadingProgress;
					}
					this.LoadingTime = Time.realtimeSinceStartup - this.LoadingTimeStart;
				}
				break;
		}
    }
    
	/// <summary>
	/// Builds a WorldGenerator from the information and the palette voxels and also initializes
	/// BlockManager with that palette. When no processors are registered, it takes every
	/// IBlockProcessor in the children without assigning ids. The generators are sorted before the
	/// WorldGenerator is returned.
	/// </summary>
	public WorldGenerator InitGenerators(bool ExportingXML = false)
    {
        WorldGenerator ct = new WorldGenerator();

        ct.Information = this.Informations;
        ct.Palette = Palette.GetVoxels();
        BlockManager.Init(ct.Palette);

        if (this.Processors == null || this.Processors.Count == 0)
        {
            this.Processors = new List<IBlockProcessor>(this.GetComponentsInChildren<IBlockProcessor>());
            Debug.Log("Searching Processors :" + this.Processors.Count);
        }

        foreach (IBlockProcessor item in this.Processors)
        {
            GetProcessorGenerator(item, ct, ExportingXML);
        }
        Debug.Log("[TerrainManager] : Generators Inited");
        ct.SortGenerators();
        return ct;
    
    }

    /// <summary>
    /// Skips null or inactive processors. Outside play mode it calls OnInitManager first, because
    /// the state machine has not run, and logs any exception instead of throwing it. A processor's
    /// own IWorldGenerator receives the processor's Priority. Otherwise, unless exporting XML, each
    /// public method named Generate on the processor's concrete type wraps Processor.Generate in a
    /// DelegateGenerator that carries the generator type, priority and data name.
    /// </summary>
    public void GetProcessorGenerator(IBlockProcessor Processor, WorldGenerator Generator, bool ExportingXML)
    {
        if (Processor == null)
            return;

        if (!Processor.isActiveAndEnabled)
            return;

        if (!Application.isPlaying)
        {
            try
            {
                Processor.OnInitManager(this);
            }
            catch (Exception ext)
            {
                GeneralLog.LogError(ext.ToString());
            }
        }

        IWorldGenerator wGen = Processor.GetGenerator();

        if (wGen != null)
        {
            wGen.Priority = Processor.Priority;
            Processor.HasGenerator = true;
            Generator.AddGenerator(wGen, true);
        }
        else
        {
            if (!ExportingXML)
            {
                // Only methods declared on the concrete type count, so an inherited Generate
                // creates no delegate.
                MethodInfo[] methods = Processor.GetType().GetMethods();

                for (int i = 0; i < methods.Length; i++)
                {
                    if (methods[i].Name == "Generate" && methods[i].DeclaringType == Processor.GetType())
                    {
                        Debug.Log("TerrainManager : Creating Generate Delegate Generator for " + Processor);
                        Processor.HasGenerator = true;
                        DelegateGenerator Delg = new DelegateGenerator(Processor.Generate);
                        Delg.GeneratorType = Processor.GetGeneratorType();
                        Delg.Priority = Processor.Priority;
                        Delg.DataName = Processor.DataName;
                        Generator.AddGenerator(Delg, true);
                        continue;
                    }
                }
            }

            if (!Processor.HasGenerator)
            {
                Debug.Log("TerrainManager : No Generator " + Processor);
            }
        }
    }

    public virtual void OnState(TerrainManager.LoadingStates State)
    {

    }

    /// <summary>
    /// Without a palette it disables this component and reports failure. Otherwise it writes each
    /// entry's index into its VoxelInformation.Type, passing the index as a byte.
    /// </summary>
    public virtual bool InitTextures()
    {
		if (this.Palette == null)
		{
			this.enabled = false;
			return false;
		}
        for (int i = 0; i < this.Palette.GetDataCount(); i++)
        {
            VoxelInformation info = this.Palette.GetVoxelData<VoxelInformation>((byte)i);
            info.Type = i;
        }
        return true;
    }

    public virtual bool InitOffsets()
    {
        return true;
    }
    
    /// <summary>
    /// Adds one "TerrainBuilder" action per worker thread to run Builder.UpdateThread, and one to
    /// the Unity action list to run Builder.UpdateUnity. Builder must already exist, which the
    /// INIT_MANAGER step ensures.
    /// </summary>
    public virtual bool InitActionClass()
    {
        for (int i = 0; i < ActionProcessor.TManager.Threads.Length; i++)
        {
            ExecuteAction Action = new ExecuteAction("TerrainBuilder", Builder.UpdateThread);
            ActionProcessor.TManager.Threads[i].AddAction(Action);
        }
        ExecuteAction UAction = new ExecuteAction("TerrainBuilder", Builder.UpdateUnity);
        ActionProcessor.Unity.AddAction(UAction);
        return true;
    }

    public virtual bool InitCustomData()
    {
        return true;
    }

    public virtual TerrainBlock CreateTerrain()
    {
        return null;
    }

    public virtual GameObject GetChunkPrefab()
    {
        return this.ChunkPrefab;
    }
    
    public static TerrainChunkScript GetGameObjectChunk(GameObject Obj)
    {
        return Obj.GetComponent<TerrainChunkScript>();
    }

    /// <summary>
    /// Ignores null processors and logs duplicates. Under the lock, ProcessorsById is created, or
    /// rebuilt from the list when the two counts differ. A UniqueId of 255 means no id yet: the
    /// processor is appended and takes the last index, so with 3 entries it becomes id 3. Any other
    /// id is placed at that slot. The list is then re-sorted, and a manager that is already inited
    /// initializes the processor at once.
    /// </summary>
    public void AddProcessor(IBlockProcessor Processor)
    {
        if (Processor == null)
            return;
        
        if (this.Processors == null)
        {
            this.Processors = new List<IBlockProcessor>();
        }

        if (this.Processors.Contains(Processor))
        {
            Debug.LogError("Processor Already existing:" + Processor.name);
            return;
        }
        Debug.Log(this.name + " : Adding Processor '" + Processor + "'");

        lock (this.Processors)
        {
            if (this.ProcessorsById == null)
            {
                this.ProcessorsById = new FList<IBlockProcessor>(10);
            }
            else if (this.Processors.Count != this.ProcessorsById.Count)
            {
                this.ProcessorsById.Clear();
                for (int i = 0; i < this.Processors.Count; i++)
                {
                    this.SetProcessorId(this.Processors[i]);
                }
            }

            if (Processor.UniqueId == 255)
            {
                ProcessorsById.Add(Processor);
                Processor.UniqueId = (byte)(ProcessorsById.Count - 1);
            }
            else
            {
                this.SetProcessorId(Processor);
            }

            this.Processors.Add(Processor);
            this.Processors.Sort(ProcessorsComparer);
            if (this.isInited)
            {
                Processor.OnInitManager(this);
                Processor.OnInitSeed(this.Informations.IntSeed);
            }
        }
    }

    /// <summary>
    /// Pads the table with nulls until the id's index exists, then overwrites that slot. Example:
    /// id 5 in a table of 2 adds four nulls and then sets slot 5.
    /// </summary>
    private void SetProcessorId(IBlockProcessor Processor)
    {
        while (this.ProcessorsById.Count <= Processor.UniqueId)
        {
            this.ProcessorsById.Add(null);
        }
        this.ProcessorsById.array[Processor.UniqueId] = Processor;
    }

    /// <summary>
    /// Clears the processor's id slot, leaving null so other ids stay valid, and removes it from
    /// the list; OnStop is called after the lock is released.
    /// </summary>
    public void RemoveProcessor(IBlockProcessor Processor)
    {
        if (this.Processors == null)
        {
            return;
        }
        Debug.Log("[TerrainManager]" + this.name + " : Removing Processor '" + Processor + "'");

        lock (this.Processors)
        {
            if (ProcessorsById == null || ProcessorsById.array == null)
            {
                ProcessorsById = new FList<IBlockProcessor>(10);
            }

            if (Processor.UniqueId < ProcessorsById.Count)
                ProcessorsById.array[Processor.UniqueId] = null;
            
            if (this.Processors.Remove(Processor))
            {
                this.Processors.Remove(Processor);
            }
        }
        Processor.OnStop();
    }

    /// <summary>
    /// Matches the exact type only, so subclasses of T are not returned. The first pass counts
    /// matches to size the array and the second pass fills it.
    /// </summary>
    public T[] GetProcessors<T>() where T : IBlockProcessor
    {
        int count = 0;

        for (int i = 0; i < this.Processors.Count; i++)
        {
            if (this.Processors[i].GetType() == typeof(T))
            {
                count++;
            }
        }

        T[] items = new T[count];
        count = 0;

        foreach (IBlockProcessor item in this.Processors)
        {
            if (item.GetType() == typeof(T))
            {
                items[count] = item as T;
                count++;
            }
        }

        return items;
    }

    /// <summary>
    /// Returns the first exact type match in priority order, or null.
    /// </summary>
    public T GetProcessor<T>() where T : IBlockProcessor
    {
        for (int i = 0; i < this.Processors.Count; i++)
        {
            if (this.Processors[i].GetType() == typeof(T))
            {
                return this.Processors[i] as T;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares names without regard to case and returns the first match in priority order.
    /// </summary>
    public IBlockProcessor GetProcessor(string Name)
    {
        for (int i = 0; i < this.Processors.Count; i++)
        {
            if (this.Processors[i].name.ToLower() == Name.ToLower())
            {
                return this.Processors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Sorts ascending by Priority; equal priorities return 0, and List.Sort does not keep their
    /// previous order.
    /// </summary>
    public static int ProcessorsComparer(IBlockProcessor a, IBlockProcessor b)
    {
        if (a.Priority > b.Priority)
            return 1;
        else if (a.Priority < b.Priority)
            return -1;

        return 0;
    }

    /// <summary>
    /// Largest per-axis difference between the two chunk positions. Example: chunks (2,0,5) and
    /// (4,1,1) give max(2,1,4) = 4.
    /// </summary>
    public int GetChunkDistance(Vector3 Origin, Vector3 Position)
    {
        VectorI3 cpos = this.Informations.GetChunkGlobalPosition(Origin);
        VectorI3 cpos2 = this.Informations.GetChunkGlobalPosition(Position);

        return Max(Distance(cpos.x, cpos2.x), Distance(cpos.y, cpos2.y), Distance(cpos.z, cpos2.z)); ;
    }

    public static int Max(int a, int b, int c)
    {
        if (b > a)
            a = b;
        if (c > a)
            a = c;
        return a;
    }

    public static int Distance(int a, int b)
    {
        if (a > b)
            return a - b;
        return b - a;

    }

    /// <summary>
    /// Returns null when the container's block is not a TerrainBlock.
    /// </summary>
    public virtual TerrainBlock GetBlockFromWorldPosition(Vector3 WorldPosition)
    {

        VectorI3 pos = Informations.GetBlockFromWorldPosition(WorldPosition);

        return Container.GetBlock(pos) as TerrainBlock;
    }

    /// <summary>
    /// Looks the block up by the x and y of its block position only.
    /// </summary>
    public virtual TerrainBlock GetBlockXYFromWorldPosition(Vector3 WorldPosition)
    {
        ITerrainBlock bl = null;
        VectorI3 pos = Informations.GetBlockFromWorldPosition(WorldPosition);
        Container.GetBlockXY(pos.x, pos.y, out bl);
        return bl as TerrainBlock;
    }

    /// <summary>
    /// Adding ignores objects already listed; removing notifies processors only when the object was
    /// actually in the list. Each processor receives SetObject with the same flag.
    /// </summary>
    public void SetTerrainObject(TerrainObject TObject, bool Add)
    {
        if (Add)
        {
            if (this.TerrainObjects.Contains(TObject))
                return;
            this.TerrainObjects.Add(TObject);
            foreach (IBlockProcessor proc in Processors)
            {
                proc.SetObject(TObject, true);
            }

        }
        else
        {
            if (this.TerrainObjects.Remove(TObject))
            {
                foreach (IBlockProcessor proc in Processors)
                {
                    proc.SetObject(TObject, false);
                }

            }
        }
    }
}
