namespace TerrainEngine
{
    /// <summary>
    /// Action that runs a delegate; the delegate returns true when the action is finished, false
    /// to run again on the next pass.
    /// </summary>
    public class ExecuteAction : IAction
    {
        public delegate bool ExecuteActionDelegate(ActionThread Thread);

        public string Name;
        public ExecuteActionDelegate Function;

        public ExecuteAction(string Name, ExecuteActionDelegate Function)
        {
            this.Name = Name;
            this.Function = Function;
        }

        public override bool OnExecute(ActionThread Thread)
        {
            return Function(Thread);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
