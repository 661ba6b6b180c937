namespace TerrainEngine
{
    /// <summary>
    /// Flush handler that marks every rebuilt chunk's collider dirty so the collider processor
    /// refreshes it.
    /// </summary>
    public class PhysicsFlushHandler : TerrainFlushHandler
    {
        public override void OnChunkBuild(TerrainBlock Block, int ChunkId)
        {
            if (Block == null)
                return;
            TerrainChunkScript Script = Block.GetChunkScript(ChunkId);
            if (Script != null)
                Script.IsDirty = true;
        }
    }
}
