namespace TerrainEngine
{
    /// <summary>
    /// Called with the thread that ran Action when the action has finished.
    /// </summary>
    public delegate void ActionDoneCallback(ActionThread Thread, IAction Action);
}
