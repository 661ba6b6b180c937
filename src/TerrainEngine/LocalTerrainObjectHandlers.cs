namespace TerrainEngine
{
    /// <summary>
    /// Handlers of the local player: a generated server block is handed to the client builder,
    /// which creates, generates and builds the client block; an aborted block is removed.
    /// </summary>
    public class LocalTerrainObjectHandlers : ITerrainObjectHandlers
    {
        public override void CreateBlock(TerrainBlockServer Block)
        {
            if (TerrainManager.Instance != null && TerrainManager.Instance.Builder != null)
                TerrainManager.Instance.Builder.AddBlock(Block);
        }

        public override void SendGeneratingBlock(VectorI3 Position, int Progress)
        {
            if (ProgressSystem.Instance != null)
                ProgressSystem.Instance.SetProgress("Generating : " + Position, Progress, ThreadManager.UnityTime);
        }

        public override void SendGeneratingAbord(VectorI3 Position)
        {
            if (ProgressSystem.Instance != null)
                ProgressSystem.Instance.SetProgress("Generating : " + Position, 100, ThreadManager.UnityTime);
            if (TerrainManager.Instance != null && TerrainManager.Instance.Builder != null)
                TerrainManager.Instance.Builder.RemoveBlock(Position);
        }
    }
}
