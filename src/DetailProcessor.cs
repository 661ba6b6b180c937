/*
 * Places small detail meshes on terrain voxels and builds one combined mesh per chunk for each
 * group of related details. Each block keeps a byte per voxel in a SimpleTypeDatas stored under
 * InternalDataName, where the value is a detail index plus one and 0 means empty. OnInitManager
 * must run first: it numbers the details, merges their materials into one shared list with a
 * shader property code for each, and groups details at the same LOD that share a material.
 * GenerateMesh then goes through GenerateMeshId, GetProperties and GenerateDetailMesh to build the
 * geometry. ApplyMesh turns the result into pooled DetailsScript objects, and ApplyPoint or
 * OnFlushVoxels edit the voxel bytes and queue chunks for a rebuild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TerrainEngine;

[AddComponentMenu("TerrainEngine/Processors/Details")]
public class DetailProcessor : IViewableProcessor
{
    /// <summary>
    /// Shader property ids shared by every instance. They stay 0 until OnInitManager fills them.
    /// </summary>
    public static int _ColorId = 0;
    public static int _CutoffId = 0;
    public static int _FadeColorId = 0;
    /// <summary>
    /// Passed to the generator in GetGenerator through an explicit cast to VectorI2.
    /// </summary>
    public Vector2 Density;

    /// <summary>
    /// Supplies the Details list. The Details property dereferences it with no null check.
    /// </summary>
    public DetailsContainer Container;

    /// <summary>
    /// MaterialsInfo
    /// </summary>
    public List<MaterialInfo> MaterialsInfo;

    /// <summary>
    /// Detail Materials
    /// </summary>
    List<Material> DetailMaterials;

    /// <summary>
    /// Runs parallel to DetailMaterials, one code per merged material: 1 = has the LOD fade
    /// property, 2 = _Cutoff, 3 = _FadeColor, 4 = _Color, 0 = none of them.
    /// </summary>
    SList<byte> DetailMaterialsProperty;

    /// <summary>
    /// Cache of material subsets, one entry per pattern of active materials. It is only touched
    /// inside the lock in GetProperties.
    /// </summary>
    public List<MaterialProperties> MaterialsProperties = new List<MaterialProperties>(5);

    /// <summary>
    /// Reassigned from PoolManager at every GenerateMeshId call.
    /// </summary>
    public PoolInfoRef TempDetailsDataInfo;

    /// <summary>
    /// Access to Details Objects
    /// </summary>
    public List<DetailInfo> Details { get { return Container.Details; } }

    /// <summary>
    /// Returns null when there is no container or no detail has that name.
    /// </summary>
    public DetailInfo GetInfo(string Name)
    {
        if (Container != null)
            return Container.GetInfo(Name);
        return null;
    }

    /// <summary>
    /// Get MaterialInfo a specific material by its Id
    /// </summary>
    /// <param name="InstanceId"></param>
    /// <returns></returns>
    public int GetMaterialInfo(int InstanceId, ref bool CanCastShadow, ref bool CanReceiveShadow)
    {
        // Searches from the end and returns the index of the last entry with this InstanceId. The
        // two ref flags are written only on a hit, so on a miss they keep whatever the caller
        // passed in.
        if (MaterialsInfo == null)
            return -1;

        for (int i = MaterialsInfo.Count - 1; i >= 0; i--)
        {
            if (MaterialsInfo[i].InstanceId == InstanceId)
            {
                CanCastShadow = MaterialsInfo[i].CanCastShadow;
                CanReceiveShadow = MaterialsInfo[i].CanReceiveShadow;
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Get MaterialInfo a specific material by its Id
    /// </summary>
    /// <param name="InstanceId"></param>
    /// <returns></returns>
    public int GetMaterialInfo(int InstanceId)
    {
        if (MaterialsInfo == null)
            return -1;

        for (int i = MaterialsInfo.Count - 1; i >= 0; i--)
        {
            if (MaterialsInfo[i].InstanceId == InstanceId)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Only materials with at least one shadow option turned off are stored. Asking for both
    /// options on removes an existing entry, or adds nothing, so a missing entry means both are
    /// allowed.
    /// </summary>
    public void SetMaterialInfo(int InstanceId, bool CanCastShadow, bool CanReceiveShadow)
    {
        int Id = GetMaterialInfo(InstanceId);
        if (Id == -1)
        {
            if (CanCastShadow && CanReceiveShadow)
                return;

            MaterialInfo Info = new MaterialInfo();
            Info.CanCastShadow = CanCastShadow;
            Info.CanReceiveShadow = CanReceiveShadow;
            Info.InstanceId = InstanceId;
            MaterialsInfo.Add(Info);
        }
        else
        {
            if (CanCastShadow && CanReceiveShadow)
                MaterialsInfo.RemoveAt(Id);
            else
            {
                // MaterialInfo is a struct, so the copy must be written back into the list for the
                // change to last.
                MaterialInfo Info = MaterialsInfo[Id];
                Info.CanCastShadow = CanCastShadow;
                Info.CanReceiveShadow = CanReceiveShadow;
                MaterialsInfo[Id] = Info;
            }
        }
    }

    public override void OnInitManager(TerrainManager Manager)
    {
        base.OnInitManager(Manager);

        // This key is used for the GameObject pool, for the per-block custom data and, through its
        // hash, for the script containers. GetGenerator builds the same string, so the generator
        // and this processor share one data set.
        InternalDataName = "Details-" + DataName;

        // An inactive template holding a DetailsScript is made a child of this processor and
        // registered as the pool default. ApplyMesh then takes its instances from the pool.
        GameObject Init = new GameObject();
        Init.AddComponent<DetailsScript>();
        Init.transform.parent = transform;
        Init.SetActive(false);
        GameObjectPool.SetDefaultObject(InternalDataName, Init);


        _ColorId = Shader.PropertyToID("_Color");
        _CutoffId = Shader.PropertyToID("_Cutoff");
        _FadeColorId = Shader.PropertyToID("_FadeColor");

        if (Container == null || Container.Details == null)
        {
            Debug.LogError("No Objects in DetailsProcessor.");
        }

        // Voxels store a detail index plus one in a byte, and GenerateMesh casts ids to byte, so
        // more than 255 details cannot be addressed. This case is only logged.
        if (Details.Count > 255)
        {
            Debug.LogError("Details : 255 Mesh maximum.");
        }

        DetailMaterials = new List<Material>(10);
        DetailMaterialsProperty = new SList<byte>(10);

        // Start Loading Materials
        for (int i = 0; i < Details.Count; i++)
        {
            DetailInfo Info = Details[i];
            // ObjectId always equals the list index. RelationId is reset to -1 so the grouping
            // below starts over.
            Info.ObjectId = i;
            Info.RelationId = -1;
            Info.ExtractMesh();
            if (Container.DetailsNoises != null)
                Info.NoiseScaleModule = Container.DetailsNoises.Container.GetNoiseModule(Info.NoiseNameScale);

            if (Info.Data == null)
            {
                Debug.LogError("Invalid Detail Mesh : " + Info.Name);
                continue;
            }

            // Each material slot is merged by reference into the shared list, and MaterialId[m] is
            // given the global index. For example, detail A with [grass, flower] gets [0,1], and a
            // later detail B with [grass] gets [0].
            for (int m = 0; m < Info.MaterialId.Length; m++)
            {
                if (Info.Data == null || Info.Data.CMaterials == null ||
                    Info.Data.CMaterials[m] == null)
                    continue;

                int Id = DetailMaterials.IndexOf(Info.Data.CMaterials[m]);
                if (Id < 0)
                {
                    Id = DetailMaterials.Count;
                    DetailMaterials.Add(Info.Data.CMaterials[m]);
                    // The property code is picked from the first check that matches, in this
                    // order. The fade name comes from the LOD of the first detail that brings in
                    // the material.
                    if (Info.Data.CMaterials[m].HasProperty(LOD[Info.LODLevel].FadePropertyName))
                        DetailMaterialsProperty.Add(1);
                    else if (Info.Data.CMaterials[m].HasProperty(_CutoffId))
                        DetailMaterialsProperty.Add(2);
                    else if (Info.Data.CMaterials[m].HasProperty(_FadeColorId))
                        DetailMaterialsProperty.Add(3);
                    else if (Info.Data.CMaterials[m].HasProperty(_ColorId))
                        DetailMaterialsProperty.Add(4);
                    else
                        DetailMaterialsProperty.Add(0);
                }
                Info.MaterialId[m] = Id;
            }
        }

        /// Generate O.O
        foreach (DetailInfo Info in Details)
        {
            // Details with RelationId -1 act as group heads. Another detail at the same LOD that
            // shares any material with a head is tagged with the head's id (detail 0 included)
            // and listed in its Relations, so one mesh is built per group.
            if (Info.RelationId != -1)
                continue;

            foreach (DetailInfo SubInfo in Details)
            {
                if (SubInfo == Info)
                    continue;

                if (IsSharingSameMaterial(Info, SubInfo) && Info.LODLevel == SubInfo.LODLevel)
                {
                    // Example: details 0 and 2 share material 0 at LOD 0. Detail 2 gets RelationId
                    // 0 and detail 0's Relations gains 2. GenerateMesh then skips 2 and builds it
                    // through 0.
                    SubInfo.RelationId = Info.GetObjectId();
                    Details[SubInfo.RelationId].Relations.Add(SubInfo.ObjectId);
                }
            }
        }
    }

    /// <summary>
    /// Makes sure every block has the per-voxel detail data. An existing instance is kept as it is.
    /// </summary>
    public override void OnBlockDataCreate(TerrainDatas Data)
    {
        SimpleTypeDatas GData = Data.GetCustomData<SimpleTypeDatas>(InternalDataName);
        if (GData == null)
        {
            GData = new SimpleTypeDatas();
            Data.RegisterCustomData(InternalDataName, GData);
        }
    }

    /// <summary>
    /// Returns true as soon as the two details have any global material index in common. This
    /// compares every pair of slots.
    /// </summary>
    public bool IsSharingSameMaterial(DetailInfo Info, DetailInfo SubInfo)
    {
        foreach (int Id in Info.MaterialId)
        {
            foreach (int SubId in SubInfo.MaterialId)
            {
                if (Id == SubId)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Outside the editor, the scene object each detail was set up from is destroyed before the
    /// base start runs. In the editor these objects stay.
    /// </summary>
    public override void OnStart()
    {
        // Destroy template object templates pool
        if (!Application.isEditor)
        {
            foreach (DetailInfo Info in Details)
            {
                if (Info != null && Info.Object != null)
                    DestroyImmediate(Info.Object.gameObject);
            }
        }

        base.OnStart();
    }

    /// <summary>
    /// The generator gets the same "Details-" data name as InternalDataName, together with the live
    /// Details list.
    /// </summary>
    public override IWorldGenerator GetGenerator()
    {
        return new DetailsGenerator()
        {
            Density = (VectorI2)Density,
            Name = InternalName,
            DataName = "Details-" + DataName,
            DetailsObjects = Details
        };
    }

    /// <summary>
    /// GenerateId 0 rebuilds every group head at this LOD. Any other id rebuilds only that detail's
    /// group. Because detail 0 is also a valid head id, a request for 0 always takes the full path.
    /// </summary>
    public override void GenerateMesh(ActionThread Thread, TerrainBlock Block, int ChunkId, Stack<TempMeshDataId> MDatas, int GenerateId, int LODLevel)
    {
        if (Block.Voxels == null)
            return;

        if (GenerateId == 0)
        {
            DetailInfo Info ;
            SimpleTypeDatas DData = Block.Voxels.GetCustomData<SimpleTypeDatas>(InternalDataName);

            int ChunkX = 0;
            int ChunkY = 0;
            int ChunkZ = 0;
            // The chunk index is split into local chunk coordinates, which are scaled to a voxel
            // start. For example, 16 voxels per chunk and chunk (1,0,2) give a start of (16,0,32).
            TerrainChunk.GetChunkLocal(Block.Information.ChunkPerBlock, ref ChunkX, ref ChunkY, ref ChunkZ, ChunkId);
            int Per = Block.Information.VoxelPerChunk;

            // This scratch container comes from the thread's pool. It is cleared between heads and
            // closed after the loop.
            TempSimpleTypeContainer TempObjects = Thread.Pool.GetData<TempSimpleTypeContainer>("TempSimpleTypeContainer", false);
            for (int i = 0; i < Details.Count; i++)
            {
                Info = Details[i];
                if (Info.RelationId != -1)
                    continue;
                if (Details[i].LODLevel != LODLevel)
                    continue;

                TempMeshDataId Data = new TempMeshDataId();
                Data.GenerateId = Info.ObjectId;
                Data.ChunkRef = new TerrainChunkRef(Block, ChunkId);
                // GenerateMeshId returns null when the chunk holds no objects of this group. The
                // result is still registered and pushed, so ApplyMesh can close a script that
                // already exists for this tag.
                Data.MeshId = RegisterMeshData(GenerateMeshId(Block, ChunkId, DData, Info.ObjectId, ChunkX * Per, ChunkY * Per, ChunkZ * Per, TempObjects));
                Data.LODLevel = (byte)LODLevel;
                TempObjects.Clear();
                // MDatas can be reached from several threads, so each push is locked.
                lock (MDatas) MDatas.Push(Data);
            }
            TempObjects.Close();
        }
        else
        {
            if (Details[GenerateId].LODLevel != LODLevel)
                return;

            SimpleTypeDatas DData = Block.Voxels.GetCustomData<SimpleTypeDatas>(InternalDataName);

            int ChunkX = 0;
            int ChunkY = 0;
            int ChunkZ = 0;
            TerrainChunk.GetChunkLocal(Block.Information.ChunkPerBlock, ref ChunkX, ref ChunkY, ref ChunkZ, ChunkId);
            int Per = Block.Information.VoxelPerChunk;

            TempSimpleTypeContainer TempObjects = Thread.Pool.GetData<TempSimpleTypeContainer>("TempSimpleTypeContainer", false);
            TempMeshDataId Data = new TempMeshDataId();
            Data.GenerateId = GenerateId;
            Data.ChunkRef = new TerrainChunkRef(Block, ChunkId);
            Data.MeshId = RegisterMeshData(GenerateMeshId(Block, ChunkId, DData, (byte)GenerateId, ChunkX * Per, ChunkY * Per, ChunkZ * Per, TempObjects));
            Data.LODLevel = (byte)LODLevel;
            lock (MDatas) MDatas.Push(Data);
            TempObjects.Close();
        }
    }

    public override bool IsValidAddon(string AddonName)
    {
        return AddonName == "DetailProcessor";
    }

    /// <summary>
    /// Looks for a cached entry with MatCount materials whose allowed pattern matches the nonzero
    /// entries of ActiveMaterials. If none fits, it builds one. Example: with 4 materials and
    /// ActiveMaterials [12,0,6,0], MatCount is 2, AllowedMaterials is [T,F,T,F], and Materials is
    /// [mat0, mat2] with their property codes.
    /// </summary>
    public MaterialProperties GetProperties(int MatCount, int[] ActiveMaterials, int TotalMaterials)
    {
        lock (MaterialsProperties)
        {
            MaterialProperties Result;

            int I = 0;
            int Id = 0;
            if (MaterialsProperties.Count != 0)
            {
                for (int i = MaterialsProperties.Count - 1; i >= 0; i--)
                {
                    if (MaterialsProperties[i].Materials.Length != MatCount)
                        continue;

                    Result = MaterialsProperties[i];
                    for (I = 0; I < TotalMaterials; I++)
                    {
                        if ((ActiveMaterials[I] != 0) != Result.AllowedMaterials[I])
                        {
                            I = -1;
                            break;
                        }
                    }

                    if (I != -1)
                    {
                        return Result;
                    }
                }
            }

            Result = new MaterialProperties();
            Result.Materials = new Material[MatCount];
            Result.Properties = new byte[MatCount];
            Result.AllowedMaterials = new bool[TotalMaterials];

            Id = 0;

            for (I = 0; I < TotalMaterials; I++)
            {
                // The assignment stores the allowed flag and tests it at the same time. Selected
                // materials are packed in ascending global order.
                if (Result.AllowedMaterials[I] = ActiveMaterials[I] != 0)
                {
                    Result.Materials[Id] = DetailMaterials[I];
                    Result.Properties[Id] = DetailMaterialsProperty.array[I];
                    Id++;
                }
            }

            // Entries stay cached for the processor's lifetime and are shared by every mesh with
            // the same pattern. GenerateMeshId later writes the same materials into Materials
            // again, in the same order.
            MaterialsProperties.Add(Result);
            return Result;
        }
    }

    /// <summary>
    /// Pooled scratch data for one mesh build. ActiveSubMeshs counts the placed objects of each
    /// detail. Objects lists those objects for each detail. ActiveMaterials first holds the index
    /// count of each global material and is then changed into its output submesh slot.
    /// </summary>
    public class TempDetailsData : IPoolable
    {
        // Properties
        public int[] ActiveSubMeshs;
        public int[] ActiveMaterials;
        public SList<BiomeData.SimpleTempObject>[] Objects;

        public TempDetailsData()
        {

        }

        /// <summary>
        /// The arrays are reallocated only when the size changes. Otherwise the lists are emptied
        /// and keep their capacity.
        /// </summary>
        public void ClearObjects(int Size)
        {
            if (Objects == null || Objects.Length != Size)
            {
                Objects = new SList<BiomeData.SimpleTempObject>[Size];

                Size--;
                for (; Size >= 0; Size--)
                {
                    Objects[Size] = new SList<BiomeData.SimpleTempObject>(100);
                }
            }
            else
            {
                Size--;
                for (; Size >= 0; Size--)
                {
                    Objects[Size].ClearFast();
                }
            }
        }

        /// <summary>
        /// When the size is the same, the array is zeroed in place rather than reallocated.
        /// </summary>
        public void ClearSubMesh(int Size)
        {
            if (ActiveSubMeshs == null || ActiveSubMeshs.Length != Size)
            {
                ActiveSubMeshs = new int[Size];
            }
            else
            {
                Size--;
                for (; Size >= 0; Size--)
                {
                    ActiveSubMeshs[Size] = 0;
                }
            }
        }

        /// <summary>
        /// When the size is the same, the array is zeroed in place rather than reallocated.
        /// </summary>
        public void ClearMaterials(int Size)
        {
            if (ActiveMaterials == null || ActiveMaterials.Length != Size)
            {
                ActiveMaterials = new int[Size];
            }
            else
            {
                Size--;
                for (; Size >= 0; Size--)
                {
                    ActiveMaterials[Size] = 0;
                }
            }
        }

        public override void Clear()
        {
            // Don't Remove
        }
    }

    /// <summary>
    /// Materials and Properties have one entry per active material. AllowedMaterials has one entry
    /// per merged material.
    /// </summary>
    public class MaterialProperties
    {
        public Material[] Materials;
        public bool[] AllowedMaterials;
        public byte[] Properties;
    }

    /// <summary>
    /// Per-material shadow setting, looked up by Unity instance id. Only entries with an option
    /// turned off are kept.
    /// </summary>
    [System.Serializable]
    public struct MaterialInfo
    {
        public int InstanceId;
        public bool CanCastShadow;
        public bool CanReceiveShadow;
    }

    /// <summary>
    /// Builds mesh data for one group head in the chunk whose voxel range starts at StartX/Y/Z. It
    /// returns null when the range holds no objects.
    /// </summary>
    public IMeshData GenerateMeshId(TerrainBlock Block, int ChunkId, SimpleTypeDatas DData, int GenerateId, int StartX, int StartY, int StartZ, TempSimpleTypeContainer TempObjects)
    {
        if (GenerateId >= Details.Count)
        {
            Debug.LogError("Invalid GenerateID : " + GenerateId + ",Max:" + Details.Count);
            return null;
        }

        // Resize pools
        TempDetailsDataInfo = PoolManager.Pool.GetPool("TempDetailsData");
        TempDetailsData D = null;

        // Used Material Count
        int Count = 0;
        DetailInfo Info = Details[GenerateId];
        byte ObjectId = 0;
        TerrainInformationData Information = Block.Information;
        PropertiesMeshDatas Data = null;
        int I = 0;

        int ChunkX = 0;
        int ChunkY = 0;
        int ChunkZ = 0;
        TerrainChunk.GetChunkLocal(Information.ChunkPerBlock, ref ChunkX, ref ChunkY, ref ChunkZ, ChunkId);

        int i;
        int materialmax = DetailMaterials.Count;
        int detailsmax = Details.Count;

        // The box spans Resolution times VoxelPerChunk voxels on each axis. For example, a start
        // of 16 with a Resolution value of 2 and 16 voxels per chunk ends at 48.
        int xAdd = StartX + ((byte)Resolution * Information.VoxelPerChunk);
        int yAdd = StartY + ((byte)Resolution * Information.VoxelPerChunk);
        int zAdd = StartZ + ((byte)Resolution * Information.VoxelPerChunk);

        TempObjects.Objects.ClearFast();
        // Collects the stored objects in the box, passing the head's Relations list.
        DData.GetObjects(StartX, StartY, StartZ, xAdd, yAdd, zAdd, TempObjects.Objects, Info.Relations);

        // Count Active Material and Sub Objects
        for (i = TempObjects.Objects.Count - 1; i >= 0; i--)
        {
            ObjectId = TempObjects.Objects.array[i].Id;

            // Info is switched to each object's own detail, which may be the head or a related
            // detail, so its own materials are counted.
            Info = Details[ObjectId];
            // Pooled data is taken only when the first object is found. A chunk with no objects
            // therefore returns null without touching the pools.
            if (Data == null)
            {
                //Create all temporaries needed to manage datas
                Data = PoolManager.Pool.GetData<PropertiesMeshDatas>(InternalDataName, false);
                Data.EraseDatas = true;

                D = TempDetailsDataInfo.GetData<TempDetailsData>();
                D.ClearMaterials(materialmax);
                D.ClearSubMesh(detailsmax);
                D.ClearObjects(detailsmax);
            }
            // Create an object in the temp Datas

            D.Objects[ObjectId].Add(TempObjects.Objects.array[i]);

            D.ActiveSubMeshs[ObjectId]++;
            for (int m = 0; m < Info.MaterialId.Length; m++)
            {
                I = Info.MaterialId[m];
                // Count tracks the distinct global materials in use, and ActiveMaterials adds up
                // their index counts. For example, two objects of a one-material mesh with 6
                // indices leave 12 in that slot and Count at 1.
                if (D.ActiveMaterials[I] == 0)
                    Count++;
                D.ActiveMaterials[I] += Info.Data.CIndices[m].Length;
            }
        }

        if (Count != 0)
        {
            // Create Material List
            MaterialProperties Properties = GetProperties(Count, D.ActiveMaterials, materialmax);
            Data.CMaterials = Properties.Materials;
            Data.Properties = Properties.Properties;
            Data.CIndices = new int[Count][];

            Count = 0;
            // Generate Properties
            for (int m = 0; m < materialmax; m++)
            {
                if (D.ActiveMaterials[m] == 0)
                    continue;

                Data.CIndices[Count] = new int[D.ActiveMaterials[m]];
                Data.CMaterials[Count] = DetailMaterials[m];
                // Each index count is replaced by its output slot, which GenerateDetailMesh then
                // reads. For example, [12,0,6,0] makes CIndices [12 ints, 6 ints] and leaves
                // [0,0,1,0]. Slot 1 is never read, because no object uses that material.
                D.ActiveMaterials[m] = Count;
                Count++;
            }

            //Shared
            GenerateDetailMesh(Block, ChunkId, DData, Data, D, Count, StartX, StartY, StartZ);
            // The scratch data goes back to the pool only after the geometry has been written.
            D.Close();
        }
        return Data;
    }

    /// <summary>
    /// Fills the vertex, stream and index arrays of Data. The first pass sizes the arrays and
    /// limits instance counts, and the second pass places each object.
    /// </summary>
    public void GenerateDetailMesh(TerrainBlock Block, int ChunkId, SimpleTypeDatas DData, IMeshData IData, TempDetailsData TempData, int MaterialCount, int StartX, int StartY, int StartZ)
    {
        // Generate Geometry
        int MeshSize = 0;
        int Objectcount = Details.Count;

        bool Normals = false;
        bool Tangents = false;
        bool Colors = false;
        // Compute More Accurate Vertice Count
        DetailInfo Info = null;

        PropertiesMeshDatas Data = IData as PropertiesMeshDatas;

        // Voxel and hexagonal blocks skip the height sink, the 0.01 adjustments and the random XZ
        // jitter.
        bool IsVoxel = Block is VoxelBlock || Block is HexagonalBlock;
        
        for (int i = 0; i < Objectcount; i++)
        {
            if (TempData.ActiveSubMeshs[i] == 0)
                continue;

            Info = Details[i];
            // Vertices are capped at 65000, which keeps every index inside the range of the ushort
            // cast used when indices are copied. Example: at 64000 vertices, with a 100-vertex
            // mesh and 20 instances, the count is cut to (1000/100)-1 = 9.
            if ((MeshSize + Info.Data.CVertices.Length * TempData.ActiveSubMeshs[i]) > 65000)
            {
                Debug.LogError("Details Mesh VerticesCount:" + (MeshSize + Info.Data.CVertices.Length * TempData.ActiveSubMeshs[i]) + " > 65000 limit reached.");
                TempData.ActiveSubMeshs[i] = ((65000 - MeshSize) / Info.Data.CVertices.Length) - 1;
            }

            // An optional stream is created for the whole mesh if any detail in it has that
            // stream.
            if (!Tangents)
                Tangents = Info.Data.CTangents != null && Info.Data.CTangents.Length != 0;

            if (!Colors)
                Colors = Info.Data.CColors != null && Info.Data.CColors.Length != 0;

            if (!Normals)
                Normals = Info.Data.CNormals != null && Info.Data.CNormals.Length != 0;

            MeshSize += Info.Data.CVertices.Length * TempData.ActiveSubMeshs[i];
        }

        Vector3 Vertice = new Vector3();

        byte Type = 0;
        byte TypeD = 0;
        int x = 0; int y = 0; int z = 0;
        int IndexCount = 0;
        int IObjectCount = 0;
        int IArray = 0;
        int Step = 0;
        int IndexId = 0;
        int MaterialId = 0;
        float V = 0f;
        float VD = 0f;
        float Rotation = 0f;

        //  Mesh
        int[] DArray = null;
        // Counts how many indices have already been written into each output submesh, so every
        // object appends after the last one.
        int[] TempCount = new int[MaterialCount];
        Data.CVertices = new Vector3[MeshSize];
        Data.CUVs = new Vector2[MeshSize];
        Data.CNormals = Normals ? new Vector3[MeshSize] : null;
        Data.CTangents = Tangents ? new Vector4[MeshSize] : null;
        Data.CColors = Colors ? new Color[MeshSize] : null;

        MeshSize = 0;

        // Heights

        float Scale = 1f;
        // Half a voxel in world units. It is the radius of the random XZ jitter.
        float Scale05 = Block.Information.Scale * 0.5f;
        SFastRandom FL = new SFastRandom(0);

        Quaternion QAy;
        // This rotation turns the mesh's up axis (Y) onto Z. LookRotation then points Z along the
        // terrain normal, so the detail stands on the slope.
        Quaternion QFix = Quaternion.Euler(90, 0, 0);

        Vector3 WorldPos;
        Vector3 WorldPositionD;

        WorldPositionD = Block.WorldPosition;
        // For all materials
        int AboveAir = 0;

        for (int GId = 0; GId < Objectcount; GId++)
        {
            if (TempData.ActiveSubMeshs[GId] == 0)
                continue;

            Info = Details[GId];

            SList<BiomeData.SimpleTempObject> Objects = TempData.Objects[GId];

            // Holds the vertex count of this detail's mesh.
            AboveAir = Info.Data.CVertices.Length;
            // Create it
            for (int Obj = Mathf.Min(Objects.Count, TempData.ActiveSubMeshs[GId]) - 1; Obj >= 0; Obj--)
            {
                x = Objects.array[Obj].x;
                y = Objects.array[Obj].y;
                z = Objects.array[Obj].z;

                // Positions are local to the chunk start, in world units. The script is later
                // placed at the chunk's world position.
                Vertice.x = ((x - StartX)) * Block.Information.Scale;
                Vertice.y = ((y - StartY)) * Block.Information.Scale;
                Vertice.z = ((z - StartZ)) * Block.Information.Scale;

                if (Info.NoiseScaleModule == null)
                    Scale = Info.GetScaleF(ref FL, x, y, z);
                else
                {
                    Scale = (float)Info.NoiseScaleModule.GetValue(x + Block.Voxels.Position.x, y + Block.Voxels.Position.y, z + Block.Voxels.Position.z);
                    Scale = Info.GetScaleF(Scale);
                }
                // Place an Object
                if (Info.HeightSide == HeightSides.TOP)
                {
                    // Y Position
                    if (!IsVoxel)
                        Vertice.y -= Info.TotalHeight * Scale;
                    Block.Voxels.GetTypeAndVolumeU(x, y - 1, z, ref TypeD, ref VD);
                    Block.Voxels.GetTypeAndVolume(x, y, z, ref Type, ref V);
                    if (TypeD != Type)
                        Vertice.y += 1f - Block.InterpolateHeight(TypeD, VD, V);

                    Vertice.y += 0.01f;
                }
                else
                {
                    // Y Position
                    Block.Voxels.GetTypeAndVolume(x, y, z, ref TypeD, ref VD);
                    Block.Voxels.GetTypeAndVolumeU(x, y + 1, z, ref Type, ref V);

                    // When the two types differ and the upper volume is above about half, the
                    // upper volume is treated as 0 before interpolating.
                    if (TypeD != Type)
                    {
                        if (V > 0.499999f)
                        {
                            V = 0f;
                        }
                    }
                    Vertice.y += Block.InterpolateHeight(TypeD, V, VD);

                    if (!IsVoxel)
                        Vertice.y -= 0.01f;
                }

                // The seed comes only from the coordinates, so a voxel gets the same rotation on
                // every rebuild. For example, x=3, y=5, z=0 gives 3^5=6, and 6*3.33333 truncates
                // to 19.
                FL.InitSeed((long)((((long)x ^ (long)y) ^ z) * 3.33333));
                Rotation = FL.randomIntAbs(360);
                Block.GetPositionOffset(ref Vertice.x, ref Vertice.y, ref Vertice.z);
                if (!IsVoxel)
                    FL.randomVector3fXZ(ref Vertice, Scale05);

                if (Info.AlignToTerrain)
                {
                    QAy = Quaternion.LookRotation(Block.GetNormal(x, y, z, false));
                    for (IArray = AboveAir - 1; IArray >= 0; IArray--)
                    {
                        // Each vertex is scaled, turned by the random angle, aligned to the normal
                        // and placed in one write. The result is also kept as WorldPos for the
                        // noise colour.
                        WorldPos = Data.CVertices[IArray + MeshSize] = Vertice + (QAy * QFix * MeshUtils.RotateVertice(Info.Data.CVertices[IArray] * Scale, -Rotation));
                        if (Info.GenerateColors)
                        {
                            // The block's world position is added so the colour noise is sampled
                            // in world space and matches across chunks.
                            WorldPos = WorldPos + WorldPositionD;
                            Data.CColors[IArray + MeshSize] = Info.Data.CColors[IArray] * GenerateNoiseColor(Info, WorldPos.x, WorldPos.y, WorldPos.z);
                        }
                    }

                    if (Normals)
                    {
                        for (IArray = AboveAir - 1; IArray >= 0; IArray--)
                        {
                            Data.CNormals[IArray + MeshSize] = QAy * QFix * MeshUtils.RotateVertice(Info.Data.CNormals[IArray] * Scale, -Rotation);
                        }
                    }

                    if (Tangents)
                    {
                        for (IArray = AboveAir - 1; IArray >= 0; IArray--)
                        {
                            Data.CTangents[IArray + MeshSize] = (Vector4)(QAy * QFix * MeshUtils.RotateVertice((Vector3)(Info.Data.CTangents[IArray] * Scale), -Rotation));
                        }
                    }
                }
                else
                {
                    for (IArray = AboveAir - 1; IArray >= 0; IArray--)
                    {
                        WorldPos = Data.CVertices[IArray + MeshSize] = Vertice + MeshUtils.RotateVertice(Info.Data.CVertices[IArray] * Scale, -Rotation);
                        if (Info.GenerateColors)
                        {
                            WorldPos = WorldPos + WorldPositionD;
                            Data.CColors[IArray + MeshSize] = Info.Data.CColors[IArray] * GenerateNoiseColor(Info, WorldPos.x, WorldPos.y, WorldPos.z);
                        }
                    }

                    if (Normals)
                    {
                        for (IArray = AboveAir - 1; IArray >= 0; IArray--)
                        {
                            Data.CNormals[IArray + MeshSize] = MeshUtils.RotateVertice(Info.Data.CNormals[IArray] * Scale, -Rotation);
                        }
                    }

                    if (Tangents)
                    {
                        for (IArray = AboveAir - 1; IArray >= 0; IArray--)
                        {
                            Data.CTangents[IArray + MeshSize] = (Vector4)MeshUtils.RotateVertice((Vector3)(Info.Data.CTangents[IArray] * Scale), -Rotation);
                        }
                    }
                }

                // Copy Uvs
                System.Array.Copy(Info.Data.CUVs, 0, Data.CUVs, MeshSize, Info.Data.VerticesCount);

                // CopyColors if needed
                if (!Info.GenerateColors && Data.CColors != null)
                    System.Array.Copy(Info.Data.CColors, 0, Data.CColors, MeshSize, Info.Data.VerticesCount);

                // Each source submesh maps through its global material to the output slot. Its
                // indices are appended after TempCount and shifted by MeshSize. For example, the
                // second object of a 100-vertex mesh turns source index 5 into 105.
                for (Step = 0; Step < Info.Data.CIndices.Length; Step++)
                {
                    MaterialId = Info.MaterialId[Step];

                    // Get Correct Property
                    IndexId = TempData.ActiveMaterials[MaterialId];
                    IObjectCount = TempCount[IndexId];

                    IndexCount = Info.Data.CIndices[Step].Length;
                    DArray = Data.CIndices[IndexId];

                    for (IArray = 0; IArray < IndexCount; IArray++)
                    {
                        DArray[IObjectCount + IArray] = (ushort)(MeshSize + Info.Data.CIndices[Step][IArray]);
                    }

                    TempCount[IndexId] += IndexCount;
                }

                MeshSize += Info.Data.VerticesCount;
            }
        }
    }

    /// <summary>
    /// Negative noise blends from colour B toward A by -F, and positive noise blends from B toward
    /// C by F, so a noise value of 0 gives B.
    /// </summary>
    public static Color GenerateNoiseColor(DetailInfo GInfo, float x, float y, float z)
    {
        float F = (float)SimplexNoise.Noise(x * GInfo.NoiseColorScale, y * GInfo.NoiseColorScale, z * GInfo.NoiseColorScale);

        if (F < 0)
            return Color.Lerp(GInfo.NoiseColorB, GInfo.NoiseColorA, -F);

        return Color.Lerp(GInfo.NoiseColorB, GInfo.NoiseColorC, F);
    }

    public override void ApplyMesh(TerrainBlock Block, int ChunkId, IMeshData Data, int GenerateId, int LODLevel)
    {
        // The hash of the data name selects this processor's script container on the block.
        int InternalHashCode = InternalDataName.GetHashCode();
        // Gives each chunk and LOD pair its own id. For example, 64 chunks per block, chunk 5 and
        // LOD 2 give 133. Scripts are found by this id and by the group tag.
        int InnerChunkId = ChunkId + Block.Information.TotalChunksPerBlock * LODLevel;

        Block.CheckGameObject();

        // Look If a Detail Script Already exist on the Chunk
        ITerrainScript.SubScriptsContainer Container = Block.Script.GetContainer(InternalHashCode,true);
        DetailsScript Script = Container.GetSubscriptByTag(InnerChunkId, GenerateId) as DetailsScript;

        if (Script == null)
        {
            if (Data != null && Data.IsValid())
            {
                // We Resolve any LOD Issues
                bool CanCastShadow = true;
                bool CanReceiveShadow = true;

                // Resolve Shadow Requirements
                bool FullCanReceiveShadow = true;
                bool FullCanCastShadow = true;

                // Shadow flags carry over between iterations. A full flag ends up false exactly
                // when some material has a stored entry with that option turned off.
                if (Data.Materials != null)
                {
                    for (int i = Data.Materials.Length - 1; i >= 0; i--)
                    {
                        if (Data.Materials[i] != null)
                        {
                            GetMaterialInfo(Data.Materials[i].GetInstanceID(), ref CanCastShadow, ref CanReceiveShadow);
                        }

                        if (!CanCastShadow)
                            FullCanCastShadow = false;
                        if (!CanReceiveShadow)
                            FullCanReceiveShadow = false;
                    }
                }

                GameObject GO = GameObjectPool.GetGameObject(InternalDataName);
                Script = GO.GetComponent<DetailsScript>();
                Script.Init(InternalHashCode, InnerChunkId, this, Block.Script);
                Script.Tag = GenerateId;
                // The vertices are chunk-local, so the script is placed at the chunk's world
                // origin.
                Script.transform.position = Block.GetChunkWorldPosition(ChunkId);
                Script.CRenderer.enabled = true;

                Script.FadeTime = LOD[LODLevel].FadeTime;
                Script.FadeStart = ThreadManager.UnityTime;
                Script.FadeName = LOD[LODLevel].FadePropertyName;
                // Assumes the data is a PropertiesMeshDatas and passes on the per-material
                // property codes from GetProperties.
                Script.HasProperties = (Data as PropertiesMeshDatas).Properties;
                Script.Apply(Data);
                Script.CRenderer.receiveShadows = LOD[LODLevel].ReceiveShadow && FullCanReceiveShadow;
                // Shadows are cast two-sided only when both the LOD setting and every material
                // allow it.
                Script.CRenderer.shadowCastingMode = LOD[LODLevel].CastShadow && FullCanCastShadow ? UnityEngine.Rendering.ShadowCastingMode.TwoSided : UnityEngine.Rendering.ShadowCastingMode.Off;
                Script.UpdateFade();
            }
        }
        else
        {
            // An existing script is closed when the new data is empty. Otherwise it gets the new
            // mesh, and its shadow and fade settings are not recalculated.
            Script.Tag = GenerateId;
            if ((Data == null || !Data.IsValid()))
            {
                Script.Close(true);
            }
            else
            {
                Script.Apply(Data);
            }
        }
    }

    public override void DesactiveChunk(TerrainBlock Block, int ChunkId, int LODLevel)
    {
        base.DesactiveChunk(Block, ChunkId, LODLevel);
        if (Block.Script == null)
            return;

        // Look If a Detail Script Already exist on the Chunk
        int InternalHashCode = InternalDataName.GetHashCode();

        // Every script of this chunk and LOD is closed whatever its group tag, so all group meshes
        // of the chunk are removed.
        ITerrainScript.SubScriptsContainer Container = Block.Script.GetContainer(InternalHashCode, true);
        if (Container == null)
            return;

        // Support for Multiple Detail Script Meshes
        int InnerChunkId = ChunkId + Block.Information.TotalChunksPerBlock * LODLevel;
        for (int i = Container.Scripts.Count - 1; i >= 0; i--)
        {
            if (Container.Scripts.array[i] != null &&
                Container.Scripts.array[i].SubScriptHashCode == InnerChunkId)
                Container.Scripts.array[i].Close(true);
        }
    }

    public override void OnFlushVoxels(ActionThread Thread, TerrainObject Obj, ref VoxelFlush Voxel)
    {
        SimpleTypeDatas Data = Voxel.Block.Voxels.GetCustomData<SimpleTypeDatas>(InternalDataName);
        // A nonzero result is read as a stored detail index plus one, as ApplyPoint writes it.
        int Id = Data.SetByteIfExist(Voxel.x, Voxel.y, Voxel.z, 0);
        if (Id != 0)
        {
            DetailInfo Info = Details[Id - 1];
            OnFlushEvent(Voxel.Block, Data, Info, Id, 0, Voxel.x, Voxel.y, Voxel.z);
            Data.SetByte(Voxel.x, Voxel.y, Voxel.z, 0);
            // The whole group is rebuilt, so the flush is queued under the group head's id, for
            // the chunk at this processor's resolution as ApplyPoint queues it.
            TerrainChunkRef Ref = new TerrainChunkRef(Voxel.Block, Voxel.ChunkId);
            ConvertChunkResolution(Voxel.Block as TerrainBlock, ref Ref.ChunkId);
            AddToFlush(Ref, Info.GetObjectId());
        }
    }

    /// <summary>
    /// Closes every detail script on the block with Close(false), while DesactiveChunk and
    /// ApplyMesh use Close(true).
    /// </summary>
    public override void OnTerrainUnityClose(TerrainBlock Terrain)
    {
        if (Terrain.Script == null)
            return;

        // Look If a Detail Script Already exist on the Chunk
        ITerrainScript.SubScriptsContainer Container = Terrain.Script.GetContainer(InternalDataName.GetHashCode(), false);
        if (Container == null)
            return;

        // Support for Multiple Detail Script Meshes
        for (int i = 0; i < Container.Scripts.Count; i++)
        {
            if (Container.Scripts.array[i] != null)
            {
                Container.Scripts.array[i].Close(false);
            }
        }
    }
    
    public override int GetDataIdByName(string Name)
    {
        // Throws a NullReferenceException when no detail has that name, because GetInfo returns
        // null.
        return GetInfo(Name).ObjectId;
    }

    public override KeyValuePair<string, int>[] GetDatas()
    {
        var Datas = new KeyValuePair<string, int>[Details.Count];
        for (int i = 0; i < Details.Count; i++)
        {
            // Pairs each detail's scene object name with its list index, which equals its
            // ObjectId.
            Datas[i] = new KeyValuePair<string, int>(Details[i].Object.name, i);
        }
        return Datas;
    }

    /// <summary>
    /// Only SET changes are handled; other change types are ignored. The stored byte is Point.Id +
    /// 1, so Id 4 is written as 5 and 0 stays empty.
    /// </summary>
    public override void ApplyPoint(ProcessorVoxelPoint Point)
    {
        SimpleTypeDatas Data = Point.Block.Voxels.GetCustomData<SimpleTypeDatas>(InternalDataName);
        if (Data == null)
            return;

		ProcessorVoxelChangeType ModifyType = Point.ModifyType;
		switch(ModifyType)
		{
			case ProcessorVoxelChangeType.SET:
				{
					byte Type = Data.GetByte(Point.x, Point.y, Point.z);
					if (Type != (Point.Id + 1))
					{
						// The flush event gets the previous detail (null when the voxel was empty)
						// and both the old and new stored values.
						OnFlushEvent(Point.Block, Data, Type == 0 ? null : Details[Type - 1], Type, Point.Id + 1, Point.x, Point.y, Point.z);
						Data.SetByteIntFloat(Point.x, Point.y, Point.z, (byte)(Point.Id + 1), 0, Point.Rotation);
						TerrainChunkRef Ref = new TerrainChunkRef(Point.Block, Point.ChunkId);
						// The chunk is converted to this processor's resolution and queued only
						// once.
						ConvertChunkResolution(Point.Block, ref Ref.ChunkId);
						if (!Chunks.Contains(Ref))
							Chunks.Add(Ref);
					}
				}
				break;
		}
    }
}

/// <summary>
/// Scene component that holds the detail list and an optional noise container used for scale
/// lookups.
/// </summary>
public class DetailsContainer : MonoBehaviour
{
    public BiomeObjectsContainer DetailsNoises;

    public List<DetailInfo> Details = new List<DetailInfo>();

    private void Awake()
    {
        // Replaces a null list left by serialization, so later loops do not fail.
        if (Details == null)
            Details = new List<DetailInfo>();
    }

    public DetailInfo GetInfo(string Name)
    {
        // Returns the first detail with that name, or null when none matches.
        foreach (DetailInfo Info in Details)
        {
            if (Info.Name == Name)
                return Info;
        }
        return null;
    }
}
