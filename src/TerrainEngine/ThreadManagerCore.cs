using System;
using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// Owns the worker ActionThreads (ThreadId 0..n-1) and the FastThread (ThreadId n), which
    /// drains the shared fast queue that idle workers also help with. UnityTime is the Unity clock
    /// in seconds, copied here for the workers. WorkingState lets long jobs (LOD, fluid flow) take
    /// turns.
    /// </summary>
    public class ThreadManager
    {
        public delegate void StatDelegate(int ThreadId, string Name, long Duration, bool IsMain);

        /// <summary>
        /// Named jobs that must not run at the same time: CanStartWorking succeeds and marks the
        /// job only when no other job is marked; SetWorking(name, false) releases it.
        /// </summary>
        public class WorkingStates
        {
            public class Work
            {
                public string Name;
                public bool State;
            }

            public FList<Work> Works = new FList<Work>(4);

            private Work Get(string Name)
            {
                for (int i = 0; i < Works.Count; i++)
                {
                    if (Works.array[i].Name == Name)
                        return Works.array[i];
                }
                Work W = new Work();
                W.Name = Name;
                Works.Add(W);
                return W;
            }

            public void SetWorking(string Name, bool State)
            {
                lock (Works)
                    Get(Name).State = State;
            }

            public bool CanStartWorking(string Name)
            {
                lock (Works)
                {
                    for (int i = 0; i < Works.Count; i++)
                    {
                        if (Works.array[i].State && Works.array[i].Name != Name)
                            return false;
                    }
                    Get(Name).State = true;
                    return true;
                }
            }
        }

        public static ThreadManager Instance;
        public static float UnityTime;
        public static bool EnableStats;
        public static bool IsEditor;
        public static bool IsWebPlayer;
        public static WorkingStates WorkingState = new WorkingStates();

        public ActionThread[] Threads = new ActionThread[0];
        public ActionThread FastThread;
        public DateTime StartTime = DateTime.UtcNow;
        public event StatDelegate OnStat;

        private readonly Queue<IAction> FastActions = new Queue<IAction>();
        private int NextThread;

        public ThreadManager()
        {
            Instance = this;
            // A new game's jobs start with none marked working by the last game's threads.
            WorkingState = new WorkingStates();
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Starts Count workers (0: one per spare core, 1 to 4) and the fast thread. The threads
        /// are made on the first call and started again by a call after Stop; a running manager
        /// ignores the call.
        /// </summary>
        public void Start(int Count = 0)
        {
            if (IsRunning)
                return;
            if (FastThread == null)
            {
                if (Count <= 0)
                    Count = Math.Max(1, Math.Min(4, Environment.ProcessorCount - 1));
                Threads = new ActionThread[Count];
                for (int i = 0; i < Count; i++)
                    Threads[i] = new ActionThread(i, 15, this);
                FastThread = new ActionThread(Count, 15, this);
            }
            IsRunning = true;
            for (int i = 0; i < Threads.Length; i++)
                Threads[i].Start();
            FastThread.Start();
        }

        /// <summary>
        /// Stops every thread and drops all queued work.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
            for (int i = 0; i < Threads.Length; i++)
                Threads[i].Stop();
            if (FastThread != null)
                FastThread.Stop();
            lock (FastActions)
                FastActions.Clear();
        }

        /// <summary>
        /// Queues the action on the workers in turn.
        /// </summary>
        public void AddAction(IAction Action)
        {
            int i;
            lock (FastActions)
                i = NextThread++ % Threads.Length;
            Threads[i].AddAction(Action);
        }

        public void AddFastAction(IAction Action)
        {
            Action.Done = false;
            lock (FastActions)
                FastActions.Enqueue(Action);
        }

        public IAction TakeFastAction()
        {
            lock (FastActions)
                return FastActions.Count != 0 ? FastActions.Dequeue() : null;
        }

        public void ReportStat(int ThreadId, string Name, long Duration, bool IsMain)
        {
            StatDelegate Handler = OnStat;
            if (Handler != null)
                Handler(ThreadId, Name, Duration, IsMain);
        }
    }
}
