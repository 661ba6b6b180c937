/** Utilisé par Construction Kit **/

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System;

using TerrainEngine;
using TerrainEngine.ConstructionKit;


/// <summary>
/// Gestion d'un Bloc.
/// Stockage des Vertices
/// Stockage des Meshs
/// </summary>
public class CKChunkProcessor : IBlockProcessor
{
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    [HideInInspector]
    public bool HasSaveManager = false;

    /// <summary>
    /// Only the lowest layer set in this mask is used: UpdateUnity passes it through
    /// GetGameObjectLayer when it places a new chunk object.
    /// </summary>
    public LayerMask ChunkLayer;

    /// <summary>
    /// Scanned by DelayedLoading on builds that aren't web player builds; GetTexture appends file
    /// names straight onto it.
    /// </summary>
    public string TexturesDirectory = "Textures/";

    /// <summary>
    /// Indexed by the voxel type byte stored in CKDatas; DelayedLoading rewrites each entry's Id to
    /// its index, and CanStart refuses more than 67 entries. Type 0 is treated as empty by every
    /// reader in this class.
    /// </summary>
    public CKVoxelInformation[] Voxels;
    /// <summary>
    /// Indexed by the voxel texture byte; DelayedLoading can grow it with textures found on disk
    /// and fills in the atlas UV rect of each face for every entry.
    /// </summary>
    public TextureInformation[] Textures;

    /// <summary>
    /// Built by DelayedLoading from each distinct diffuse texture; AtlasNormal packs the matching
    /// normal maps in the same order.
    /// </summary>
    public Texture2D AtlasTexture;
    public Texture2D AtlasNormal;

    /// <summary>
    /// Opaque and transparent materials; both get the diffuse atlas and the normal atlas, and the
    /// Materials sets combine them per chunk.
    /// </summary>
    public Material AtlasMaterial;
    public Material TransparentMaterial;

    public HashSet<Vector3> ChunksSet = new HashSet<Vector3>();

    /// <summary>
    /// Queue lengths copied in each FixedUpdate for inspection; nothing else in this class reads
    /// them.
    /// </summary>
    public int GeneratingCount = 0;
    public int ToApplyCount = 0;
    /// <summary>
    /// When set, Flush logs how many edits it received and how many chunks it marked for remeshing.
    /// </summary>
    public bool DebugLog = false;


    /// <summary>
    /// Pending edits, drained and emptied by Flush(ActionThread), which records undo and raises
    /// modification events for them.
    /// </summary>
    public Queue<CKVoxelModification> _Modifications = new Queue<CKVoxelModification>();
    /// <summary>
    /// Scratch list of chunks to remesh, cleared at the start and end of each Flush and filled
    /// while the ToGenerate lock is held.
    /// </summary>
    public List<TerrainChunkRef> ModifiedChunks = new List<TerrainChunkRef>();

    public List<Texture2D> TempList = new List<Texture2D>();
    public List<Texture2D> TempNormal = new List<Texture2D>();

    /// <summary>
    /// True from the first CanStart call until DelayedLoading finishes; it keeps CanStart from
    /// starting a second load.
    /// </summary>
    [NonSerialized]
    private bool Loading = false;
    /** Chargé ? **/
    public bool IsLoaded = false;
    public float LoadingProgress = 0f;
    /// <summary>
    /// Meshes built on worker threads that wait to be handed to Unity objects; created in CanStart
    /// and only touched under its own lock.
    /// </summary>
    private Queue<TempMeshArray> ToApply;
    /// <summary>
    /// Chunks waiting to be meshed or remeshed, filled by OnChunksGenerationDone and Flush and
    /// drained by UpdateThread, each time under its own lock.
    /// </summary>
    private Queue<TerrainChunkRef> ToGenerate;

    /// <summary>
    /// Three material sets picked by the value GenerateMesh computes: 0 opaque only, 1 transparent
    /// only, 2 opaque then transparent, one material per index array.
    /// </summary>
    [HideInInspector]
    public Material[][] Materials;

    public IAction CurrentAction;

    private TempMesh TMesh;

    public override void OnInitManager(TerrainManager Manager)
    {
        base.OnInitManager(Manager);
        
        // Prefixed key under which this processor's per-block CKDatas is stored and looked up;
        // GetGenerator builds the same "CK-" name for its generator.
        InternalDataName = "CK-" + DataName;
    }

    void FixedUpdate()
    {
        // The queues are only created in CanStart, so counting them before loading finishes would
        // hit null.
        if (!IsLoaded) return;
        GeneratingCount = ToGenerate.Count;
        ToApplyCount = ToApply.Count;
    }

    public WWW GetTexture(int Id, string Side, bool Bump)
    {
        // TexturesDirectory ends with a separator, so the file name is appended inside the folder.
        // Example: Id 3, side "top", bump gives "...Textures/3_top_b". A .jpg is preferred over a
        // .png, and null is returned when neither exists.
        string Path = System.IO.Path.Combine(Directory.GetCurrentDirectory(), TexturesDirectory) + Id + "_" + Side + (Bump ? "_b" : string.Empty);
        if (File.Exists(Path + ".jpg")) return new WWW("file://" + Path + ".jpg");
        if (File.Exists(Path + ".png")) return new WWW("file://" + Path + ".png");
        return null;
    }

    /// <summary>
    /// Chargement des textures
    /// </summary>
    /// <returns></returns>
    System.Collections.IEnumerator DelayedLoading()
    {
        ////////-/Chargement des textures-\\\\\\\\
        Debug.Log("ConstructionKit : Loading Textures");

        // On the web player no files are read, so only the Textures set in the inspector are used.
        if (!Application.isWebPlayer)
        {
            string Dir = Path.Combine(Directory.GetCurrentDirectory(), TexturesDirectory);
            if (Directory.Exists(Dir))
            {
                // Texture ids are probed in order from 0, and the scan stops at the first id whose
                // top diffuse or top normal file is missing, so files on disk must be numbered
                // without gaps.
                for (int i = 0; i < 255; i++)
                {
                    WWW TopDiffuse = GetTexture(i, "top", false);
                    WWW TopBump = GetTexture(i, "top", true);
                    if (TopDiffuse == null || TopBump == null)
                    {
                        break;
                    }
                    Debug.Log("Loading Texture : " + i);
                    // Yielding a WWW suspends the coroutine until the file has been read, so
                    // .texture is ready further down.
                    yield return TopDiffuse;
                    yield return TopBump;

                    WWW BottomDiffuse = GetTexture(i, "bottom", false);
                    WWW BottomBump = GetTexture(i, "bottom", true);
                    // A face without its own diffuse and normal pair reuses the top pair; both are
                    // replaced together so a diffuse is never paired with another texture's
                    // normal.
                    if (BottomDiffuse == null || BottomBump == null)
                    {
                        BottomDiffuse = TopDiffuse;
                        BottomBump = TopBump;
                    }
                    yield return BottomDiffuse;
                    yield return BottomBump;

                    WWW SideDiffuse = GetTexture(i, "side", false);
                    WWW SideBump = GetTexture(i, "side", true);
                    if (SideDiffuse == null || SideBump == null)
                    {
                        SideDiffuse = TopDiffuse;
                        SideBump = TopBump;
                    }
                    yield return SideDiffuse;
                    yield return SideBump;

                    TextureInformation VInfo = new TextureInformation();
                    VInfo.Top = TopDiffuse.texture;
                    VInfo.TopNormal = TopBump.texture;
                    VInfo.Bottom = BottomDiffuse.texture;
                    VInfo.BottomNormal = BottomBump.texture;
                    VInfo.Side = SideDiffuse.texture;
                    VInfo.SideNormal = SideBump.texture;
                    // When the files on disk outnumber the inspector entries the array grows by
                    // one; an id below the current length overwrites the inspector entry with that
                    // index.
                    if (Textures.Length <= i)
                    {
                        Array.Resize<TextureInformation>(ref Textures, Textures.Length + 1);
                    }
                    Textures[i] = VInfo;
                }
            }
        }
        // Diffuses are deduplicated by reference, and a normal is appended only together with a
        // new diffuse, so index k in both lists belongs to the same texture and one face id serves
        // both atlases.
        List<Texture2D> TempTextures = new List<Texture2D>();
        List<Texture2D> TempNormals = new List<Texture2D>();

        foreach (TextureInformation Info in Textures)
        {
            if (Info.Top != null)
            {
                if (!TempTextures.Contains(Info.Top))
                {
                    // Example: if entry 0 uses texture A on its top and side, A gets id 0 here and
                    // the side lookup below finds the same 0 through IndexOf.
                    Info.TopId = TempTextures.Count;
                    TempTextures.Add(Info.Top);
                    if (TempNormals.Contains(Info.TopNormal)) Debug.LogError("Normal Already used :" + Info.TopNormal.name);
                    TempNormals.Add(Info.TopNormal);
                }
                else Info.TopId = TempTextures.IndexOf(Info.Top);
            }
            if (Info.Side != null)
            {
                if (!TempTextures.Contains(Info.Side))
                {
                    Info.SideId = TempTextures.Count;
                    TempTextures.Add(Info.Side);
                    if (TempNormals.Contains(Info.SideNormal)) Debug.LogError("Normal Already used :" + Info.SideNormal.name);
                    TempNormals.Add(Info.SideNormal);
                }
                else Info.SideId = TempTextures.IndexOf(Info.Side);
            }
            if (Info.Bottom != null)
            {
                if (!TempTextures.Contains(Info.Bottom))
                {
                    Info.BottomId = TempTextures.Count;
                    TempTextures.Add(Info.Bottom);
                    if (TempNormals.Contains(Info.BottomNormal)) Debug.LogError("Normal Already used :" + Info.BottomNormal.name);
                    TempNormals.Add(Info.BottomNormal);
                }
                else Info.BottomId = TempTextures.IndexOf(Info.Bottom);
            }
        }

        /////-/Création de l'Atlas\-\\\\\
        AtlasTexture = new Texture2D(2, 2);
        AtlasNormal = new Texture2D(2, 2);


        // With no textures at all, both atlases stay 2x2 placeholders and no UV rects or materials
        // are updated.
        if (TempTextures.Count > 0)
        {
            foreach (Texture2D i in TempTextures)
            {
                i.mipMapBias = -1f;
                if (i.mipmapCount > 1) Debug.LogError("Disable mimmaping on texture : " + i.name);
            }
            foreach (Texture2D i in TempNormals)
            {
                i.mipMapBias = -1f;
                if (i.mipmapCount > 1) Debug.LogError("Disable mimmaping on texture : " + i.name);
            }
            // A count mismatch is only logged; packing goes on.
            if (TempTextures.Count != TempNormals.Count) Debug.LogError("Diffuse Count != Normal Count :" + TempTextures.Count + "/" + TempNormals.Count);
            Debug.Log("ConstructionKit : Packing " + TempTextures.Count + "Textures");
            // Both atlases are packed with 64 pixels of padding; the rects from the diffuse pack
            // are used for every face UV, for the diffuse and the normal map alike.
            Rect[] Coords = AtlasTexture.PackTextures(TempTextures.ToArray(), 64);
            Rect[] temp2 = AtlasNormal.PackTextures(TempNormals.ToArray(), 64);

            // Trilinear filtering is set on both atlases, but clamp wrapping only on the diffuse
            // atlas.
            AtlasTexture.filterMode = AtlasNormal.filterMode = FilterMode.Trilinear;
            AtlasTexture.wrapMode = TextureWrapMode.Clamp;
            AtlasTexture.anisoLevel = AtlasNormal.anisoLevel = 0;
            AtlasTexture.mipMapBias = -1f;
            AtlasNormal.mipMapBias = -1f;
            AtlasTexture.Apply();
            AtlasNormal.Apply();

            //Correction bug seam
            float u = 5f / AtlasTexture.width;
            // Example: for an atlas 1024 pixels wide, u is about 0.0049, so each rect starts five
            // pixels further right while its right edge x + width stays put; v does the same
            // vertically.
            float v = 5f / AtlasTexture.height;
            for (int i = 0; i < Coords.Length; i++)
            {
                Coords[i].x += u;
                Coords[i].y += v;
                Coords[i].width -= u;
                Coords[i].height -= v;
            }

            // Each entry's face ids, set above, pick its rect; AddSide later maps per-voxel tile
            // UVs into these rects.
            foreach (TextureInformation InfoTexture in Textures)
            {
                InfoTexture.TopUv = Coords[InfoTexture.TopId];
                InfoTexture.SideUv = Coords[InfoTexture.SideId];
                InfoTexture.BottomUv = Coords[InfoTexture.BottomId];
            }

            // The shader property _BumpMap receives the normal atlas on both materials.
            if (TransparentMaterial != null)
            {
                TransparentMaterial.mainTexture = AtlasTexture;
                TransparentMaterial.SetTexture("_BumpMap", AtlasNormal);
            }
            else Debug.LogError("No Transparent Material");

            if (AtlasMaterial != null)
            {
                AtlasMaterial.mainTexture = AtlasTexture;
                AtlasMaterial.SetTexture("_BumpMap", AtlasNormal);
            }
            else Debug.LogError("No Atlas Material");
        }

        /////-/Mise a jour des Voxels\-\\\\\
        Materials = new Material[][] { new Material[] { AtlasMaterial }, new Material[] { TransparentMaterial }, new Material[] { AtlasMaterial, TransparentMaterial } };

        Debug.Log("ConstructionKit : Calculating Normals");
        // Each voxel's Id becomes its array index, which matches the type byte that CKDatas stores
        // and that GenerateChunk uses to index Voxels.
        for (int i = 0; i < this.Voxels.Length; i++)
        {
            Voxels[i].Id = i;
            foreach (TempMesh Mesh in Voxels[i].TMesh)
            {
                // A side mesh with no vertices is marked invalid, so AddSide and Check skip it
                // entirely.
                Mesh.Valid = Mesh.Vertices.Count != 0;
                Mesh.RecalculateNormals();
            }
        }
        // The update hooks are switched on only here, after the atlas UVs and voxel meshes are
        // ready.
        EnableThreadUpdateFunction = true;
        EnableUnityUpdateFunction = true;
        InterlacedUpdate = false;

        Debug.Log("ConstructionKit : Loaded");
        Loading = false;
        // From now on CanStart returns this flag, and FixedUpdate stops returning early.
        IsLoaded = true;

        yield return null;
    }

    #region BlockProcessorInterface
    public override bool OnTerrainThreadUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
    {
        // Both hooks pass on their worker's result, which is false in every path of this class.
        return UpdateThread(Thread);
    }

    public override bool OnTerrainUnityUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
    {
        return UpdateUnity(Thread);
    }

    public override bool CanStart()
    {
        // The first call starts loading and reports not ready; each later call just returns
        // IsLoaded, so the caller keeps polling until DelayedLoading completes.
        if (!Loading && !IsLoaded)
        {
            Loading = true;
            // The limit of 67 is checked against both arrays before any loading starts.
            if (this.Voxels.Length > 67)
            {
                Debug.LogError("67 Voxels Mesh Maximum");
                return false;
            }
            if (this.Textures.Length > 67)
            {
                Debug.LogError("67 Textures Maximum");
                return false;
            }
            // The queues are created before the coroutine starts, since FixedUpdate and the update
            // hooks read them once IsLoaded is set.
            ToApply = new Queue<TempMeshArray>();
            ToGenerate = new Queue<TerrainChunkRef>();
            this.StartCoroutine(this.DelayedLoading());
            // An inactive template with a CKChunkScript is registered in GameObjectPool under
            // DataName; UpdateUnity later takes chunk objects from the pool under the same name.
            GameObject Object = new GameObject();
            Object.name = DataName;
            Object.AddComponent<CKChunkScript>();
            Object.SetActive(false);
            Object.transform.parent = transform;
            Object.layer = LayerMask.NameToLayer("Chunk");
            GameObjectPool.SetDefaultObject(DataName, Object);

            return false;
        }
        return this.IsLoaded;
    }
    #endregion

    public override IWorldGenerator GetGenerator()
    {
        // The generator's data name is built the same way as InternalDataName, so both refer to
        // the same per-block data key.
        return (IWorldGenerator)new CKGenerator
        {
            Priority = Priority,
            Name = InternalName,
            DataName = "CK-" + DataName
        };
    }

    #region BlockData

    public override void OnBlockDataCreate(TerrainDatas Data)
    {
        // Registering only when the data is absent keeps an existing CKDatas for the block and
        // otherwise creates exactly one.
        CKDatas Datas = Data.GetCustomData<CKDatas>(InternalDataName);
        if (Datas == null)
        {
            Datas = new CKDatas();
            Data.RegisterCustomData(InternalDataName, Datas);
        }
    }
    #endregion

    /// <summary>
    /// Enregistre les fonctions utilisé par ConstructionKit pour Volume et GetValues
    /// </summary>
    /// <param name="Terrain"></param>
    public override void OnTerrainLoadingStart(TerrainBlock Terrain)
    {
        // The block's CKDatas.HasVolume is registered so the terrain can ask whether a voxel is
        // solid; OnTerrainThreadClose removes it again.
        CKDatas Datas = Terrain.Voxels.GetCustomData<CKDatas>(InternalDataName);

        if (Datas == null)
        {
            Debug.LogError("Can not find : " + InternalDataName);
            return;
        }

        ITerrainObject.HasVolumeDelegate VolumeDelegate = Datas.HasVolume;
        if (VolumeDelegate == null)
        {
            Debug.LogError("Invalid HasVolume delegate : " + VolumeDelegate);
            return;
        }
        Terrain.RegisterHasVolume(VolumeDelegate);
    }

    /// <summary>
    /// Quand un bloc de terrain est unregister
    /// </summary>
    /// <param name="Terrain"></param>
    public override void OnTerrainThreadClose(TerrainBlock Terrain)
    {
        CKDatas Datas = Terrain.Voxels.GetCustomData<CKDatas>(InternalDataName);
        if (Datas == null)
        {
            Debug.LogError("Can not find : " + InternalDataName);
            return;
        }
        // The delegate is rebuilt from the same CKDatas instance and method, which makes it equal
        // to the one registered at loading, so RemoveHasVolume can match it.
        ITerrainObject.HasVolumeDelegate VolumeDelegate = Datas.HasVolume;
        if (VolumeDelegate == null)
        {
            Debug.LogError("Invalid HasVolume delegate : " + VolumeDelegate);
            return;
        }
        Terrain.RemoveHasVolume(VolumeDelegate);
    }

    /// <summary>
    /// Déchargement du bloc Unity
    /// </summary>
    /// <param name="Terrain"></param>
    public override void OnTerrainUnityClose(TerrainBlock Terrain)
    {
        // UpdateUnity registers chunk scripts under the hash of InternalDataName, so the same hash
        // finds them here.
        int Id = InternalDataName.GetHashCode();
        ITerrainScript.SubScriptsContainer Scripts = Terrain.Script.GetContainer(Id, false);
        if (Scripts != null)
        {
            // The list is walked from the end, which keeps the remaining indices valid if Close
            // removes an entry.
            for (int i = Scripts.Scripts.Count - 1; i >= 0; i--)
            {
                if (Scripts.Scripts.array[i].ScriptHashCode == Id)
                {
                    Scripts.Scripts.array[i].Close(true);
                }
            }
        }
    }

    #region WorldGeneratorInterface
    public override void OnFirstChunkGenerate(ActionThread Thread, TerrainBlock RebuildingBlock, TerrainBlock Block, int ChunkId, IMeshData Data)
    {
        // The first generation passes CheckVertices true, so chunks that produce no vertices are
        // never queued for Unity.
        this.GenerateChunk(Thread, Block, ChunkId, true);
    }

    public override void OnChunksGenerationDone(TerrainBlock Terrain)
    {
        // Runs once the terrain has finished its own chunks: each chunk that holds CK data is
        // queued for meshing by UpdateThread.
        CKDatas Datas = Terrain.Voxels.GetCustomData<CKDatas>();
        if (Datas == null) return;


        TerrainChunkRef Ref = new TerrainChunkRef();
        Ref.BlockId = Terrain.BlockId;
        lock (ToGenerate)
        {
            for (int i = 0; i < Terrain.Information.TotalChunksPerBlock; i++)
            {
                if (Datas.CKChunks[i] != null)
                {
                    Ref.ChunkId = i;
                    ToGenerate.Enqueue(Ref);
                }
            }
        }
    }
    #endregion
    #region VoxelMeshGenerator

    /// <summary>
    /// Prepare la generation de meshs
    /// </summary>
    /// <param name="Thread"></param>
    /// <param name="Block"></param>
    /// <param name="ChunkId"></param>
    public void GenerateChunk(ActionThread Thread, TerrainBlock Block, int ChunkId, bool CheckVertices)
    {
        // The pool's grid is one voxel larger than a chunk on each side. Example: with 16 voxels
        // per chunk it is 18x18x18, and indices 0 and 17 hold neighbour voxels used to decide
        // which faces are hidden.
        TempVoxelPool Pool = Thread.Pool.GetData<TempVoxelPool>("TempVoxelPool", false);
        Pool.Init(TerrainManager.Instance.Informations.VoxelPerChunk + 2, TerrainManager.Instance.Informations.VoxelPerChunk + 2, TerrainManager.Instance.Informations.VoxelPerChunk + 2);

        // The static overload fills the grid and builds the mesh; its output arrays are copies
        // made with ToArray, so the pool can be closed right after.
        TempMeshArray Mesh = GenerateChunk(this, Block, ChunkId, Block.Voxels.GetCustomData<CKDatas>(this.InternalDataName), Pool.Temp, Pool.Mesh);

        Pool.Close();

            // Regenerations pass false so that an empty result is still queued; UpdateUnity then
            // applies an empty mesh, which clears a chunk whose voxels were all removed.
            if (  CheckVertices && ( Mesh.Vertices == null || Mesh.Vertices.Length == 0)) return;


            lock (ToApply)
            {
                ToApply.Enqueue(Mesh);
            }
        
    }

    public bool UpdateThread(ActionThread Thread)
    {
        TerrainChunkRef Ref = new TerrainChunkRef();
        TerrainBlock Block = null;
        // Chunks are meshed one after another until the queue is empty or the thread's time slice
        // runs out; the rest stays queued for the next update.
        while (GetNextChunkToGenerate(ref Ref))
        {
            // IsValid resolves Block through its ref argument and fails when the block is gone, so
            // chunks of blocks that were removed are dropped.
            if (Ref.IsValid(ref Block))
            {
                this.GenerateChunk(Thread, Block, Ref.ChunkId, false);
            }
            if (!Thread.HasTime()) break;
        }

        return false;
    }

    public static int GetGameObjectLayer(LayerMask mask)
    {
        
        // Returns the lowest set bit. Example: a mask value of 12 (bits 2 and 3) gives layer 2; an
        // empty mask gives -1.
        for (int i = 0; i < 32; i++)
        {
            if ((1 << i & mask.value) > 0)
            {
                return i;
            }
        }
        
        return -1;
    }
    /// <summary>
    /// Génération unity des meshs
    /// </summary>
    public bool UpdateUnity(ActionThread Thread)
    {
        TempMeshArray Temp;
        TerrainBlock Block = null;
        CKChunkScript Script;
        int Id = InternalDataName.GetHashCode();
        // The lock is held for the whole drain, so workers calling GenerateChunk wait until this
        // loop has applied everything or runs out of time.
        lock (ToApply)
        {
            while (ToApply.Count != 0)
            {
                Temp = ToApply.Dequeue();
                // Meshes for blocks that went away in the meantime are discarded.
                if (!Temp.ChunkRef.IsValid(ref Block))
                {
                    continue;
                }

                if (Temp.Vertices != null && Temp.Vertices.Length != 0)
                {
                    		
                    Block.CheckGameObject();

                    // An existing chunk object is looked up by processor hash and chunk id; a new
                    // one is only taken from the pool when none exists and the mesh isn't empty.
                    Script = Block.Script.GetSubScript<CKChunkScript>(Id, Temp.ChunkRef.ChunkId);

                    if (Script == null)
                    {
                        Script = GameObjectPool.GetGameObject(DataName).GetComponent<CKChunkScript>();
                        Script.name = DataName;
                        Script.gameObject.layer = GetGameObjectLayer(ChunkLayer); 
                        Script.Init(Id, Temp.ChunkRef.ChunkId, this, Block.Script);
                        // The object is shifted half a voxel back on every axis. Example: with
                        // Scale 2 it sits one unit below, left of and behind the chunk's world
                        // position.
                        Script.transform.position = Block.GetChunkWorldPosition(Temp.ChunkRef.ChunkId) + new Vector3(-0.5f, -0.5f, -0.5f) * TerrainManager.Instance.Informations.Scale;
                        Script.Apply(Temp);
                    }
                    else
                    {
                        Script.Apply(Temp);
                    }
                }
                else
                {
                        // Empty result: an existing chunk object receives an empty TempMeshArray,
                        // and no object is created when there was none.
                        Block.CheckGameObject();

                    Script = Block.Script.GetSubScript<CKChunkScript>(Id, Temp.ChunkRef.ChunkId);

                    if (Script != null)
                    {
                        Script.Apply(new TempMeshArray());
                    }   
                }

                // Returning mid-queue leaves the rest of ToApply for the next frame.
                if (!Thread.HasTime()) return false;
            }
           
        }
        return false;
    }

    public bool GetNextChunkToGenerate(ref TerrainChunkRef Chunk)
    {
        // Dequeues under the same lock that OnChunksGenerationDone and Flush use when they
        // enqueue.
        lock (ToGenerate)
        {
            if (ToGenerate.Count != 0)
            {
                Chunk = ToGenerate.Dequeue();
                return true;
            }
        }
        return false;
    }
    #endregion
    /// <summary>
    /// Retourne si un voxel posséde du volume
    /// </summary>
    /// <param name="Block"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="z"></param>
    /// <returns></returns>
    public bool HasVolume(TerrainBlock Block, int x, int y, int z)
    {
        CKDatas Data = Block.Voxels.GetCustomData<CKDatas>(InternalDataName);
        // Type 0 means empty; any other type counts as volume, whatever its mesh looks like.
        return Data.GetType(x, y, z) != 0;
    }

    /// <summary>
    /// Applique des modifications
    /// </summary>
    /// <param name="Modifications"></param>
    public void Flush(Queue<CKVoxelModification> Modifications, bool AddToUndoManager, bool CallEvents)
    {
        CKVoxelModification Modification;
        TerrainBlock CurrentBlock = null;
        TerrainBlock LastBlock = null;
        CKDatas CurrentDatas = null;
        TerrainChunkRef Around = new TerrainChunkRef();
        this.ModifiedChunks.Clear();


        CKFlushAction UndoAction = null;
        // Undo is recorded only when the caller asks for it and an UndoRedoProcessor exists.
        if (AddToUndoManager && UndoRedoProcessor.Instance != null) UndoAction = new CKFlushAction(this);


        byte Type = 0, Texture = 0, Rotation = 0;
        if (DebugLog) Debug.Log("Modifications.Count = " + Modifications.Count);
        int x, y, z;

        VoxelsOperator Operator = null;
        int CurrentX = 0, CurrentY = 0, CurrentZ = 0;
        // Modification coordinates arrive relative to their chunk; each one is made
        // block-relative, moved into the neighbouring block when it overflows, and given the id of
        // the chunk that really contains it.
        while (Modifications.Count != 0)
        {
            Modification = Modifications.Dequeue();

            // IsValid also sets CurrentBlock to the modification's block.
            if (!Modification.Chunk.IsValid(ref CurrentBlock)) continue;

            TerrainBlock.GetChunkStart(Modification.Chunk.ChunkId, ref CurrentX, ref CurrentY, ref CurrentZ);

            // Example: with 16 voxels per chunk, x = 3 in a chunk starting at 32 becomes 35 in the
            // block.
            Modification.x += CurrentX;
            Modification.y += CurrentY;
            Modification.z += CurrentZ;

            // The coordinates go in by ref and are then used against the returned block, so an
            // edit just past the block edge is written into the neighbour.
            CurrentBlock = CurrentBlock.GetAroundBlock(ref Modification.x, ref Modification.y, ref Modification.z) as TerrainBlock;

            if (CurrentBlock == null) continue;

            // The chunk start is recomputed for the new chunk id so that undo can convert back to
            // chunk-relative coordinates.
            Modification.Chunk.ChunkId = CurrentBlock.GetChunkIdFromVoxel(Modification.x, Modification.y, Modification.z);

            TerrainBlock.GetChunkStart(Modification.Chunk.ChunkId, ref CurrentX, ref CurrentY, ref CurrentZ);

            // CKDatas is fetched again only when the block changes, saving a lookup for runs of
            // edits in one block.
            if ((object)LastBlock != (object)CurrentBlock)
            {
                CurrentDatas = CurrentBlock.Voxels.GetCustomData<CKDatas>(InternalDataName);
                LastBlock = CurrentBlock;
            }

            CurrentDatas.GetValues(Modification.x, Modification.y, Modification.z, ref Type, ref Texture, ref Rotation);

            // The event entry is added before the unchanged-value test, so events are raised even
            // for edits that change nothing.
            if (CallEvents)
            {

                if (Operator == null) Operator = new VoxelsOperator();
                Operator.Voxels.Add(new VoxelPoint(CurrentBlock.BlockId, Modification.x, Modification.y, Modification.z, (byte)0, 0f, VoxelModificationType.ChangeTexture, false));
            }

            // Edits that leave type, texture and rotation as they were write nothing, record no
            // undo and mark no chunk.
            if (Type == Modification.Type && Texture == Modification.Texture && Rotation == Modification.Rotation) continue;


            if (UndoAction != null)
            {
                // Undo stores the chunk-relative position with the old values, then the
                // block-relative position is restored for the write below.
                Modification.x -= CurrentX;
                Modification.y -= CurrentY;
                Modification.z -= CurrentZ;
                UndoAction.Add(Modification, Type, Texture, Rotation);
                Modification.x += CurrentX;
                Modification.y += CurrentY;
                Modification.z += CurrentZ;
            }

            CurrentDatas.SetValues(Modification.x, Modification.y, Modification.z, Modification.Type, Modification.Texture, Modification.Rotation);
            // The block's data is saved only when it is marked changed.
            CurrentBlock.Voxels.Dirty = true;

            // Position inside the chunk; 0 or VoxelPerChunk - 1 means the voxel touches a
            // neighbouring chunk whose faces depend on it. Example: with 16 voxels, x = 35 gives 3
            // and x = 47 gives 15.
            x = Modification.x % TerrainManager.Instance.Informations.VoxelPerChunk;
            y = Modification.y % TerrainManager.Instance.Informations.VoxelPerChunk;
            z = Modification.z % TerrainManager.Instance.Informations.VoxelPerChunk;


            lock (ToGenerate)
            {
                if (!ModifiedChunks.Contains(Modification.Chunk)) ModifiedChunks.Add(Modification.Chunk);

                // On each axis the chunk across the touched boundary is looked up and added once,
                // so its border faces are rebuilt too.
                if (x == 0) CurrentBlock.GetAroundChunk(Modification.Chunk.ChunkId, 0, 1, 1, ref Around);
                else if (x == TerrainManager.Instance.Informations.VoxelPerChunk - 1) CurrentBlock.GetAroundChunk(Modification.Chunk.ChunkId, 2, 1, 1, ref Around);
                CheckAndAddToList(ModifiedChunks, ref Around);

                if (y == 0) CurrentBlock.GetAroundChunk(Modification.Chunk.ChunkId, 1, 0, 1, ref Around);
                else if (y == TerrainManager.Instance.Informations.VoxelPerChunk - 1) CurrentBlock.GetAroundChunk(Modification.Chunk.ChunkId, 1, 2, 1, ref Around);
                CheckAndAddToList(ModifiedChunks, ref Around);

                if (z == 0) CurrentBlock.GetAroundChunk(Modification.Chunk.ChunkId, 1, 1, 0, ref Around);
                else if (z == TerrainManager.Instance.Informations.VoxelPerChunk - 1) CurrentBlock.GetAroundChunk(Modification.Chunk.ChunkId, 1, 1, 2, ref Around);
                CheckAndAddToList(ModifiedChunks, ref Around);
            }
        }

        if (DebugLog) Debug.Log("Modified Chunks : " + ModifiedChunks.Count);


        // All event voxels go to the modification interface as one operator and are flushed at
        // once.
        if (CallEvents && Operator != null)
        {
            TerrainManager.Instance.ModificationInterface.AddOperator(Operator);
            TerrainManager.Instance.ModificationInterface.Flush(ActionProcessor.Unity, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        }

        // The affected chunks are queued for UpdateThread, which remeshes them with CheckVertices
        // false.
        lock (ToGenerate)
        {
            for (int i = 0; i < ModifiedChunks.Count; i++)
            {
                ToGenerate.Enqueue(ModifiedChunks[i]);
            }
            ModifiedChunks.Clear();
        }

        if (UndoAction != null)
        {
            // The action is added after all edits, so the whole Flush forms a single undo entry.
            UndoRedoProcessor.Instance.AddAction(UndoAction);
        }
    }

    public static void CheckAndAddToList(List<TerrainChunkRef> ModifiedChunks, ref TerrainChunkRef Around)
    {
        // IsValidID filters references that point at no chunk; Contains keeps the list free of
        // duplicates.
        if (Around.IsValidID() && !ModifiedChunks.Contains(Around)) ModifiedChunks.Add(Around);
    }

    public override IAction Flush(ActionThread Thread)
    {
        // Queued edits always record undo and raise events; the method returns null after draining
        // _Modifications.
        Flush(_Modifications, true, true);
        return null;
    }

    public byte GetValues(TerrainBlock Block, CKDatas Data, int px, int py, int pz, ref byte Type, ref byte Texture, ref byte Orientation)
    {
        // Coordinates are block-relative and may fall outside Block; when they do, GetAroundBlock
        // switches to the neighbour and that block's CKDatas is used. Returns 0 when no block is
        // found.
        TerrainBlock AbsoluteWorldBlock = Block.GetAroundBlock(ref px, ref py, ref pz) as TerrainBlock;

        if (AbsoluteWorldBlock != null)
        {
            if ((object)AbsoluteWorldBlock != (object)Block)
            {
                Data = AbsoluteWorldBlock.Voxels.GetCustomData<CKDatas>(InternalDataName);
            }

            return Data.GetValues(px, py, pz, ref Type, ref Texture, ref Orientation);
        }
        return 0;
    }

    public void SetValues(TerrainBlock Block, CKDatas Data, int px, int py, int pz, Byte Type, Byte Texture, Byte Orientation)
    {
        // Resolves the position the same way as GetValues; a write that maps to no block is
        // dropped.
        TerrainBlock AbsoluteWorldBlock = Block.GetAroundBlock(ref px, ref py, ref pz) as TerrainBlock;

        if (AbsoluteWorldBlock != null)
        {
            if ((object)AbsoluteWorldBlock != (object)Block)
            {
                Data = AbsoluteWorldBlock.Voxels.GetCustomData<CKDatas>(InternalDataName);
            }
            Data.SetValues(px, py, pz, Type, Texture, Orientation);
        }
    }

    /// <summary>
    /// Creation du mesh pour un chunk
    /// </summary>
    /// <param name="Block">Bloc</param>
    /// <param name="ChunkId">Id du chunk</param>
    /// <param name="GeneratingTMesh">là ou sera stockés les vertices et normals temporairement</param>
    /// <param name="TMesh">là ou sera stocké l'ensemble des informations pour unity</param>
    /// <returns></returns>
    public static TempMeshArray GenerateChunk(CKChunkProcessor Manager, TerrainBlock Block, int ChunkId, CKDatas CDatas, TempVoxel[][][] Temp, TempMesh TMesh)
    {
        //Variables Temporaires
        int cx, cy, cz, dx, dy, dz;
        byte Type = 0, Texture = 0, Orientation = 0;
        TempVoxel[][] dzt;
        TempVoxel[] dzyt;
        TerrainBlock CurrentBlock = null;
        TerrainBlock LastBlock = null;
        CKDatas CurrentDatas = null;
        int ChunkWorldX = 0, ChunkWorldY = 0, ChunkWorldZ = 0;
        // ChunkWorldX/Y/Z are the chunk's start inside the block; the grid below reaches one voxel
        // beyond them on every side.
        TerrainBlock.GetChunkStart(ChunkId, ref ChunkWorldX, ref ChunkWorldY, ref ChunkWorldZ);
        int HasNo = 0;
        for (cx = 0; cx < TerrainManager.Instance.Informations.VoxelPerChunk + 2; cx++)
        {
            dzt = Temp[cx];
            for (cy = 0; cy < TerrainManager.Instance.Informations.VoxelPerChunk + 2; cy++)
            {
                dzyt = dzt[cy];

                for (cz = 0; cz < TerrainManager.Instance.Informations.VoxelPerChunk + 2; cz++)
                {
                    // cx 0 maps to one voxel before the chunk start. Example: a chunk start of 16
                    // with cx 0 gives dx 15 in the same block; a start of 0 gives -1, which
                    // GetAroundBlock resolves in the neighbouring block.
                    dx = ChunkWorldX + cx - 1;
                    dy = ChunkWorldY + cy - 1;
                    dz = ChunkWorldZ + cz - 1;
                    CurrentBlock = Block.GetAroundBlock(ref dx, ref dy, ref dz) as TerrainBlock;

                    // Voxels outside any block count as empty, so faces toward a missing block are
                    // drawn.
                    if (CurrentBlock == null)
                    {

                        dzyt[cz].Type = 0;
                        continue;
                    }

                    if ((object)LastBlock != (object)CurrentBlock)
                    {
                        CurrentDatas = CurrentBlock.Voxels.GetCustomData<CKDatas>(Manager.InternalDataName);
                        LastBlock = CurrentBlock;
                    }

                    //Get le id du bloc
                    if (CurrentDatas.GetValues(dx, dy, dz, ref Type, ref Texture, ref Orientation) == 0)
                    {
                        // A GetValues result of 0 is treated as an empty voxel.
                        dzyt[cz].Type = 0;
                        continue;
                    }
                    // Init links the voxel to its type's CKVoxelInformation and its texture's
                    // TextureInformation, both read by GenerateMesh.
                    dzyt[cz].Init(Type, Texture, Orientation, Manager.Voxels[Type], Manager.Textures[Texture]);
                    // HasNo counts border voxels too, so meshing runs even when only neighbouring
                    // chunks hold voxels.
                    HasNo++;
                }
            }
        }
        TMesh.Clear();

        TempMeshArray Output = new TempMeshArray();
        // When HasNo is 0 the output keeps null arrays and only its ChunkRef, which both callers
        // treat as an empty mesh.
        Output.ChunkRef = new TerrainChunkRef(Block, ChunkId);
        if (HasNo != 0)
        {

            // Only the inner VoxelPerChunk cube is meshed; the border was loaded just for the
            // neighbour checks.
            int SX = TerrainManager.Instance.Informations.VoxelPerChunk, SY = TerrainManager.Instance.Informations.VoxelPerChunk, SZ = TerrainManager.Instance.Informations.VoxelPerChunk;


            GenerateMesh(Manager, Temp, TMesh, ref Output, SX, SY, SZ, ChunkWorldX, ChunkWorldY, ChunkWorldZ, TerrainManager.Instance.Informations.Scale);


            // Tangents are computed once, after every side has been added.
            TMesh.RecalculateTangents();


            Output.Vertices = TMesh.Vertices.ToArray();
            Output.Uvs = TMesh.Uvs.ToArray();
            Output.Tangents = TMesh.Tangents.ToArray();
            Output.Normals = TMesh.Normals.ToArray();


        }

        return Output;
    }

    /// <summary>
    /// Génération des polygones
    /// </summary>
    /// <param name="Data">Ou sera stocké les vertices et les smoothnormals</param>
    /// <param name="GeneratingTMesh">Ou seront stockés les vertices</param>
    /// <param name="SizeX"></param>
    /// <param name="SizeY"></param>
    /// <param name="SizeZ"></param>
    public static void GenerateMesh(CKChunkProcessor Manager, TempVoxel[][][] Temp, TempMesh Data, ref TempMeshArray TempMesh, int SizeX, int SizeY, int SizeZ, int ChunkWorldX = 0, int ChunkWorldY = 0, int ChunkWorldZ = 0, float Scale = 1f)
    {
        byte Rotation = 0;
        int cx, cy, cz;
        TempVoxel[][] dzt;
        TempVoxel[] CurrentLineZ;
        TempVoxel CurrentVoxel;
        TextureInformation CurrentTexture;
        CKVoxelInformation Current, TmpInfo;
        int dx, dy, dz;
        int yaw = 0;


        //Données temporaires
        int id = 0;
        int Get = -1;
        // Two passes over the chunk: pass 0 meshes voxels whose TextureType is 0 and pass 1 those
        // whose TextureType is 1; vertices pile up in one shared list while the indices are split
        // per pass.
        TempMesh.Indices = new int[2][];
        for (int i = 0; i <= 1; i++)
        {
            // Pass 0's indices are saved as index array 0 before pass 1 clears the list.
            if (i == 1)
                TempMesh.Indices[0] = Data.Indices.ToArray();
            Data.Indices.Clear();
            for (cx = 1; cx < SizeX + 1; cx++)
            {
                dzt = Temp[cx];
                dx = cx - 1;
                int TextX = cx + ChunkWorldX;
                for (cy = 1; cy < SizeY + 1; cy++)
                {

                    CurrentLineZ = dzt[cy];
                    dy = cy - 1;
                    int TextY = cy + ChunkWorldY;
                    for (cz = 1; cz < SizeZ + 1; cz++)
                    {
                        CurrentVoxel = CurrentLineZ[cz];
                        if (CurrentVoxel.Type == 0 || (int)CurrentVoxel.TInfo.TextureType != i) continue;

                        // Get records which passes met voxels: it ends at 0 when pass 1 met none,
                        // at 2 when both passes met voxels, at 1 when pass 0 met none and pass 1
                        // exactly one, and at 2 when pass 1 met several with pass 0 empty.
                        if (i == 0)
                            Get = 0;
                        else if (Get == -1)
                            Get = 1;
                        else
                            Get = 2;

                        dz = cz - 1;
                        int WorldZ = cz + ChunkWorldZ;
                        // Current and CurrentTexture come from Init in GenerateChunk; each solid
                        // voxel also gets its Center part with the top UVs, whatever its
                        // neighbours.
                        Current = CurrentVoxel.Info;
                        CurrentTexture = CurrentVoxel.TInfo;


                        Rotation = CurrentVoxel.Rotation;
                        yaw = 90 * Rotation;


                        //Detection des 6 faces
                        //////////////////Back
                        if (CurrentLineZ[cz - 1].Type == 0)
                        {
                            // Against an empty neighbour the face is always added; GetSide turns
                            // the world direction into the voxel's own side index under its
                            // rotation.
                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Backward, Rotation);
                            AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Backward, Scale);
                        }
                        else
                        {
                            // A solid neighbour can hide the face only through Check, and only if
                            // it has this voxel's TextureType, so opaque next to transparent keeps
                            // its face. The neighbour's facing side is found with the opposite
                            // direction and its own rotation.
                            TempVoxel CurrentI = CurrentLineZ[cz - 1];
                            TmpInfo = CurrentI.Info;

                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Backward, Rotation);
                            if (TmpInfo == null || CurrentI.TInfo.TextureType != CurrentTexture.TextureType)
                            {
                                AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Backward, Scale);
                            }
                            else Check(Data, CurrentTexture, Current, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], TmpInfo.GetMesh(CKVoxelInformation.Forward, CurrentI.Rotation), TmpInfo, Rotation, CurrentI.Rotation, CKVoxelInformation.Backward, Scale);
                        }
                        //////////////////Right
                        if (Temp[cx + 1][cy][cz].Type == 0)
                        {
                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Right, Rotation);
                            AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Right, Scale);
                        }
                        else
                        {
                            // Same rule along +x; the neighbour's Left side faces this voxel.
                            TempVoxel CurrentI = Temp[cx + 1][cy][cz];
                            TmpInfo = CurrentI.Info;

                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Right, Rotation);
                            if (TmpInfo == null || CurrentI.TInfo.TextureType != CurrentTexture.TextureType)
                            {
                                AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Right, Scale);
                            }
                            else Check(Data, CurrentTexture, Current, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], TmpInfo.GetMesh(CKVoxelInformation.Left, CurrentI.Rotation), TmpInfo, Rotation, CurrentI.Rotation, CKVoxelInformation.Right, Scale);
                        }
                        //////////////////Front
                        if (CurrentLineZ[cz + 1].Type == 0)
                        {
                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Forward, Rotation);
                            AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Forward, Scale);
                        }
                        else
                        {
                            // Same rule along +z, against the neighbour's Backward side.
                            TempVoxel CurrentI = CurrentLineZ[cz + 1];
                            TmpInfo = CurrentI.Info;

                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Forward, Rotation);
                            if (TmpInfo == null || CurrentI.TInfo.TextureType != CurrentTexture.TextureType)
                            {
                                AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Forward, Scale);
                            }
                            else Check(Data, CurrentTexture, Current, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], TmpInfo.GetMesh(CKVoxelInformation.Backward, CurrentI.Rotation), TmpInfo, Rotation, CurrentI.Rotation, CKVoxelInformation.Forward, Scale);
                        }
                        //////////////////Left
                        if (Temp[cx - 1][cy][cz].Type == 0)
                        {
                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Left, Rotation);
                            AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Left, Scale);
                        }
                        else
                        {
                            // Same rule along -x, against the neighbour's Right side.
                            TempVoxel CurrentI = Temp[cx - 1][cy][cz];
                            TmpInfo = CurrentI.Info;

                            id = CKVoxelInformation.GetSide(CKVoxelInformation.Left, Rotation);
                            if (TmpInfo == null || CurrentI.TInfo.TextureType != CurrentTexture.TextureType)
                            {
                                AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Left, Scale);
                            }
                            else Check(Data, CurrentTexture, Current, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.SideUv, Current.TMesh[id], TmpInfo.GetMesh(CKVoxelInformation.Right, CurrentI.Rotation), TmpInfo, Rotation, CurrentI.Rotation, CKVoxelInformation.Left, Scale);

                        }

                        //////////////////Center
                        AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.TopUv, Current.TMesh[CKVoxelInformation.Center], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Center, Scale);
                        //////////////////Top
                        if (dzt[cy + 1][cz].Type == 0)
                        {
                            // Top and bottom use fixed side indices instead of GetSide, since the
                            // rotation only turns around the vertical axis.
                            AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.TopUv, Current.TMesh[CKVoxelInformation.Top], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Top, Scale);
                        }
                        else
                        {
                            // The voxel above is compared through its Bottom side, and the one
                            // below (further down) through its Top side.
                            TempVoxel CurrentI = dzt[cy + 1][cz];
                            TmpInfo = CurrentI.Info;
                            if (TmpInfo == null || CurrentI.TInfo.TextureType != CurrentTexture.TextureType)
                            {
                                AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.TopUv, Current.TMesh[CKVoxelInformation.Top], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Top, Scale);
                            }
                            else Check(Data, CurrentTexture, Current, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.TopUv, Current.TMesh[CKVoxelInformation.Top], TmpInfo.TMesh[CKVoxelInformation.Bottom], TmpInfo, Rotation, CurrentI.Rotation, CKVoxelInformation.Top, Scale);

                        }
                        //////////////////Bottom
                        if (dzt[cy - 1][cz].Type == 0)
                        {
                            AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.BottomUv, Current.TMesh[CKVoxelInformation.Bottom], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Bottom, Scale);
                        }
                        else
                        {
                            TempVoxel CurrentI = dzt[cy - 1][cz];
                            TmpInfo = CurrentI.Info;
                            if (TmpInfo == null || CurrentI.TInfo.TextureType != CurrentTexture.TextureType)
                            {
                                AddSide(Data, CurrentTexture, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.BottomUv, Current.TMesh[CKVoxelInformation.Bottom], Current.NoisePosition, 90 * Rotation, CKVoxelInformation.Bottom, Scale);
                            }
                            else Check(Data, CurrentTexture, Current, TextX, TextY, WorldZ, dx, dy, dz, ref id, CurrentTexture.BottomUv, Current.TMesh[CKVoxelInformation.Bottom], TmpInfo.TMesh[CKVoxelInformation.Top], TmpInfo, Rotation, CurrentI.Rotation, CKVoxelInformation.Bottom, Scale);
                        }


                    }
                }
            }
        }
        // A chunk whose inner cube holds no voxel of either pass still uses material set 0.
        if (Get == -1) Get = 0;
        // When Get is 1 there are no opaque indices, so the transparent indices also fill index
        // array 0.
        if (Get != 0)
            TempMesh.Indices[1] = Data.Indices.ToArray();
        if (Get == 1)
            TempMesh.Indices[0] = TempMesh.Indices[1];
        // Sets 0 and 1 hold one material and set 2 holds two, in line with the index arrays
        // prepared above.
        TempMesh.Materials = Manager.Materials[Get];
    }

    public static void Check(TempMesh Data, TextureInformation CurrentTexture, CKVoxelInformation Current, int WorldX, int WorldY, int WorldZ, int x, int y, int z, ref int CurrentIndice, Rect Uv, TempMesh Side, TempMesh Oposite, CKVoxelInformation Around, byte RotationA, byte RotationB, int SideId, float Scale)
    {
        // The side is skipped when it has no vertices, when a full face meets a full face, when a
        // medium face meets a full face, or when two voxels with the same information and rotation
        // meet on a side flagged OpositeFace; otherwise it is added like an open face.
        if (!Side.Valid || (Side.FullFace && Oposite.FullFace) || (Side.MediumFace && Oposite.FullFace) || (Current == Around && Side.OpositeFace && RotationA == RotationB)) return;

        AddSide(Data, CurrentTexture, WorldX, WorldY, WorldZ, x, y, z, ref CurrentIndice, Uv, Side, Current.NoisePosition, RotationA * 90, SideId, Scale);
    }

    /// <summary>
    /// Permet d'ajouter un side au mesh finale
    /// </summary>
    /// <param name="Data">la ou seront stockés les vertices</param>
    /// <param name="OutputData">la ou les triangles seront stockés</param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="z"></param>
    /// <param name="CurrentIndice">Indices acutel</param>
    /// <param name="Type">Type de texture</param>
    /// <param name="Texture"></param>
    /// <param name="Side">la ou est stocké les informations propre au cube (vertices, triangles indices) "CUBE"</param>
    public static void AddSide(TempMesh Data, TextureInformation CurrentTexture, int WorldX, int WorldY, int WorldZ, int x, int y, int z, ref int CurrentIndice, Rect Uv, TempMesh Side, bool Noise, int Rotation, int SideId, float Scale)
    {
        // An invalid side adds nothing and leaves CurrentIndice unchanged.
        if (!Side.Valid) return;
        // The side's indices follow the vertices already emitted (the callers' counter also holds side ids).
        CurrentIndice = Data.Vertices.Count;
        // Vertices are offset by the voxel's chunk-local position, then multiplied by Scale.
        int Count = Side.Vertices.Count;
        float xOffset = 0, yOffset = 0, zOffset = 0;

        Vector3 V = new Vector3();
        Vector2 UVc = new Vector2();

        if (Rotation == 0)
        {
            for (int i2 = 0; i2 < Count; i2++)
            {
                V = Side.Vertices[i2];
                V.x += x + xOffset;
                V.y += y + yOffset;
                V.z += z + zOffset;
                V *= Scale;
                Data.Vertices.Add(V);
            }
            for (int i2 = 0; i2 < Count; i2++)
            {
                Data.Normals.Add(Side.Normals[i2]);
            }
        }
        else
        {
            // Turning around the vertical axis moves a unit-cube side out of [0,1], and the
            // offsets bring it back. Example: at 90 degrees the corner (1,0,0) turns to (0,0,-1),
            // and zOffset 1 returns it to (0,0,0); 180 needs both offsets, 270 only x.
            if (Rotation == 90)
            {
                zOffset += 1;
            }
            else if (Rotation == 180)
            {
                zOffset += 1;
                xOffset += 1;
            }
            else if (Rotation >= 270)
            {
                xOffset += 1;
            }
            // Normals are turned by the same quaternion as the vertices, so shading follows the
            // rotation.
            var quat = Quaternion.AngleAxis(Rotation, Vector3.up);
            for (int i2 = 0; i2 < Count; i2++)
            {
                V = quat * Side.Vertices[i2];
                V.x += x + xOffset;
                V.y += y + yOffset;
                V.z += z + zOffset;
                V *= Scale;
                Data.Vertices.Add(V);
            }
            for (int i2 = 0; i2 < Count; i2++)
            {
                Data.Normals.Add(quat * Side.Normals[i2]);
            }
        }
        for (int i2 = 0; i2 < Count; i2++)
        {
            if (SideId == CKVoxelInformation.Backward)
            {
                // World-space UVs: the position modulo TilingBlockSize picks a tile within a
                // repeat of that many blocks. Example: a size of 4 and WorldX 6 give (2 + u) / 4,
                // between 0.5 and 0.75.
                UVc.x = ((WorldX % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                UVc.y = ((WorldY % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
            }
            else if (SideId == CKVoxelInformation.Right)
            {
                UVc.x = ((WorldZ % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                UVc.y = ((WorldY % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
            }
            else if (SideId == CKVoxelInformation.Left)
            {
                // int.MaxValue - coordinate - 2 makes the tile index fall as the coordinate rises,
                // mirroring the pattern, while keeping the dividend positive for ordinary
                // coordinates. Example: with size 4 it gives 1 at 0, 0 at 1 and 3 at 2.
                UVc.x = (((int.MaxValue - WorldZ - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                UVc.y = ((WorldY % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
            }
            else if (SideId == CKVoxelInformation.Forward)
            {
                UVc.x = (((int.MaxValue - WorldX - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                UVc.y = ((WorldY % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
            }
            else if (SideId == CKVoxelInformation.Top)
            {
                // Top faces swap and mirror their axes per rotation so the texture pattern turns
                // with the voxel.
                if (Rotation == 0)
                {
                    UVc.x = ((WorldX % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = ((WorldZ % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
                else if (Rotation == 90)
                {
                    UVc.x = (((int.MaxValue - WorldZ - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = ((WorldX % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
                else if (Rotation == 180)
                {
                    UVc.x = (((int.MaxValue - WorldX - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = (((int.MaxValue - WorldZ - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
                else
                {
                    UVc.x = ((WorldZ % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = (((int.MaxValue - WorldX - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
            }

            else
            {
                // Every remaining side id, Bottom and Center included, uses this mapping.
                if (Rotation == 0)
                {
                    UVc.x = ((WorldZ % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = ((WorldX % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
                else if (Rotation == 90)
                {
                    UVc.x = ((WorldX % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = (((int.MaxValue - WorldZ - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
                else if (Rotation == 180)
                {
                    UVc.x = (((int.MaxValue - WorldZ - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = (((int.MaxValue - WorldX - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
                else
                {
                    UVc.x = (((int.MaxValue - WorldX - 2) % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].x) / (float)CurrentTexture.TilingBlockSize;
                    UVc.y = ((WorldZ % CurrentTexture.TilingBlockSize) + Side.Uvs[i2].y) / (float)CurrentTexture.TilingBlockSize;
                }
            }
            // The tile UV in 0..1 is squeezed into the face's atlas rect. Example: rect x 0.25,
            // width 0.125 and tile u 0.5 give 0.3125.
            UVc.x *= Uv.width;
            UVc.y *= Uv.height;

            UVc.x += Uv.x;
            UVc.y += Uv.y;
            Data.Uvs.Add(UVc);
        }
        // Indices are shifted by the vertex count from before this side, so they point at the
        // vertices just added.
        Count = Side.Indices.Count;
        for (int i3 = 0; i3 < Count; i3++)
        {
            Data.Indices.Add(Side.Indices[i3] + CurrentIndice);
        }
        CurrentIndice += Side.Vertices.Count;
    }
}
