using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// Tracks a set of actions in the order they were added. DoneProgress is the share of them
    /// that are done, TotalProgress the mean of their own Progress values, both 0 to 100.
    /// </summary>
    public class ActionProgressCounter
    {
        public List<IAction> Actions = new List<IAction>();

        public void Add(IAction Action)
        {
            if (Action != null)
                Actions.Add(Action);
        }

        public int Count()
        {
            return Actions.Count;
        }

        public void Clear()
        {
            Actions.Clear();
        }

        public bool IsDone()
        {
            for (int i = Actions.Count - 1; i >= 0; i--)
            {
                if (!Actions[i].IsDone())
                    return false;
            }
            return true;
        }

        public float DoneProgress
        {
            get
            {
                if (Actions.Count == 0)
                    return 100;
                int DoneCount = 0;
                for (int i = Actions.Count - 1; i >= 0; i--)
                {
                    if (Actions[i].IsDone())
                        DoneCount++;
                }
                return DoneCount * 100f / Actions.Count;
            }
        }

        public float TotalProgress
        {
            get
            {
                if (Actions.Count == 0)
                    return 100;
                float Sum = 0;
                for (int i = Actions.Count - 1; i >= 0; i--)
                    Sum += Actions[i].IsDone() ? 100 : Actions[i].Progress;
                return Sum / Actions.Count;
            }
        }
    }
}
