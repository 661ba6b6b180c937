using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TerrainEngine
{
    /// <summary>
    /// Runs queued actions in passes: each pass runs every queued action once and drops those that
    /// finish. Workers run their passes on their own system thread, then help with the shared fast
    /// queue while the pass still has time; the Unity thread (ThreadId -1) runs one pass per frame
    /// from ActionProcessor. HasTime tells an action whether the pass budget (MaxActionTime ms) is
    /// left. Time/RecordTime measure sections in microseconds for AddStats.
    /// </summary>
    public class ActionThread
    {
        public int ThreadId;
        public float MaxActionTime;
        public PoolManager Pool = new PoolManager();
        public string LastAction = string.Empty;
        public ThreadManager Manager;

        private readonly List<IAction> Actions = new List<IAction>();
        private readonly List<IAction> Incoming = new List<IAction>();
        private readonly Dictionary<string, ActionStats> Stats = new Dictionary<string, ActionStats>();
        private readonly Stopwatch Watch = Stopwatch.StartNew();
        private long PassStart, RecordStart;
        private float Budget;
        private System.Threading.Thread SystemThread;
        private volatile bool Running;

        public ActionThread(int ThreadId, float MaxActionTime, ThreadManager Manager)
        {
            this.ThreadId = ThreadId;
            this.MaxActionTime = Budget = MaxActionTime;
            this.Manager = Manager;
        }

        public bool IsUnityThread()
        {
            return ThreadId == -1;
        }

        /// <summary>
        /// Queues the action; it runs from this thread's next pass on.
        /// </summary>
        public void AddAction(IAction Action)
        {
            Action.Done = false;
            lock (Incoming)
                Incoming.Add(Action);
        }

        private double Elapsed(long From)
        {
            return (Watch.ElapsedTicks - From) * 1000.0 / Stopwatch.Frequency;
        }

        public bool HasTime()
        {
            return Elapsed(PassStart) < Budget;
        }

        public bool HasTime(float Offset)
        {
            return Elapsed(PassStart) < Budget + Offset;
        }

        public void RecordTime()
        {
            RecordStart = Watch.ElapsedTicks;
        }

        public long Time()
        {
            return (long)(Elapsed(RecordStart) * 1000.0);
        }

        /// <summary>
        /// Adds a measured duration (microseconds) to the named entry. While stats are enabled it
        /// is also reported to ThreadManager.OnStat.
        /// </summary>
        public void AddStats(string Name, long Time, bool IsMain = true)
        {
            long Ms = Time / 1000;
            lock (Stats)
            {
                ActionStats S;
                if (!Stats.TryGetValue(Name, out S))
                {
                    S = new ActionStats();
                    S.ActionName = Name;
                    Stats.Add(Name, S);
                }
                S.ExecutionCount++;
                S.TotalMSTime += Ms;
                S.LastMSTime = Ms;
                if (Ms > S.MaxTime)
                    S.MaxTime = Ms;
                Stats[Name] = S;
            }
            if (ThreadManager.EnableStats && Manager != null)
                Manager.ReportStat(ThreadId, Name, Time, IsMain);
        }

        public void GetStats(Action<ActionStats> Callback)
        {
            lock (Stats)
            {
                foreach (ActionStats S in Stats.Values)
                    Callback(S);
            }
        }

        private bool Run(IAction Action)
        {
            string Name = Action.ToString();
            LastAction = Name;
            long Start = Watch.ElapsedTicks;
            Budget = Action.MaxTime > 0 ? Action.MaxTime : MaxActionTime;
            bool Finished;
            try
            {
                Finished = Action.Execute(this);
            }
            catch (Exception e)
            {
                GeneralLog.LogError("[ActionThread " + ThreadId + "] " + Name + " : " + e);
                Action.Done = Finished = true;
            }
            if (ThreadManager.EnableStats)
                AddStats(Name, (long)(Elapsed(Start) * 1000.0));
            return Finished;
        }

        /// <summary>
        /// One pass over the queued actions, then fast actions while time remains. Returns false
        /// when there was nothing to run.
        /// </summary>
        public bool Update()
        {
            PassStart = Watch.ElapsedTicks;
            lock (Incoming)
            {
                Actions.AddRange(Incoming);
                Incoming.Clear();
            }
            bool Worked = Actions.Count != 0;
            for (int i = 0; i < Actions.Count; i++)
            {
                if (Run(Actions[i]))
                    Actions[i] = null;
            }
            Actions.RemoveAll(A => A == null);
            if (IsUnityThread() || Manager == null)
                return Worked;
            IAction Fast;
            while ((Manager.FastThread == this || HasTime()) && (Fast = Manager.TakeFastAction()) != null)
            {
                Worked = true;
                if (!Run(Fast))
                    Manager.AddFastAction(Fast);
                if (Manager.FastThread == this && !HasTime())
                    break;
            }
            return Worked;
        }

        public void Start()
        {
            if (Running || IsUnityThread())
                return;
            Running = true;
            SystemThread = new System.Threading.Thread(Loop);
            SystemThread.IsBackground = true;
            SystemThread.Name = "ActionThread " + ThreadId;
            SystemThread.Start();
        }

        private void Loop()
        {
            while (Running)
            {
                Update();
                if (Elapsed(PassStart) < 1)
                    System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Ends the system thread and drops the queued actions.
        /// </summary>
        public void Stop()
        {
            Running = false;
            if (SystemThread != null && SystemThread != System.Threading.Thread.CurrentThread)
                SystemThread.Join(1000);
            SystemThread = null;
            lock (Incoming)
                Incoming.Clear();
            Actions.Clear();
        }
    }
}
