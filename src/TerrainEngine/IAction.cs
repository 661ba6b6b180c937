namespace TerrainEngine
{
    /// <summary>
    /// Work queued on an ActionThread. Execute runs OnUpdate on the Unity thread and OnThreadUpdate
    /// on workers (both default to OnExecute); true means finished, and the thread then drops the
    /// action. Finishing does not close it. IsDone reports the last result and stays true after
    /// Close, until the action is queued again. MaxTime (ms, 0 = the thread's) is the pass budget
    /// HasTime uses while this action runs.
    /// </summary>
    public abstract class IAction : IPoolable
    {
        public ActionDoneCallback OnActionEvent;
        public float Progress;
        internal volatile bool Done;
        internal float MaxTime;

        public virtual bool OnExecute(ActionThread Thread)
        {
            return true;
        }

        public virtual bool OnThreadUpdate(ActionThread Thread)
        {
            return OnExecute(Thread);
        }

        public virtual bool OnUpdate(ActionThread Thread)
        {
            return OnExecute(Thread);
        }

        public bool Execute(ActionThread Thread)
        {
            bool Finished = Thread.IsUnityThread() ? OnUpdate(Thread) : OnThreadUpdate(Thread);
            Done = Finished;
            if (Finished && OnActionEvent != null)
                OnActionEvent(Thread, this);
            return Finished;
        }

        public bool IsDone()
        {
            return Done;
        }

        /// <summary>
        /// Marks the action finished and closes it, whether or not it ran to the end.
        /// </summary>
        public void ForceClose()
        {
            Done = true;
            Close();
        }
    }
}
