using UnityEngine;
using System.Collections.Generic;
using TerrainEngine;
#if !UNITY_WEBPLAYER && true

/// <summary>
/// This class is used to generate big mesh collider around players/ mobs.
/// When a TerrainObject is added to the Chunk, a collider will be added around this object.
/// </summary>
#if UNITY_EDITOR
[ExecuteInEditMode]
#endif
[AddComponentMenu("TerrainEngine/Processors/Colliders")]
public partial class ColliderProcessor : IBlockProcessor
{
    /*
     * GeneratedChunks => chunks who have been received a collider
     * ToGenerateChunks => chunks that are in generation
     * UsedChunks => chunks who are usefull. AI or others will use it. Primary
     */
    public FList<TempActiveChunk> GeneratedChunks;
    public List<TempGeneratingChunk> ToGenerateChunks;
    public bool Dirty;
    public FList<UsedChunk> UsedChunks;
    public List<UsedChunk> ShowChunks;
    public int DrawChunkDistance = 1;
    public int ChunkGenerationPerUpdate = 6;

    public struct TempActiveChunk
    {
        public Bounds bounds;
        public TerrainChunkRef ChunkRef;
    }
    public struct TempGeneratingChunk
    {
        public Bounds bounds;
        public int Distance;
        public TerrainChunkRef ChunkRef;
    }
    [System.Serializable]
    public struct UsedChunk
    {
        public VectorI3 ChunkPosition;
        public bool Used;
        public bool Removed;
    }
    public override void OnInitManager(TerrainManager Manager)
    {
        base.OnInitManager(Manager);
        GeneratedChunks = new FList<TempActiveChunk>(10);
        ToGenerateChunks = new List<TempGeneratingChunk>(10);

        UsedChunks = new FList<UsedChunk>(10);
        ShowChunks = new List<UsedChunk>();
    }
    public override void OnChunkBuild(TerrainBlock Block, int ChunkId, IMeshData Data)
    {
        CheckCollider(Block, ChunkId);
    }
    public override void OnFirstChunkBuild(TerrainBlock Block, int ChunkId, IMeshData Data)
    {
        CheckCollider(Block, ChunkId);
    }

    public override void OnTerrainObjectState(TerrainObject TObject, TerrainObjectStates State, bool Value)
    {
        if (State == TerrainObjectStates.HAS_CHUNK)
        {
            TerrainChunk.GetChunksIteration(TObject.CurrentBlock, TObject.LocalChunk.x, TObject.LocalChunk.y, TObject.LocalChunk.z, TObject.Position, DrawChunkDistance + 2, 
                CheckCollider, true);
        }
    }

    public void CheckCollider(TerrainChunkRef ChunkRef)
    {
        TerrainBlock Block = null;
        if (ChunkRef.IsValid(ref Block))
        {
            CheckCollider(Block, ChunkRef.ChunkId);
        }
    }
 
    //Update ChunkActiveList
    public void GetOrSetChunkActive(VectorI3 Chunk)
    {
        for (int i = UsedChunks.Count - 1; i >= 0; i--)
        {
            if (UsedChunks.array[i].ChunkPosition == Chunk)
            {
                UsedChunks.array[i].Removed = false;
                UsedChunks.array[i].Used = true;
                return;
            }
        }
        for (int i = UsedChunks.Count - 1; i >= 0; i--)
        {
            if (UsedChunks.array[i].Removed)
            {
                UsedChunks.array[i].ChunkPosition = Chunk;
                UsedChunks.array[i].Removed = false;
                UsedChunks.array[i].Used = true;
                return;
            }
        }
        UsedChunk Ut = new UsedChunk();
        Ut.ChunkPosition = Chunk;
        Ut.Used = true;
        Ut.Removed = false;
        UsedChunks.Add(Ut);
    }
    public void UpdateTerrainObjects()
    {
        var cnt = UsedChunks.Count - 1;
        for (; cnt >= 0; cnt--)
        {
            UsedChunks.array[cnt].Used = false;
        }
        for (cnt = TerrainObjects.Count - 1; cnt >= 0; cnt--)
        {
            GetOrSetChunkActive(TerrainObjects.array[cnt].WorldChunk);
        }
        ShowChunks.Clear();
        for (cnt = UsedChunks.Count - 1; cnt >= 0; cnt--)
        {
            if (!UsedChunks.array[cnt].Removed)
            {
                if (!UsedChunks.array[cnt].Used)
                    UsedChunks.array[cnt].Removed = true;
            }
            if (UsedChunks.array[cnt].Used)
            {
                UsedChunks.array[cnt].Removed = false;
            }
            ShowChunks.Add(UsedChunks.array[cnt]);
        }
    }


    //Get distance to nearest object
    public void SortChunks()
    {
        for (int i = ToGenerateChunks.Count - 1; i >= 0; i--)
        {
            var Val = ToGenerateChunks[i];
            Val.Distance = GetMinChunkDistance(Val.bounds);
            ToGenerateChunks[i] = Val;
        }

        ToGenerateChunks.Sort(SortDelegate);
    }
    /// <summary>
    /// Compares two generating chunks by distance, farthest first.
    /// </summary>
    /// <returns>The comparison result.</returns>
    /// <param name="A">First chunk.</param>
    /// <param name="B">Second chunk.</param>
    public int SortDelegate(TempGeneratingChunk A, TempGeneratingChunk B)
    {
        return B.Distance - A.Distance;
    }
    public int GetExistingIndex(ushort BlockId, int ChunkId)
    {
        for (int i = GeneratedChunks.Count - 1; i >= 0; i--)
        {
            if (GeneratedChunks.array[i].ChunkRef.ChunkId == ChunkId && GeneratedChunks.array[i].ChunkRef.BlockId == BlockId)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Fixeds the update.
    /// </summary>
    public void FixedUpdate()
    {
        if (ToGenerateChunks == null || GeneratedChunks == null)
            return;
        //Get ObjectsPosition
        UpdateTerrainObjects();
        //End Of Get ObjectPosition
        TerrainChunkScript CScript;
        TempGeneratingChunk Tmp;
        TerrainBlock B = null;
        Bounds WorldBounds;
        int Distance = 0;
        int made = 0;
        SortChunks();
        for (int i = ToGenerateChunks.Count - 1; i >= 0 && made < ChunkGenerationPerUpdate; i--)
        {
            Tmp = ToGenerateChunks[i];
            ToGenerateChunks.RemoveAt(i);
            if (Tmp.ChunkRef.IsValid(ref B))
            {
                if (B.HasScript[Tmp.ChunkRef.ChunkId] == false)
                    continue;
                if (!GetNearObjectChunk(B, Tmp.ChunkRef.ChunkId, ref Distance, out WorldBounds))
                    continue;
                if (Distance > DrawChunkDistance)
                    continue;
                CScript = B.GetChunkScript(Tmp.ChunkRef.ChunkId);
                if (!CScript.IsDirty)
                {
                    continue;
                }
                else
                {
                    made++;
                    if (CScript.CCollider == null)
                    {
                        CScript.CCollider = CScript.gameObject.AddComponent<MeshCollider>();
                    }
                }

                int Index = GetExistingIndex(Tmp.ChunkRef.BlockId, Tmp.ChunkRef.ChunkId);
                if (Index != -1) {
                    if (GeneratedChunks.array[Index].bounds != WorldBounds)
                    {
                        GeneratedChunks.RemoveAt(Index);
                    }
                }

                Index = GetExistingIndex(Tmp.ChunkRef.BlockId, Tmp.ChunkRef.ChunkId);
                if (Index == -1)
                {
                    Dirty = true;
                    GeneratedChunks.Add(new TempActiveChunk()
                        {
                            ChunkRef = Tmp.ChunkRef,
                            bounds = WorldBounds
                        });
                }
                CScript.IsDirty = false;
                CScript.CCollider.sharedMesh = null;
                CScript.CCollider.sharedMesh = CScript.GetMesh(false);
            }
        }
        if (Dirty)
        {
            for (int i = GeneratedChunks.Count - 1; i >= 0; i--)
            {
                if (!GeneratedChunks.array[i].ChunkRef.IsValid(ref B) || CheckExistingCollider(i))
                {
                    GeneratedChunks.RemoveAt(i);
                }
            }
        }
    }
    public bool CheckExistingCollider(int Index)
    {
        int Distance = GetMinChunkDistance(GeneratedChunks.array[Index].bounds);
        bool remove = false;
        if (Distance != -1)
        {
            if (Distance > DrawChunkDistance)
                remove = true;
        }
        else
            remove = true;
        if (remove)
        {
            TerrainBlock B = null;
            //remove
            if (GeneratedChunks.array[Index].ChunkRef.IsValid(ref B))
                RemoveCollider(B.GetChunkScript(GeneratedChunks.array[Index].ChunkRef.ChunkId));
        }
        return remove;
    }
    /// <summary>
    /// Checks the collider.
    /// </summary>
    /// <param name="Block">Block.</param>
    /// <param name="ChunkId">Chunk identifier.</param>
    public void CheckCollider(TerrainBlock Block, int ChunkId)
    {
        ChunkId = Block.GetChunkParent(ChunkId);
        if (Block.HasScript[ChunkId] == false)
            return;
        var CScript = Block.GetChunkScript(ChunkId);
        if (CScript == null) return;
        if (!CScript.IsDirty)
        {
            return;
        }
        else
        {
            int Distance = 0;
            Bounds WorldBounds;
            if (!GetNearObjectChunk(Block, ChunkId, ref Distance, out WorldBounds))
                return;
            if (Distance > DrawChunkDistance)
                return;
            GenerateCollider(CScript, Block, ChunkId, Distance, WorldBounds);
        }
    }

    public int GetMinChunkDistance(Bounds b)
    {
        int mini = int.MaxValue;
        int Dist = -1;
        for (int i = UsedChunks.Count - 1; i >= 0; i--)
        {
            if (UsedChunks.array[i].Removed)
                continue;
            Dist = GetChunkDistance(b, i);
            if (Dist < mini)
            {
                mini = Dist;
            }
        }
        return mini;
    }
    public int GetChunkDistance(Bounds b, int Index)
    {
        var w = TerrainManager.Instance.Informations;

        VectorI3 Pos = UsedChunks.array[Index].ChunkPosition;
        Vector3 WPos = Pos * w.WorldChunkSize + w.WorldChunkSize * 0.5f;
        var ClosePoint = b.ClosestPoint(WPos);
        return (int)(Vector3.Distance(ClosePoint, WPos) / w.WorldChunkSize.x);
    }
    /// <summary>
    /// Contains the specified Block and ChunkId
    /// </summary>
    /// <returns><c>true</c>, if the chunk was contained, <c>false</c> otherwise.</returns>
    /// <param name="Block">Block.</param>
    /// <param name="ChunkId">Chunk identifier.</param>
    public bool Contains(TerrainBlock Block, int ChunkId)
    {
        for (int i = GeneratedChunks.Count - 1; i >= 0; i--)
        {
            if (GeneratedChunks.array[i].ChunkRef.ChunkId == ChunkId && GeneratedChunks.array[i].ChunkRef.BlockId == Block.BlockId)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Generates the collider.
    /// </summary>
    /// <param name="Script">Chunk script</param>
    /// <param name="Block">Terrain Block</param>
    /// <param name="ChunkId">Chunk Id</param>
    public void GenerateCollider(TerrainChunkScript Script, TerrainBlock Block, int ChunkId, int Distance, Bounds b)
    {
        ToGenerateChunks.Add(new TempGeneratingChunk()
            {
                ChunkRef = new TerrainChunkRef(Block, ChunkId),
                Distance = Distance,
                bounds = b
            });
    }
    public void RemoveCollider(TerrainChunkScript Script)
    {
        if (Script == null)
            return;
        Script.IsDirty = true;
        Script.CCollider.sharedMesh = null;
    }
}
#endif
