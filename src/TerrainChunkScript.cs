/*
 * Places a chunk's object under its block's chunk container at a given world position,
 * re-initialises its chunk reference, draws its collider mesh as a gizmo, and on Close only clears
 * the mesh.
 */
using UnityEngine;
using TerrainEngine;

public class TerrainChunkScript : TerrainSubScript
{
    public int ChunkId = 0;
    public bool IsDirty = false;

    public TerrainChunkRef ChunkRef;

    public MeshCollider CCollider;

    public virtual bool Relocate(TerrainBlock Block, Vector3 WorldPosition, int ChunkId)
    {
        name = ChunkId + ":" + WorldPosition.ToString();
        // The parent is set only when the chunk comes from a different block; the check must run
        // before ChunkRef.Init, which updates the block the reference holds.
        if (ChunkRef.BlockId != Block.BlockId)
        {
            transform.parent = Block.Chunks.TR;
        }
        transform.position = WorldPosition;
        ChunkRef.Init(Block, ChunkId);

        return true;
    }

    void OnDrawGizmos()
    {
        // Only an enabled collider with a non-empty mesh is drawn.
        if ((CCollider.sharedMesh != null) && (CCollider.enabled) && (CCollider.sharedMesh.vertexCount != 0))
        {
            Gizmos.DrawWireMesh(CCollider.sharedMesh, transform.position);
        }
    }

    /// <summary>
    /// Unlike the base Close, this keeps the renderer, parent and object as they are and only
    /// empties the mesh.
    /// </summary>
    public override void Close(bool Remove)
    {
        Mesh Mesh = GetMesh(false);
        if (Mesh != null)
            Mesh.Clear(false);
    }
}
