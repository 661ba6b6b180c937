using System;
using UnityEngine;
using TerrainEngine;

/// <summary>
/// Scene component that starts the terrain engine's threads: on Awake it creates the
/// ThreadManager (TManager, its workers and fast thread) and the Unity thread, then sets Started.
/// Its Update runs one pass of the Unity thread's actions each frame, and starts the workers again
/// if something stopped them (a TerrainManager shutting down). The static Add calls are the entry
/// points for queuing work.
/// </summary>
public class ActionProcessor : MonoBehaviour
{
    public static ActionProcessor Instance;
    public static ThreadManager TManager;
    public static ActionThread Unity;
    public static bool Started;

    public int ThreadCount = 0;
    public float UnityMaxActionTime = 8f;

    public ActionThread UnityThread;
    public float RenderTime;
    public float UpdateTime;

    private static int MainThreadId;

    void Awake()
    {
        if (Started && Instance != null && Instance != this)
            return;
        Instance = this;
        MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        TManager = new ThreadManager();
        TManager.StartTime = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup);
        ThreadManager.IsEditor = Application.isEditor;
        UnityThread = Unity = new ActionThread(-1, UnityMaxActionTime, TManager);
        TManager.Start(ThreadCount);
        Started = true;
    }

    void Update()
    {
        if (Instance != this)
            return;
        if (!TManager.IsRunning)
            TManager.Start(ThreadCount);
        TManager.StartTime = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup);
        float Start = Time.realtimeSinceStartup;
        Unity.Update();
        UpdateTime = (Time.realtimeSinceStartup - Start) * 1000f;
        RenderTime = Time.unscaledDeltaTime * 1000f;
    }

    void OnDestroy()
    {
        if (Instance != this)
            return;
        Started = false;
        TManager.Stop();
        Instance = null;
    }

    public static IAction AddToUnity(IAction Action)
    {
        Unity.AddAction(Action);
        return Action;
    }

    /// <summary>
    /// Queues the action on one worker, the workers taking turns.
    /// </summary>
    public static IAction AddToThread(IAction Action)
    {
        TManager.AddAction(Action);
        return Action;
    }

    /// <summary>
    /// Queues the action on the fast queue, run by the fast thread and by idle workers.
    /// </summary>
    public static IAction AddToThreadFast(IAction Action)
    {
        TManager.AddFastAction(Action);
        return Action;
    }

    /// <summary>
    /// Queues the action on worker ThreadId (wrapped to the worker count) when OnThread is set,
    /// else on the Unity thread. MaxTime is the pass budget in ms that HasTime gives this action.
    /// </summary>
    public static IAction Add(IAction Action, int ThreadId, bool OnThread, int MaxTime)
    {
        Action.MaxTime = MaxTime;
        ActionThread Target = OnThread ? TManager.Threads[Math.Abs(ThreadId) % TManager.Threads.Length] : Unity;
        Target.AddAction(Action);
        return Action;
    }

    /// <summary>
    /// Sets the object's active state now when called on the main thread with Instant set,
    /// otherwise on the next Unity pass.
    /// </summary>
    public static void SetGameObjectState(GameObject Obj, bool Active, bool Instant)
    {
        if (Instant && System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadId)
        {
            if (Obj != null)
                Obj.SetActive(Active);
            return;
        }
        AddToUnity(new ExecuteAction("SetGameObjectState", delegate (ActionThread Thread)
        {
            if (Obj != null)
                Obj.SetActive(Active);
            return true;
        }));
    }
}
