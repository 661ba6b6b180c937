/*
 * Draws an in-game debug overlay for the terrain engine. As a block processor it sets fog from the
 * world range when the manager starts, draws progress bars, and shows a status bar of pool and
 * timing counters. It also draws a toggleable, draggable console window with tabs. Init lazily
 * creates the tables, profiler and timeline, either at OnStart when Record is set or on the first
 * console draw. Refresh fills the Stats and Pools tables for the thread chosen by ThreadId.
 * Threads report timings through OnStat, which is subscribed in Init and feeds the profiler and
 * timeline only while Record is true.
 */
using TerrainEngine;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[AddComponentMenu("TerrainEngine/Processors/Debug GUI")]
public class DebugGUIProcessor : IBlockProcessor
{
    /// <summary>
    /// Set in Start and cleared in OnDisable, so it is null before Start runs and after the
    /// component is disabled.
    /// </summary>
    public static DebugGUIProcessor Instance;
    /// <summary>
    /// Static, so the H key toggle in OnUpdate applies to every instance; the progress bars and
    /// demo box are drawn regardless.
    /// </summary>
    public static bool DrawGUI = true;
    public bool DrawDebugConsole=false;
    public bool DrawDebugLog = true;
    public bool DrawDebugBar = true;
    public bool IsDemo = true;
    public bool AutoFogDistanceCalculation = true;
    /// <summary>
    /// GUI.Window returns the rectangle after dragging and OnGUI stores it back here, so the window
    /// keeps its dragged position.
    /// </summary>
    public Rect WindowPosition = new Rect(200, 100, 1000, 800);
    /// <summary>
    /// Milliseconds measured by the stopwatch around the last collection forced with the G key,
    /// shown in the status bar.
    /// </summary>
    public long LastGCTime = 0;
    /// <summary>
    /// Gen-0 collection count captured in OnStart; the status bar shows the difference from the
    /// current count.
    /// </summary>
    int StartCollection;

	/// <summary>
	/// Displays a detail selecter for testing purpose
	/// </summary>
	public DetailSelecterGUI OptionsGUI;

	/// <summary>
	/// If True the processor will record informations
	/// </summary>
	public bool Record = false;

    /// <summary>
    /// When true, OnAllTerrainLoaded clears Record, so OnStat stops feeding the profiler and
    /// timeline once the terrain is loaded.
    /// </summary>
    public bool StopWhenTerrainloaded=false;
    

    /// <summary>
    /// Records detailed informations about array sizes collided or resized by the engine
    /// </summary>
    [Tooltip("Records detailed informations about array sizes collided or resized by the engine")]
    public bool RecordArrayStats = false;

    /// <summary>
    /// When debug console open some other scripts could be disabled
    /// </summary>
    public MonoBehaviour[] DisableDebugOpen;

    #region GUI
    /// <summary>
    /// Index of the tab being shown; clicking the Refresh or record entries does not change it.
    /// </summary>
    public int MenuId = 0;
	/// <summary>
	/// DrawDebugWindow matches entries both by name and by index (7 for recording), so the order
	/// set in Start must be kept.
	/// </summary>
	public string[] Menus;


	/// <summary>
	/// 0 selects the fast thread, 1 the Unity thread, and 2 and above worker thread ThreadId-2; the
	/// arrows keep it within 0 to ThreadsLenght-1.
	/// </summary>
	public int ThreadId = 0;

    public DataTableGUI Stats;
	public DataTableGUI Pools;
    public DataTableGUI ArrayStatsGUI;
    /// <summary>
    /// Created in OnInitManager only when RecordArrayStats is set, but Init replaces it with a new
    /// container whenever it runs.
    /// </summary>
    public ArrayStatsContainer ArrayStats;
	public DataTableGUI LOD;
	public ProfilerGUI Profiler;
	public TimeLineGUI TimeLine;
	#endregion



	/// <summary>
	/// Reused for the status bar text; its length is reset to zero before each rebuild.
	/// </summary>
	private StringBuilder Builder = new StringBuilder();

	/// <summary>
	/// Worker thread count plus two, one for the fast thread and one for the Unity thread; set in
	/// Init.
	/// </summary>
	int ThreadsLenght = 0;

	void Start()
	{

		// Index 5 (Refresh) and index 7 (recording toggle) are actions rather than tabs; the other
		// indices are matched to draw calls in DrawDebugWindow.
		Menus = new string[] { "Logs","Pool", "Stats", "TimeLine", "Profiler", "Refresh", "LOD", "Start Record", "Options", "ArrayStats" };
        // Can be null when no such component exists in the scene; the Options tab checks for this
        // before drawing.
        OptionsGUI = FindObjectOfType<DetailSelecterGUI> ();
		Instance = this;
    }
	private void OnDisable()
	{
		Instance = null;
	}
	public override void OnInitManager (TerrainManager Manager)
	{
		base.OnInitManager (Manager);
		if (RecordArrayStats) {
			ArrayStats = new ArrayStatsContainer ();
		} else {
			ArrayStats=null;
		}

		//Adjust terrain fog to have the farest visual near the world rendering distance
		if (AutoFogDistanceCalculation) {
			// Fog end is the larger block size times (MaxRange.x + 1); for example, a block size
			// of 32 and MaxRange.x of 7 give 256.
			RenderSettings.fogEndDistance = Mathf.Max (Manager.Informations.BlockSizeX, Manager.Informations.BlockSizeZ) * (Manager.Informations.MaxRange.x + 1f);
			// Pulls the end in by 1%, so 256 becomes 253.44.
			RenderSettings.fogEndDistance -= RenderSettings.fogEndDistance * 0.01f;
			// Fog starts at 90% of the end distance: 253.44 - 25.344 = 228.096.
			RenderSettings.fogStartDistance = RenderSettings.fogEndDistance - RenderSettings.fogEndDistance / 10;
		}
	}
	public override void OnStart ()
	{
		StartCollection = System.GC.CollectionCount (0);
		// Initialising here creates the tables and the OnStat subscription before recording
		// threads begin reporting.
		if (Record) {
			Init ();
		}
	}
	public override void OnAllTerrainLoaded ()
	{
		if (StopWhenTerrainloaded) {
			Record = false;
		}
	}
	private void DrawProgress()
	{
        // Nothing is drawn until the progress system, the manager and its sub-progress all exist.
        if (TerrainEngine.ProgressSystem.Instance == null || TerrainManager.Instance == null || TerrainManager.Instance.SubProgress == null)
        {
			return;
		}

		// Only a TransvoxelManager has the LOD bar; it is drawn before the global bar, which
		// covers the same bottom edge at a height of 22.
		if (TerrainManager.Instance is TransvoxelManager) {
			(TerrainManager.Instance as TransvoxelManager).LODProgress.DrawBar (new Rect (0, Screen.height - 20, Screen.width, 20), Color.green,false);
		}
		TerrainEngine.ProgressSystem.Instance.DrawBar (new Rect (0, Screen.height - 22, Screen.width, 22), Color.blue);
		// The sub-progress bar is stacked 22 pixels above the global bar.
		TerrainManager.Instance.SubProgress.DrawBar (new Rect (0, Screen.height - 44, Screen.width, 22), Color.green, false);
	}
	void OnGUI()
	{
		
		DrawProgress ();
		

        if (IsDemo)
            GUI.Box(new Rect((Screen.width / 2) - 150, Screen.height - 120, 300, 30), "TerrainEngine : DEMO");
        // Only the progress bars and demo box survive hiding with the H key.
        if (!DrawGUI)
            return;
        // The status bar and console read the manager's containers, so both wait until the manager
        // reports isInited.
        if (!DrawDebugLog || TerrainManager.Instance == null || !TerrainManager.Instance.isInited)
            return;
        
        // A lower depth draws this GUI in front of OnGUI code with a higher depth.
        GUI.depth = -1;
		
        // The status text is built only on Repaint events, so layout and input passes skip the
        // string work.
        if (Event.current.type == EventType.Repaint && DrawDebugBar)
        {
            GUI.Box(new Rect(0, 0, Screen.width, 22), string.Empty);
            Builder.Length = 0;
            Builder.Append("[TerrainEngine] ");
            Builder.Append("[Blocks: ");
            Builder.Append(TerrainManager.Instance.Container.TerrainPool.CreatedObject);
            Builder.Append("][TData: ");
            Builder.Append(TerrainManager.Instance.Informations.TerrainDatasPool.CreatedObject);
            Builder.Append("][Voxels: ");
            // Voxel count is blocks times VoxelsPerAxis cubed; the first factor is cast to long so
            // the product does not overflow int, e.g. 1000 blocks at 32 per axis gives 32,768,000.
            Builder.Append((long)TerrainManager.Instance.Container.TerrainPool.CreatedObject * (long)TerrainManager.Instance.Informations.VoxelsPerAxis * TerrainManager.Instance.Informations.VoxelsPerAxis * TerrainManager.Instance.Informations.VoxelsPerAxis);
            Builder.Append("][Chunks: ");
            Builder.Append(GameObjectPool.GetCreated (TerrainManager.Instance.Container.ChunkPool));
            Builder.Append("][Gc.Col: ");
            // Gen-0 collections since OnStart.
            Builder.Append(System.GC.CollectionCount (0) - StartCollection);
            Builder.Append("][GC.Time:");
            Builder.Append(LastGCTime);
            Builder.Append("][Render:");
            Builder.Append(ActionProcessor.Instance.RenderTime.ToString("00"));
            Builder.Append("][Update:");
            Builder.Append(ActionProcessor.Instance.UpdateTime.ToString("00"));
			Builder.Append ("][LoadT:");
			Builder.Append (TerrainManager.Instance.LoadingTime.ToString ("00"));
            Builder.Append("][LOD:");
            Builder.Append(GameObjectProcessor.GetStats ());
            Builder.Append("]");
			if (ITerrainCameraHandler.Instance.HasCamera) {
				Builder.Append (ITerrainCameraHandler.Instance.GetMainCameraTObject ().Position.ToString ());
			}
			GUI.Label(new Rect(0, 0, Screen.width, 22), Builder.ToString ());
        }

		// Toggle returns the new state, so comparing it with the stored flag detects the click
		// once; the listed scripts are then switched only on the change, not every frame.
		bool Toggled = GUI.Toggle (new Rect (Screen.width-150, 0, 150, 20), DrawDebugConsole, "Debug Console");
		if (Toggled != DrawDebugConsole) {
			DrawDebugConsole = Toggled;
			if (DrawDebugConsole) {

				// Scripts in DisableDebugOpen are disabled while the console is open and
				// re-enabled when it closes; null entries are skipped.
				if (DisableDebugOpen != null) {
					for (int i = 0; i < DisableDebugOpen.Length; i++) {
						if (DisableDebugOpen [i] != null) {
							DisableDebugOpen [i].enabled = false;
						}
					}
				}
			} else {
				if (DisableDebugOpen != null) {
					for (int i = 0; i < DisableDebugOpen.Length; i++) {
						if (DisableDebugOpen [i] != null) {
							DisableDebugOpen [i].enabled = true;
						}
					}
				}
			}
		}

		if (DrawDebugConsole) {
			// A fixed window id keeps the window identity stable across frames.
			WindowPosition=GUI.Window (-51874053, WindowPosition, DrawDebugWindow, "Debug Console");
		}

    }
    public void DrawDebugWindow(int Id)
    {
		// The label of entry 7 reflects the current recording state on every draw.
		Menus [7] = Record?"Stop Record":"Start Record";
			
        // SelectionGrid returns MenuId unless a different entry is clicked, so Name normally names
        // the current tab.
        int Menu = GUI.SelectionGrid(new Rect(0, 20, WindowPosition.width, 20), MenuId, Menus, Menus.Length);
        string Name = Menus[Menu];

        Rect GUIPosition = new Rect(2, 42, WindowPosition.width - 4, WindowPosition.height - 24); 
        // Init returns at once after its first run, so calling it every draw only guarantees that
        // the tables exist.
        Init ();
        if (Name == "Refresh")
        {
            Refresh();
            // Returning here skips both the tab drawing and DragWindow for that event.
            return;
        }
        else if (Menu == 7)
        {
            Record = !Record;
            // OnUpdate also forces EnableStats on each frame while Record is true.
            ThreadManager.EnableStats = Record;
        }else
        {
            MenuId = Menu;
        }

		//Draw Informations
        if (Name == Menus [0]) {
			DrawLogs (GUIPosition);
		}
        else if (Name == Menus[1])
        {
            DrawPool(GUIPosition);
        }
        else if (Name == Menus [2]) {
			DrawStats (GUIPosition);
		}else if (Name == Menus [3]) {
			TimeLine.OnGUI (WindowPosition, GUIPosition);
		}else if (Name == Menus [4]) {
			Profiler.OnGUI (WindowPosition, GUIPosition);
		}else if(Name==Menus[6]){
			DrawLOD (GUIPosition);
		}else if(Name==Menus[8])
        {
			if (OptionsGUI != null) {
				OptionsGUI.DrawOptions (new Rect (0, GUIPosition.y, GUIPosition.width / 2, GUIPosition.height), new Rect (GUIPosition.width / 2, GUIPosition.y, GUIPosition.width / 2, GUIPosition.height));
			}
        }else if(Name == Menus [9])
        {
            // This table is filled only by RefreshArrayStats, which runs through Refresh.
            ArrayStatsGUI.OnGUI (WindowPosition, GUIPosition);
        }

        // Called last, so the controls above get the clicks and the rest of the window acts as the
        // drag area.
        GUI.DragWindow();
    }
    public void DrawPool(Rect Position)
    {
        // The back arrow appears only when ThreadId is above 0; Refresh then rebuilds both tables
        // for the new thread.
        if (ThreadId > 0)
        {
            if (GUI.Button(new Rect(Position.x, Position.y, 50, 20), "<-"))
            {
                ThreadId--;
                Refresh();
            }
        }
        if (ThreadId == 0)
        {
			GUI.Label(new Rect(Position.x + 50, Position.y, 200, 20), "FastThread:0/" + ThreadsLenght);
        }
        else if (ThreadId == 1)
        {
			GUI.Label(new Rect(Position.x + 50, Position.y, 200, 20), "UnityThread:1/" + ThreadsLenght);
        }
        else
        {
			// Worker indices are offset by two; for example, ThreadId 3 shows WorkerThread:1.
			GUI.Label(new Rect(Position.x + 50, Position.y, 200, 20), "WorkerThread:" + (ThreadId - 2) + "/" + ThreadsLenght);
        }
        // The forward arrow stops at ThreadsLenght-1, the last worker thread.
        if (ThreadId < ThreadsLenght - 1)
        {
            if (GUI.Button(new Rect(Position.x + 200, Position.y, 50, 20), "->"))
            {
                ThreadId++;
                Refresh();
            }
        }
        // The table is shifted down by one 20-pixel row, below the thread selector.
        Position.y = Position.y + 20;
        Position.height = Position.height - 20;
        Pools.OnGUI(WindowPosition, Position);
    }
    /// <summary>
    /// Uses the same selector as DrawPool; Refresh refills both tables, so changing thread in
    /// either tab updates both.
    /// </summary>
    public void DrawStats(Rect Position)
    {
        if (ThreadId > 0)
        {
            if (GUI.Button(new Rect(Position.x, Position.y, 50, 20), "<-"))
            {
                ThreadId--;
                Refresh();
            }
        }
        if (ThreadId == 0)
        {
            GUI.Label(new Rect(Position.x+50, Position.y, 200, 20), "FastThread:0/" + ThreadsLenght);
        }else if (ThreadId == 1)
        {
            GUI.Label(new Rect(Position.x+50, Position.y, 200, 20), "UnityThread:1/" + ThreadsLenght);
        }else
        {
            GUI.Label(new Rect(Position.x+50, Position.y, 200, 20), "WorkerThread:" + (ThreadId-2) + "/" + ThreadsLenght);
        }
        if (ThreadId < ThreadsLenght-1)
        {
            if (GUI.Button(new Rect(Position.x + 200, Position.y, 50, 20), "->"))
            {
                ThreadId++;
                Refresh();
            }
        }
        Position.y = Position.y + 20;
        Position.height = Position.height - 20;
        Stats.OnGUI(WindowPosition,Position);
    }
	public void DrawLOD(Rect Position)
	{
		// The table is rebuilt only on Repaint so that the other GUI events reuse the same rows.
		if (Event.current.type == EventType.Repaint) {


			LOD.Clear (false);
			// Without the cell system the table stays empty after clearing.
			if (GameObjectProcessor.UseCellSystem) {
				for (int i = 0; i < GameObjectProcessor.Cells.Count; i++) {
					GameObjectClientDatas Datas = GameObjectProcessor.Cells.array [i];
                    int Size = Datas.CellSize;

                    for (int j = 0; j < Datas.Cells.Count; j++) {
						int Row = LOD.GetNewRawId ();
						// World cell coordinate is block position times cell size plus local cell;
						// for example, x 2, size 16 and local 5 give 37.
						int X = Datas.Position.x * Size + Datas.Cells.array [j].x;
						int Z = Datas.Position.z * Size + Datas.Cells.array [j].z;
						// Columns are addressed by index here, in the order added in Init: X, Y,
						// WaitTime, Objects.
						LOD.AddValue<long> (Row, 0, X);
						LOD.AddValue<long> (Row, 1, Z);
						LOD.AddValue<float> (Row, 2, Datas.Cells.array [j].LastWaitTime);
						LOD.AddValue<int> (Row, 3, Datas.Cells.array [j].Objects.Count);
					}
				}
				LOD.Order ();
			}
		}
		// There is no selector row on this tab, but the same 20-pixel offset is kept.
		Position.y = Position.y + 20;
		Position.height = Position.height - 20;
		LOD.OnGUI (WindowPosition, Position);
	}
	public void DrawLogs(Rect Position)
	{
		// The area is split in half, with the client builder on the left and the server generator
		// on the right.
		Position.width = Position.width / 2;
		GUI.Box (new Rect (Position.x, Position.y, Position.width, Position.height-Position.y), "Client");
		GUI.Box (new Rect (Position.x+ Position.width, Position.y, Position.width, Position.height-Position.y), "Server");
		// Each label is 20 pixels high, and y advances after every label.
		Position.height = 20;

		GUI.Label (Position, "Actions=" + TerrainManager.Instance.Builder.Actions.Count);
		Position.y = Position.y + 20;
		GUI.Label (Position, "IsGenerating=" + TerrainManager.Instance.Builder.BlockBuilder.IsGenerating);
		Position.y = Position.y + 20;
		if (TerrainManager.Instance.Builder.BlockBuilder.IsGenerating) {
			GUI.Label (Position, "Step=" + TerrainManager.Instance.Builder.BlockBuilder.Step);
			Position.y = Position.y + 20;
			GUI.Label (Position, "Position=" + TerrainManager.Instance.Builder.BlockBuilder.CurrentAction.LocalPosition);
			Position.y = Position.y + 20;
			GUI.Label (Position, "Removing=" + TerrainManager.Instance.Builder.BlockBuilder.CurrentAction.Remove);
			Position.y = Position.y + 20;
			GUI.Label (Position, "ChunksToGenerate=" + TerrainManager.Instance.Builder.BlockBuilder.ChunksToGenerate);
			Position.y = Position.y + 20;
			GUI.Label (Position, "GeneratedCount=" + TerrainManager.Instance.Builder.BlockBuilder.TotalGeneratedCount);
			Position.y = Position.y + 20;
			GUI.Label (Position, "GeneratedChunks=" + TerrainManager.Instance.Builder.BlockBuilder.GeneratedChunks.Count);
			Position.y = Position.y + 20;
			GUI.Label (Position, "GeneratingChunkId=" + TerrainManager.Instance.Builder.BlockBuilder.GeneratingChunkId);
			Position.y = Position.y + 20;
			GUI.Label (Position, "AroundChunks=" + TerrainManager.Instance.Builder.BlockBuilder.AroundChunksToGenerate.Count);
			Position.y = Position.y + 20;
			GUI.Label (Position, "BuildPosition=" + TerrainManager.Instance.Builder.BlockBuilder.BuildPosition);
			Position.y = Position.y + 20;
		}
		// Works are listed from last to first.
		for (int i = ThreadManager.WorkingState.Works.Count - 1; i >= 0; i--) {
			GUI.Label (Position, ThreadManager.WorkingState.Works.array [i].Name + "=" + ThreadManager.WorkingState.Works.array [i].State);
			Position.y = Position.y + 20;
		}

		// The right column restarts at y 42, the top used by DrawDebugWindow for tab content.
		Position.y = 42;
		Position.x += Position.width;


		// The server column is drawn only when a server exists.
		if (TerrainManager.Instance.Server != null) {
			GUI.Label (Position, "IsGenerating=" + TerrainManager.Instance.Server.WorldGenerator.IsGenerating);
			Position.y = Position.y + 20;
			if (TerrainManager.Instance.Server.WorldGenerator.IsGenerating) {
				
				GUI.Label (Position, "Generating Blocks:" + TerrainManager.Instance.Server.WorldGenerator.GetGeneratingBlocksCount());
				Position.y = Position.y + 20;
				GUI.Label (Position, "Position:" + TerrainManager.Instance.Server.WorldGenerator.GeneratingBlock.Block.LocalPosition);
				Position.y = Position.y + 20;
				GUI.Label (Position, "Generated Chunks:" + TerrainManager.Instance.Server.WorldGenerator.GetGeneratedChunks());
				Position.y = Position.y + 20;
				GUI.Label (Position, "Total Chunks To Generate:" + TerrainManager.Instance.Server.WorldGenerator.GetTotalChunksToGenerate());
				Position.y = Position.y + 20;
				string Last = TerrainManager.Instance.Server.WorldGenerator.ToString ();
				// The generator text may span several lines, so its height is measured before
				// drawing and the next y is moved past it.
				Position.height = GUI.skin.label.CalcHeight (new GUIContent (Last), Position.width);
				GUI.Label (Position, Last);
				Position.y = Position.y + Position.height;
			}else
			{
				GUI.Label (Position, "Threads:" + ThreadManager.Instance.Threads.Length);
				// Advancing by 40 leaves one blank row below the thread count.
				Position.y = Position.y + 40;
				for (int i = 0; i < ThreadManager.Instance.Threads.Length; i++) {
					GUI.Label (Position, "Thread " + i + " :" + ThreadManager.Instance.Threads [i].LastAction);
					Position.y = Position.y + 20;
				}
			}
		}
	}
	/// <summary>
	/// Refreshes stats GUI opened
	/// </summary>
	public void Refresh()
    {
        // Reads ArrayStats, which Init creates, so this must run after Init.
        RefreshArrayStats();

        int Value = ThreadId;
		Stats.Clear (false);
		Pools.Clear (false);
		// Thread 0 shows the fast thread, and 1 shows the Unity thread plus the shared PoolManager
		// and GameObject pools. Other values show worker thread Value-2.
		if (Value == 0) {
			RefreshStat (ThreadManager.Instance.FastThread , Stats);
			RefreshStat (ThreadManager.Instance.FastThread.Pool, Pools);

		} else if (Value == 1) {
			RefreshStat (ActionProcessor.Instance.UnityThread , Stats);
			RefreshStat (ActionProcessor.Instance.UnityThread.Pool, Pools);
			RefreshStat (TerrainEngine.PoolManager.Pool, Pools);
			// GameObject pool rows are added even when Created is zero, unlike RefreshStat for
			// PoolManager.
			GameObjectPool.GetStats (delegate(string Name, int Created, int Enqueue, int Dequeue, int Deleted) {
				int Id=Pools.GetNewRawId();
				Pools.AddValue<string>(Id,"Name",Name);
				Pools.AddValue<int>(Id,"Created",Created);
				Pools.AddValue<int>(Id,"Enqueue",Enqueue);
				Pools.AddValue<int>(Id,"Dequeue",Dequeue);
				Pools.AddValue<int>(Id,"Deleted",Deleted);
				});
			// Sorting runs again after the GameObject rows are appended.
			Pools.Order();

		} else {
			RefreshStat (ThreadManager.Instance.Threads [Value - 2] , Stats);
			RefreshStat (ThreadManager.Instance.Threads [Value - 2].Pool, Pools);
		}
		
	}
    /// <summary>
    /// Manage inputs and update profiler
    /// </summary>
    public override void OnUpdate()
    {
        if (Input.GetKeyDown(KeyCode.H))
            DrawGUI = !DrawGUI;

		if (Profiler != null) {
			Profiler.Update ();
		}

		// Keeps thread stats enabled every frame while recording.
		if (Record) {
			ThreadManager.EnableStats = true;
		}
		// G forces a full collection and records how long it took.
		if (Input.GetKeyDown(KeyCode.G))
        {
            System.Diagnostics.Stopwatch Watch = new System.Diagnostics.Stopwatch();
            Watch.Start();
            System.GC.Collect();
            Watch.Stop();
            LastGCTime = Watch.ElapsedMilliseconds;
        }
    }

    /// <summary>
    /// Initializes the defugger on first call
    /// </summary>
    public void Init()
    {
        // Stats being non-null marks initialisation as done, so the OnStat subscription below
        // happens only once.
        if (Stats != null)
            return;
		ThreadsLenght = ThreadManager.Instance.Threads.Length + 2;
		Profiler = new ProfilerGUI ();
		TimeLine = new TimeLineGUI ();

		//Record array informations
        ArrayStats = new ArrayStatsContainer();
        ArrayStatsGUI = new DataTableGUI();
        ArrayStatsGUI.AddColumn<string>("Type", 40);
        ArrayStatsGUI.AddColumn<int>("Lenght", 30);
        ArrayStatsGUI.AddColumn<int>("Count", 30);


        Stats = new DataTableGUI();
		Stats.AddColumn<string> ("Name", 4);
		Stats.AddColumn<long> ("Time", 1);
		Stats.AddColumn<long> ("Count", 1);
		Stats.AddColumn<long> ("MaxTime", 1);
		Stats.AddColumn<long> ("LastTime", 1);
		Pools = new DataTableGUI();
		Pools.AddColumn<string> ("Name", 4);
		Pools.AddColumn<int> ("Created", 1);
		Pools.AddColumn<int> ("Enqueue", 1);
		Pools.AddColumn<int> ("Dequeue", 1);
		Pools.AddColumn<int> ("Deleted", 1);

		// Timeline lines are added in ThreadId order: fast thread, Unity thread, then workers.
		for (int i = 0; i < ThreadsLenght; i++) {
			if (i == 0) {
				TimeLine.AddLine ("FastThread");
			} else if (i == 1) {
				TimeLine.AddLine ("UnityThread");
			} else {
				TimeLine.AddLine ("WorkerThread" + (i - 2));
			}
		}

		//LOD
		LOD = new DataTableGUI ();
		LOD.AddColumn<long> ("X", 20);
		LOD.AddColumn<long> ("Y", 20);
		LOD.AddColumn<float> ("WaitTime", 30);
		LOD.AddColumn<int> ("Objects", 25);


		ThreadManager.Instance.OnStat += OnStat;
    }

	/// <summary>
	/// From threads to monothread stat tracker
	/// </summary>
	/// <param name="ThreadId">Thread Id</param>
	/// <param name="Name">Debug name</param>
	/// <param name="Duration">Duration.</param>
	public void OnStat(int ThreadId,string Name, long Duration,bool IsMain)
	{
		// Reports are dropped entirely while not recording.
		if (!Record) {
			return;
		}
		float DurationMS = Duration / 1000f;
		// Start is the seconds since ThreadManager.StartTime minus Duration/1000; for example,
		// 12,000 ms elapsed and a Duration of 5000 give 12 - 5 = 7.
		float DurationStart = (float)(System.DateTime.UtcNow - ThreadManager.Instance.StartTime).TotalMilliseconds*0.001f - DurationMS;
		Profiler.AddAction (ThreadId, Name);
		// The timeline line index is ThreadId + 2, while the profiler gets ThreadId unchanged. The
		// last argument is 0 for main and 1 otherwise.
		TimeLine.AddObject (ThreadId + 2, Name, DurationStart, DurationMS, (byte)(IsMain?0:1));
	}
    /// <summary>
    /// Refreshes array stat records
    /// </summary>
    public void RefreshArrayStats()
    {
        ArrayStatsGUI.Clear(false);
        int i = 0;
        int TotalCount = 0;
        // Rows are added from last to first, and Order sorts them afterwards.
        for (i = ArrayStats.Stats.Count - 1; i >= 0; i--)
        {
            int Row = ArrayStatsGUI.GetNewRawId();
            ArrayStatsGUI.AddValue<string>(Row, 0, ArrayStats.Stats.array[i].Type);
            ArrayStatsGUI.AddValue<int>(Row, 1, ArrayStats.Stats.array[i].Lenght);
            ArrayStatsGUI.AddValue<int>(Row, 2, ArrayStats.Stats.array[i].Count);
            TotalCount += ArrayStats.Stats.array[i].Count;
        }
        // A TOTAL row with length 0 holds the sum of all counts.
        int Row2 = ArrayStatsGUI.GetNewRawId();
        ArrayStatsGUI.AddValue<string>(Row2, 0, "TOTAL");
        ArrayStatsGUI.AddValue<int>(Row2, 1, 0);
        ArrayStatsGUI.AddValue<int>(Row2, 2, TotalCount);
        ArrayStatsGUI.Order();
    }

    /// <summary>
    /// Adds one row per action stat reported by the thread, then sorts the table.
    /// </summary>
    public void RefreshStat(ActionThread Thread, DataTableGUI Table)
    {
        Thread.GetStats(delegate (ActionStats Action)
        {
            int Id =Table.GetNewRawId();
            Table.AddValue<string>(Id,"Name",Action.ActionName);
            Table.AddValue<long>(Id,"Time",Action.TotalMSTime);
            Table.AddValue<long>(Id, "Count", Action.ExecutionCount);
            Table.AddValue<long>(Id, "MaxTime", Action.MaxTime);
            Table.AddValue<long>(Id, "LastTime", Action.LastMSTime);
        });
        Table.Order();
    }

    public void RefreshStat(PoolManager Pool, DataTableGUI Table)
    {
        Pool.GetStats(delegate (string Name, int Created, int Enqueue, int Dequeue, int Deleted) {
            // Pools that never created an object produce no row.
            if (Created == 0)
                return;
            int Id = Table.GetNewRawId();
            Table.AddValue<string>(Id, "Name", Name);
            Table.AddValue<int>(Id, "Created", Created);
            Table.AddValue<int>(Id, "Enqueue", Enqueue);
            Table.AddValue<int>(Id, "Dequeue", Dequeue);
            Table.AddValue<int>(Id, "Deleted", Deleted);
        });
        Table.Order();
    }
}
