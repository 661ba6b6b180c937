/*
 * Builds a minimap of the 3x3x3 terrain blocks around the player's current block. Update queues
 * blocks that lack a map, a worker thread action meshes them with VoxelBlock.Generate, and Update
 * later turns the finished mesh data into GameObjects on the Minimap layer. Maps no longer in
 * range are swept into ToDelete, along with those of closed terrain, and ToDelete is drained one
 * map per frame. ToGenerate hands work to the worker under its lock, and Minimaps, keyed by block
 * local position, is locked in GetMinimap and on removal. AllMinimapLoaded stops the scan once
 * every neighbour is built and is reset when terrain loads or closes.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

public class MiniMapProcessor : IBlockProcessor
{
    /// <summary>
    /// Per-block minimap state. HasMinimap is set once the worker claims the map, IsGenerating
    /// covers the time from queueing to build or failure, and IsValid is the mark checked by the
    /// sweep in Update.
    /// </summary>
    public class TerrainMinimap
    {
        public VectorI3 Position;
        public TerrainBlock Terrain;
        public IMeshData Data;
        public GameObject Minimap;
        public bool HasMinimap;
        public bool IsValid;
        public bool IsGenerating;

        public TerrainMinimap(TerrainBlock Terrain)
        {
            Position = Terrain.LocalPosition;
            IsValid = true;
            HasMinimap = false;
        }
    }

    private void Start()
    {
        EnableThreadUpdateFunction = true;
        AllMinimapLoaded = false;
        // Registers UpdateGeneratingMaps as a thread action named MapGeneration. Each call handles
        // at most one queued map.
        ActionProcessor.AddToThread(new ExecuteAction("MapGeneration", UpdateGeneratingMaps));
    }

    public override void OnTerrainLoadingDone(TerrainBlock Terrain)
    {
        AllMinimapLoaded = false;
    }

    public override void OnTerrainUnityClose(TerrainBlock Terrain)
    {
        TerrainMinimap map = GetMinimap(Terrain, false);
        if (map != null)
            ToDelete.Enqueue(map);
        AllMinimapLoaded = false;
    }

    public bool UpdateGeneratingMaps(ActionThread Thread)
    {
        TerrainMinimap map = null;
        lock (ToGenerate)
        {
            if (ToGenerate.Count != 0)
                map = ToGenerate.Dequeue();
        }

        if (map == null)
        {
            return false;
        }

        VoxelBlock terrain = map.Terrain as VoxelBlock;

        if (terrain == null)
        {
            Debug.LogError("Invalid Minimap Terrain");
            return false;
        }

        // A map the worker already claimed is skipped, so a map queued twice is meshed only once.
        if (map == null || map.HasMinimap)
            return false;
        map.HasMinimap = true;

        Debug.Log("Generating Minimap :" + terrain.WorldPosition);

        var meshData = PoolManager.UPool.GetSimpleMeshData();
        var ddata = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
        VoxelTempData data = terrain.GetTempData(Thread, 0, 0, 0, (int) TerrainManager.Instance.Informations.VoxelsPerAxis, 2);
        VoxelBlock.Generate(terrain, ddata, meshData, data,  terrain.WorldVoxel.x, terrain.WorldVoxel.y, terrain.WorldVoxel.z, TerrainManager.Instance.Informations.VoxelsPerAxis, TerrainManager.Instance.Informations.VoxelsPerAxis, TerrainManager.Instance.Informations.VoxelsPerAxis, 2, !GenerateBorders);
        // On failure IsGenerating is cleared but HasMinimap stays true, so Update neither queues
        // nor builds this map again until it is deleted.
        if (meshData.IsValid())
            map.Data = meshData;
        else {
            map.Data = null;
            map.IsGenerating = false;
            meshData.Close();
        }
        // The temporary voxel data and mesh buffer are closed on both outcomes; the mesh data is
        // kept only when valid.
        data.Close();
        ddata.Close();
        return false;
    }

    private void Update()
    {
        // Deletion comes first: while ToDelete has entries, each frame removes one map and does
        // nothing else.
        if (ToDelete.Count != 0)
        {
            TerrainMinimap map = ToDelete.Dequeue();
            Debug.Log("Closing Minimap :" + map.Terrain.WorldPosition);

            if (map.Data != null)
                map.Data.Close();

            lock (Minimaps)
            {
                Minimaps.Remove(map.Position);
            }
            if (map.Minimap != null)
            {
                // The mesh made through filter.mesh is destroyed explicitly, because destroying
                // the GameObject does not free it.
                Destroy(map.Minimap.GetComponent<MeshFilter>().sharedMesh);
                Destroy(map.Minimap);
            }
            map.HasMinimap = false;
            return;
        }

        // The scan needs the camera in use and a player inside a block, and it stops once a full
        // pass has found every neighbour built.
        if (!ITerrainCameraHandler.Instance.IsUsingCamera() || PlayerTObject == null || PlayerTObject.CurrentBlock == null || AllMinimapLoaded)
            return;

        Follower.ToFollow = ITerrainCameraHandler.Instance.GetMainCameraTObject().CTransform;
        // The scan is assumed complete here; any neighbour still missing or generating clears the
        // flag so the scan repeats next frame.
        AllMinimapLoaded = true;

        TerrainBlock terrain = null;
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                for (int z = 0; z < 3; z++)
                {
                    // The CurrentBlock indexer is read at 0 to 2 on each axis, 27 cells in all,
                    // and empty cells are skipped.
                    terrain = PlayerTObject.CurrentBlock[x, y, z] as TerrainBlock; 
                    if (terrain == null)
                        continue;

                    TerrainMinimap map = GetMinimap(terrain, true);
                    map.Terrain = terrain;
                    if (!map.HasMinimap)
                    {
                        if (!map.IsGenerating)
                        {
                            Debug.Log("Adding Minimap Terrain :" + map.Terrain);
                            map.IsGenerating = true;

                            lock (ToGenerate)
                            {
                                ToGenerate.Enqueue(map);
                            }
                        }

                        AllMinimapLoaded = false;
                    }

                    // Marks the map as in range for the sweep below.
                    map.IsValid = true;

                    // The GameObject is built once, and only after the worker has delivered data;
                    // a map still being generated keeps the scan going.
                    if (map.Minimap == null && map.Data == null && map.IsGenerating)
                        AllMinimapLoaded = false;
                    if (map.Minimap != null || map.Data == null)
                        continue;
                    map.IsGenerating = false;
                    map.HasMinimap = true;

                    map.Minimap = new GameObject("Minimap :" + terrain.WorldPosition);
                    map.Minimap.layer = LayerMask.NameToLayer("Minimap");
                    map.Minimap.transform.position = terrain.WorldPosition;
                    MeshRenderer renderer = map.Minimap.AddComponent<MeshRenderer>();
                    MeshFilter filter = map.Minimap.AddComponent<MeshFilter>();
                    // Reading filter.mesh creates a mesh instance for this filter, which is the
                    // mesh later destroyed through sharedMesh.
                    Mesh m = filter.mesh;
                    map.Data.Apply(m);

                    var manager = TerrainManager.Instance as VoxelManager;

                    renderer.sharedMaterials = manager.WorldSharedMaterial;
                    m.RecalculateNormals();
                    // Once applied, the mesh data goes back to its pool. Minimap being set then
                    // keeps later scans from building it again.
                    map.Data.Close();
                    map.Data = null;
                }
            }
        }

        //Check for invalid minimaps
        foreach (KeyValuePair<VectorI3, TerrainMinimap> pair in Minimaps)
        {
            // A map not marked since the last sweep is queued for deletion, and survivors are
            // unmarked so the next scan must mark them again. Maps inside the scan area are marked
            // before this loop runs.
            if (!pair.Value.IsValid)
            {
                ToDelete.Enqueue(pair.Value);
                continue;
            }

            pair.Value.IsValid = false;
        }
    }

    /// <summary>
    /// Looks up the map for a block's local position under the Minimaps lock. It creates and
    /// registers a map only when Create is true; otherwise an unknown block gives null.
    /// </summary>
    public TerrainMinimap GetMinimap(TerrainBlock Terrain, bool Create)
    {
        TerrainMinimap map = null;
        lock (Minimaps)
        {
            if (!Minimaps.TryGetValue(Terrain.LocalPosition, out map) && Create)
            {
                map = new TerrainMinimap(Terrain);
                Minimaps.Add(Terrain.LocalPosition, map);
            }
        }

        return map;
    }

    public TerrainObject PlayerTObject;
    public Camera MinimapCamera;
    public FollowTransformScript Follower;
    public RenderTexture RTexture;

    public bool AllMinimapLoaded;

    public Dictionary<VectorI3, TerrainMinimap> Minimaps = new Dictionary<VectorI3, TerrainMinimap>(new VectorI3Comparer());
    public Queue<TerrainMinimap> ToDelete = new Queue<TerrainMinimap>();
    public Queue<TerrainMinimap> ToGenerate = new Queue<TerrainMinimap>();
    public bool GenerateBorders = true;
}
