/*
 * Keeps the pool of chunk GameObjects for the client. The first GetChunk builds a template from
 * the manager's chunk prefab, or from a bare GameObject when there is none. It makes sure the
 * template carries a TerrainChunkScript, MeshFilter and MeshRenderer, then registers it as the
 * pool's default object. After that GetChunk and CloseChunk work as a pair: one takes a pooled
 * clone and sets its visibility, the other empties it and gives it back.
 */
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// The client's blocks and the pool of chunk GameObjects (clones of the manager's chunk
    /// prefab). Chunk scripts are handed out and taken back on the Unity thread.
    /// </summary>
    public class TerrainContainer : ITerrainContainer
    {
        public TerrainManager Manager;
        public TerrainInformation Information;
        public PoolInfoRef TerrainPool;
        public int ChunkPool;

        public TerrainContainer(TerrainManager Manager, TerrainInformation Information)
        {
            this.Manager = Manager;
            this.Information = Information;
            TerrainPool = PoolManager.Pool.GetPool("TerrainBlock");
            ChunkPool = GameObjectPool.GetPoolId("TerrainChunk", true);
        }

        public TerrainChunkScript GetChunk(bool Visible)
        {
            // The template is built only while the pool has no default object, so the prefab is
            // instantiated once per pool.
            GameObjectPoolInfo Pool = GameObjectPool.Pools.array[ChunkPool];
            if (Pool.DefaultObject == null)
            {
                GameObject Prefab = Manager != null ? Manager.GetChunkPrefab() : null;
                GameObject Template = Prefab != null ? (GameObject)Object.Instantiate(Prefab) : new GameObject("Chunk");
                TerrainChunkScript T = Template.GetComponent<TerrainChunkScript>();
                if (T == null)
                    T = Template.AddComponent<TerrainChunkScript>();
                T.CFilter = Template.GetComponent<MeshFilter>();
                if (T.CFilter == null)
                    T.CFilter = Template.AddComponent<MeshFilter>();
                T.CRenderer = Template.GetComponent<MeshRenderer>();
                if (T.CRenderer == null)
                    T.CRenderer = Template.AddComponent<MeshRenderer>();
                // The collider is only looked up, never added, so it stays null for a prefab
                // without one; CloseChunk checks for that case.
                if (T.CCollider == null)
                    T.CCollider = Template.GetComponent<MeshCollider>();
                T.ChunkRef = TerrainChunkRef.Null;
                GameObjectPool.SetDefaultObject(ChunkPool, Template);
            }
            TerrainChunkScript Script = Pool.GetDefaultObject(false, true).GetComponent<TerrainChunkScript>();
            Script.CRenderer.enabled = Visible;
            Script.IsDirty = false;
            return Script;
        }

        /// <summary>
        /// Empties the chunk's mesh and collider and gives the object back to the chunk pool.
        /// </summary>
        public void CloseChunk(TerrainBlock Block, int ChunkId, TerrainChunkScript Script)
        {
            if (Script == null)
                return;
            // Clears what a later GetChunk would otherwise inherit: Close(true) on the script, the
            // renderer, the collider mesh, the dirty flag and the ref. It also clears the parent,
            // so the clone goes back to the pool detached from its old block.
            Script.Close(true);
            Script.CRenderer.enabled = false;
            if (Script.CCollider != null)
                Script.CCollider.sharedMesh = null;
            Script.IsDirty = false;
            Script.ChunkRef = TerrainChunkRef.Null;
            Script.transform.parent = null;
            GameObjectPool.CloseGameObject(Script.gameObject);
        }
    }
}
