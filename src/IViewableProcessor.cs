/*
 * Keeps per-LOD sets of chunks to mesh around the tracked objects and moves their meshes from
 * worker threads to the Unity thread. OnInitManager sizes Shown and Wanted from LOD and binds each
 * LOD's iteration delegate to its Wanted set. Each OnUpdate applies finished meshes, then every
 * UpdateInterval rebuilds Wanted, queues chunks newly wanted and hides those no longer wanted.
 * Queue marks a chunk shown and runs GenerateMesh on a worker, whose results reach ApplyMesh
 * through Results and MeshDatas.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

/// <summary>
/// Base of the processors that mesh small things per chunk (grass, details). Twice a second it
/// finds, for each LOD, the chunks within DrawChunkCount of the tracked objects: chunks entering
/// are meshed on a worker (GenerateMesh), the results applied on the Unity thread (ApplyMesh),
/// chunks leaving are hidden (DesactiveChunk). Edited chunks (Chunks, GrassProcessor.ModifiedChunks,
/// AddToFlush) are meshed again when a voxel flush is done. Resolution groups chunks by 1, 2 or 4 per axis.
/// </summary>
public abstract class IViewableProcessor : IBlockProcessor
{
    public enum ViewableResolutions : byte
    {
        SIZE_1 = 1,
        SIZE_2 = 2,
        SIZE_4 = 4
    }

    [Serializable]
    public class ViewableLODContainer
    {
        public Material Material;
        public string TexturePropertyName = "_MainTex";
        public string FadePropertyName = "_Fade";
        public float FadeTime = 1f;
        public bool CastShadow;
        public bool ReceiveShadow = true;
        public int DrawChunkCount = 2;
        [NonSerialized]
        public Material[] GeneratedMaterials;
        [NonSerialized]
        public byte[] GeneratedProperty;
        [NonSerialized]
        public HashSet<int> ObjectsIndex = new HashSet<int>();
        [NonSerialized]
        public TerrainChunk.ChunkIterationDelegate ActiveChunkDelegate;
    }

    /// <summary>
    /// The array index is the LOD level passed to GenerateMesh and ApplyMesh; its length must not
    /// change after OnInitManager, which sizes Shown and Wanted from it.
    /// </summary>
    public ViewableLODContainer[] LOD = new ViewableLODContainer[] { new ViewableLODContainer() };
    public ViewableResolutions Resolution = ViewableResolutions.SIZE_1;
    public float UpdateInterval = 0.5f;
    /// <summary>
    /// Chunks to mesh again, with GenerateId 0, at the next OnVoxelFlushDone, which empties the
    /// list.
    /// </summary>
    public List<TerrainChunkRef> Chunks = new List<TerrainChunkRef>();

    private Dictionary<int, IMeshData> MeshDatas = new Dictionary<int, IMeshData>();
    private int NextMeshId = 1;
    /// <summary>
    /// Workers push through GenerateMesh and the Unity thread pops while locking Results, so pushes
    /// must hold the same lock.
    /// </summary>
    private Stack<TempMeshDataId> Results = new Stack<TempMeshDataId>();
    /// <summary>
    /// Per LOD, the chunks queued and not yet left; a finished mesh is applied only while its chunk
    /// is still here.
    /// </summary>
    private HashSet<TerrainChunkRef>[] Shown;
    private HashSet<TerrainChunkRef>[] Wanted;
    private List<KeyValuePair<TerrainChunkRef, int>> Flushes = new List<KeyValuePair<TerrainChunkRef, int>>();
    private float NextUpdate;

    public override void OnInitManager(TerrainManager Manager)
    {
        base.OnInitManager(Manager);
        Shown = new HashSet<TerrainChunkRef>[LOD.Length];
        Wanted = new HashSet<TerrainChunkRef>[LOD.Length];
        for (int i = 0; i < LOD.Length; i++)
        {
            Shown[i] = new HashSet<TerrainChunkRef>();
            // W is a fresh local per iteration, so each delegate adds into its own LOD's set;
            // capturing i would give every delegate the loop's final value.
            HashSet<TerrainChunkRef> W = Wanted[i] = new HashSet<TerrainChunkRef>();
            if (LOD[i].ObjectsIndex == null)
                LOD[i].ObjectsIndex = new HashSet<int>();
            LOD[i].ActiveChunkDelegate = Ref => W.Add(Ref);
        }
    }

    /// <summary>
    /// Runs on a worker; what it pushes into MDatas is read back by MeshId, ChunkRef, GenerateId
    /// and LODLevel in ApplyResults.
    /// </summary>
    public abstract void GenerateMesh(ActionThread Thread, TerrainBlock Block, int ChunkId, Stack<TempMeshDataId> MDatas, int GenerateId, int LODLevel);

    /// <summary>
    /// Called on the Unity thread; Data is null when the mesh id had no registered data, and it is
    /// closed right after this returns.
    /// </summary>
    public abstract void ApplyMesh(TerrainBlock Block, int ChunkId, IMeshData Data, int GenerateId, int LODLevel);

    public virtual void DesactiveChunk(TerrainBlock Block, int ChunkId, int LODLevel)
    {
        if (Shown != null && LODLevel < Shown.Length)
            Shown[LODLevel].Remove(new TerrainChunkRef(Block, ChunkId));
    }

    /// <summary>
    /// Keeps a generated mesh until the Unity thread applies it; returns its id.
    /// </summary>
    public int RegisterMeshData(IMeshData Data)
    {
        lock (MeshDatas)
        {
            int Id = NextMeshId++;
            MeshDatas[Id] = Data;
            return Id;
        }
    }

    public void AddToFlush(TerrainChunkRef Ref, int GenerateId)
    {
        lock (Flushes)
        {
            Flushes.Add(new KeyValuePair<TerrainChunkRef, int>(Ref, GenerateId));
        }
    }

    /// <summary>
    /// The first chunk of the Resolution-aligned group holding ChunkId.
    /// </summary>
    public void ConvertChunkResolution(TerrainBlock Block, ref int ChunkId)
    {
        // Rounds each local coordinate down to a multiple of R: with R 2, local chunk (3, 5, 0)
        // becomes (2, 4, 0).
        int R = Math.Max(1, (int)Resolution), C = Block.Information.ChunkPerBlock;
        int x = 0, y = 0, z = 0;
        TerrainChunk.GetChunkLocal(C, ref x, ref y, ref z, ChunkId);
        ChunkId = Block.GetChunkId(x / R * R, y / R * R, z / R * R);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Results are applied every frame, ahead of the interval check, so meshes appear without
        // waiting for the next pass.
        ApplyResults();
        if (Shown == null || Time.realtimeSinceStartup < NextUpdate)
            return;
        NextUpdate = Time.realtimeSinceStartup + UpdateInterval;
        for (int l = 0; l < LOD.Length; l++)
        {
            Wanted[l].Clear();
            for (int i = 0; TerrainObjects != null && i < TerrainObjects.Count; i++)
            {
                TerrainObject T = TerrainObjects.array[i];
                if (T == null || T.CurrentBlock == null || !T.HasState(TerrainObjectStates.HAS_BLOCK))
                    continue;
                TerrainChunk.GetChunksIteration(T.CurrentBlock, T.LocalChunk.x, T.LocalChunk.y, T.LocalChunk.z, T.Position, LOD[l].DrawChunkCount, LOD[l].ActiveChunkDelegate, true, (byte)Resolution);
            }
            foreach (TerrainChunkRef Ref in Wanted[l])
                if (!Shown[l].Contains(Ref))
                    Queue(Ref, 0, l);
            // Leaving chunks are gathered first, since removing from Shown while enumerating it
            // would throw.
            List<TerrainChunkRef> Leaving = new List<TerrainChunkRef>();
            foreach (TerrainChunkRef Ref in Shown[l])
                if (!Wanted[l].Contains(Ref))
                    Leaving.Add(Ref);
            foreach (TerrainChunkRef Ref in Leaving)
            {
                TerrainBlock B = null;
                // Removed even when its block is gone, so stale refs do not linger; only a valid
                // block is deactivated.
                Shown[l].Remove(Ref);
                if (Ref.IsValid(ref B))
                    DesactiveChunk(B, Ref.ChunkId, l);
            }
        }
    }

    private void Queue(TerrainChunkRef Ref, int GenerateId, int Level)
    {
        TerrainBlock B = null;
        // A chunk of a missing or unloaded block stays out of Shown, so a later pass tries it
        // again while it is still wanted.
        if (!Ref.IsValid(ref B) || !B.HasState(TerrainBlockStates.LOADED))
            return;
        // Marked shown before its mesh exists, so the next pass does not queue it again.
        Shown[Level].Add(Ref);
        ActionProcessor.AddToThread(new ExecuteAction("Viewable:" + name, Thread =>
        {
            TerrainBlock Block = null;
            if (Ref.IsValid(ref Block))
                GenerateMesh(Thread, Block, Ref.ChunkId, Results, GenerateId, Level);
            return true;
        }));
    }

    private void ApplyResults()
    {
        while (true)
        {
            TempMeshDataId D;
            lock (Results)
            {
                if (Results.Count == 0)
                    return;
                // The lock is held only for one pop so workers can keep pushing; being a stack,
                // newest results come out first.
                D = Results.Pop();
            }
            IMeshData Data;
            lock (MeshDatas)
            {
                MeshDatas.TryGetValue(D.MeshId, out Data);
                MeshDatas.Remove(D.MeshId);
            }
            TerrainBlock B = null;
            // A result whose chunk left Shown while it was meshed is dropped, yet its data is
            // still closed below.
            if (D.ChunkRef.IsValid(ref B) && Shown[D.LODLevel].Contains(D.ChunkRef))
                ApplyMesh(B, D.ChunkRef.ChunkId, Data, D.GenerateId, D.LODLevel);
            if (Data != null)
                Data.Close();
        }
    }

    /// <summary>
    /// Meshes again the shown chunks that were edited.
    /// </summary>
    public override IAction OnVoxelFlushDone()
    {
        List<KeyValuePair<TerrainChunkRef, int>> ToDo;
        lock (Flushes)
        {
            // Everything is copied and cleared under the lock, so edits queued while re-queueing
            // go to the next flush.
            ToDo = new List<KeyValuePair<TerrainChunkRef, int>>(Flushes);
            Flushes.Clear();
            GrassProcessor Grass = this as GrassProcessor;
            if (Grass != null)
                Chunks.AddRange(Grass.ModifiedChunks);
            foreach (TerrainChunkRef Ref in Chunks)
                ToDo.Add(new KeyValuePair<TerrainChunkRef, int>(Ref, 0));
            Chunks.Clear();
            if (Grass != null)
                Grass.ModifiedChunks.Clear();
        }
        // Only chunks shown in some LOD are queued again, once per LOD that shows them; edited
        // chunks not shown are dropped with the cleared lists.
        if (Shown != null)
            foreach (KeyValuePair<TerrainChunkRef, int> P in ToDo)
                for (int l = 0; l < LOD.Length; l++)
                    if (Shown[l].Contains(P.Key))
                        Queue(P.Key, P.Value, l);
        return null;
    }
}
