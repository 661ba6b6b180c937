using UnityEngine;
using TerrainEngine;

/// <summary>
/// Chunk distance to the tracked objects, shared by the collider queue and its removal pass.
/// </summary>
public partial class ColliderProcessor
{
    /// <summary>
    /// World bounds of the chunk (by its LOD parent size) and its distance, in chunks, to the
    /// nearest used chunk. False when no object is tracked.
    /// </summary>
    public bool GetNearObjectChunk(TerrainBlock Block, int ChunkId, ref int Distance, out Bounds WorldBounds)
    {
        TerrainInformation Info = TerrainManager.Instance.Informations;
        Vector3 Size = Info.WorldChunkSize * (1 << Block.GetChunkLODLevel(ChunkId));
        Vector3 Start = TerrainChunk.GetWorldPosition(Block, ChunkId);
        WorldBounds = new Bounds(Start + Size * 0.5f, Size);
        Distance = GetMinChunkDistance(WorldBounds);
        return Distance != int.MaxValue;
    }
}
