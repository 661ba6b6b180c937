using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// Gathers actions (null ones are ignored) and finishes once every gathered action is done,
    /// so a caller can wait on one action for a whole batch.
    /// </summary>
    public class WaitActionDone : IAction
    {
        public List<IAction> Actions = new List<IAction>();

        public void AddAction(IAction Action)
        {
            if (Action != null)
                Actions.Add(Action);
        }

        public override bool OnExecute(ActionThread Thread)
        {
            for (int i = Actions.Count - 1; i >= 0; i--)
            {
                if (!Actions[i].IsDone())
                    return false;
            }
            return true;
        }

        public override void Clear()
        {
            Actions.Clear();
        }
    }
}
