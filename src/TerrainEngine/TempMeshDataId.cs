namespace TerrainEngine
{
    /// <summary>
    /// Result of a chunk mesh generation: the chunk, the generation it belongs to, the registered
    /// mesh (MeshId) and its LOD level.
    /// </summary>
    public struct TempMeshDataId
    {
        public TerrainChunkRef ChunkRef;
        public int GenerateId;
        public int MeshId;
        public byte LODLevel;
    }
}
