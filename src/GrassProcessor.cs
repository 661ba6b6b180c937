/*
 * Scatters grass, flower and custom-mesh decorations over voxel terrain and turns them into one
 * textured mesh per chunk and LOD level. OnInitManager has to run first: it numbers the grass
 * entries, packs their textures into one atlas, builds a material for each LOD and fetches the
 * mesh-data pool. The generator from GetGenerator and ApplyPoint store object ids per voxel in a
 * SimpleTypeDatas keyed by InternalDataName. GenerateMesh reads those ids back, has GenerateGrass
 * append quads or mesh copies to a temporary buffer, and pushes the result onto a shared stack.
 * ApplyMesh, DesactiveChunk and OnTerrainUnityClose then create, refresh or close the pooled
 * GrassScript objects that display it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using TerrainEngine;

[AddComponentMenu("TerrainEngine/Processors/Grass")]
public class GrassProcessor : IViewableProcessor
{
    /// <summary>
    /// Reads straight through Container, so Container must be assigned; after OnInitManager each
    /// entry's position in this list equals its ObjectId.
    /// </summary>
    public List<GrassInfo> Grass { get { return Container.Grass; } }
    /// <summary>
    /// Shader property ids filled in OnInitManager; being static, they are shared by every
    /// GrassProcessor instance.
    /// </summary>
    public static int _ColorId;
    public static int _FadeColorId;
    /// <summary>
    /// Passed to the generator, and returned by GetGroundType whatever name is asked for.
    /// </summary>
    public int GroundType=1;
    /// <summary>
    /// Inset applied to every atlas UV corner in AddPlane when custom UVs are off; OnInitManager
    /// adds 0.001 to each axis every time it runs.
    /// </summary>
    public Vector2 UvOffsets;
    
    public GrassContainer Container;

    [HideInInspector]
    public Texture2D GlobalTexture;
    public bool GenerateNormal;
    [HideInInspector]
    public Texture2D GlobalNormalTexture;
    [HideInInspector]
    public Rect[] Uvs;
    /// <summary>
    /// Cast to VectorI2 when handed to the generator.
    /// </summary>
    public Vector2 Density = new Vector2(50,100);
    public int MaxAtlasSize=4096;
    public int AnisoLevel = 0;
    /// <summary>
    /// Used as the t argument of Mathf.Lerp in sCurve, which clamps t to 0..1, so the default of 20
    /// gives the steepest slope of 15.
    /// </summary>
    public float Distortion=20;

    public string NormalPropertyName = "_BumpMap";
    public FilterMode Filter = FilterMode.Trilinear;
    [System.NonSerialized]
    public List<TerrainChunkRef> ModifiedChunks = new List<TerrainChunkRef>();
    /// <summary>
    /// Fetched at the end of OnInitManager; GenerateMesh takes its output buffers from it.
    /// </summary>
    private PoolInfoRef GrassPool;

    /// <summary>
    /// Returns null when no container is assigned or, through Container.GetInfo, when the name is
    /// not found.
    /// </summary>
    public GrassInfo GetInfo(string Name)
    {
        if (Container != null)
        {
            return Container.GetInfo(Name);
        }
        return null;
    }

    /// <summary>
    /// Matches only the exact string, with no case folding.
    /// </summary>
    public override bool IsValidAddon(string AddonName)
    {
        return AddonName == "GrassProcessor";
    }

    /// <summary>
    /// Everything later depends on the work done here: ObjectIds, LOD object sets, the atlas, Uvs,
    /// per-LOD materials and GrassPool.
    /// </summary>
    public override void OnInitManager(TerrainManager Manager)
    {
        base.OnInitManager(Manager);

        // This key names the pool template, the per-block custom data and, through its hash code,
        // the sub-script container on each block, so all of them must agree.
        InternalDataName = "Grass-" +DataName;

        // Builds an inactive template under this processor; GameObjectPool copies it when
        // ApplyMesh needs a new chunk renderer.
        GameObject G = new GameObject();
        G.AddComponent<GrassScript>();
        G.transform.parent = transform;
        G.SetActive(false);

        GameObjectPool.SetDefaultObject(InternalDataName, G);

        GrassProcessor._ColorId = Shader.PropertyToID("_Color");
        // _CutoffId is declared at the end of the class and is also static.
        _CutoffId = Shader.PropertyToID("_Cutoff");
        GrassProcessor._FadeColorId = Shader.PropertyToID("_FadeColor");

        Texture2D[] Textures = new Texture2D[Grass.Count];

        GrassInfo G2 = null;

        // Numbers each entry by its list index, copies the X scale bounds to Z so random scale
        // matches on both ground axes, and adds the entry to its LOD's ObjectsIndex so only that
        // LOD's mesh pass generates it.
        for (int i = 0; i < Grass.Count; i++)
        {
            G2 = Grass[i];
            G2.ObjectId = i;
            G2.RandomScale.Min.z = G2.RandomScale.Min.x;
            G2.RandomScale.Max.z = G2.RandomScale.Max.x;
            G2.RandomScale.Init();
            Textures[i] = G2.Texture;
            // A noise module is looked up only when both noise containers exist; otherwise
            // NoiseScaleModule keeps whatever value it already had.
            if (Container.GrassNoises != null && Container.GrassNoises.Container!=null)
            {
                G2.NoiseScaleModule = Container.GrassNoises.Container.GetNoiseModule(G2.NoiseNameScale);
            }

            G2.ExtractMesh();
            // An entry is registered under exactly one LOD level, so it is built only by that
            // level's GenerateMesh pass.
            LOD[G2.LODLevel].ObjectsIndex.Add(G2.ObjectId);
        }

        GlobalTexture = new Texture2D(2, 2);
        // PackTextures returns one rect per input texture in the same order, so Uvs[i] belongs to
        // Grass[i]; padding is 2 pixels and the atlas is capped at 4096.
        Uvs = GlobalTexture.PackTextures(Textures, 2, 4096);
        GlobalTexture.wrapMode = TextureWrapMode.Repeat;
        GlobalTexture.filterMode = FilterMode.Trilinear;
        GlobalTexture.anisoLevel = 12;

        GlobalTexture.Apply();

        // The normal map is derived from the packed atlas, so it shares the atlas layout and UVs.
        if(GenerateNormal)
        {
            GeneralLog.Log("Generating Normal : This can take a while");
            GlobalNormalTexture = this.toNormalMap(GlobalTexture);
        }

        // Both GenerateGrass and GenerateNoiseColor sample SimplexNoise, so it has to be ready
        // before any mesh is generated.
        SimplexNoise.Initialize();

        UvOffsets += new Vector2(0.001f,0.001f);

        for (int i = 0; i < Grass.Count; i++)
	    {
            Grass[i].Uv = Uvs[i];
	    }


        // Each LOD gets its own copy of its material with the atlas set on it.
        // GeneratedProperty[0] records which fade property the copy has, checked in order: 1 =
        // LOD's FadePropertyName, 2 = _Cutoff, 3 = _FadeColor, 4 = _Color, and it stays 0 when
        // none is found. ApplyMesh hands this byte to GrassScript.
        for (int i = 0; i < LOD.Length; i++)
        {
            // A LOD without a material is skipped and keeps no GeneratedMaterials, and meshes
            // built for it carry whatever that field already holds.
            if (LOD[i].Material == null)
            {
                Debug.LogError("No grass material on LOD:  " + i);
                continue;
            }
            Material Mat = new Material(LOD[i].Material);
            Mat.SetTexture(LOD[i].TexturePropertyName, GlobalTexture);
            
            if(GenerateNormal)
                Mat.SetTexture(NormalPropertyName, GlobalNormalTexture);

            LOD[i].GeneratedMaterials = new Material[] { Mat };

            LOD[i].GeneratedProperty = new byte[1];

            if (Mat.HasProperty(LOD[i].FadePropertyName))
            {
                LOD[i].GeneratedProperty[0] = 1;
            }
            else if (Mat.HasProperty("_Cutoff"))
            {
                LOD[i].GeneratedProperty[0] = 2;
            }
            else if (Mat.HasProperty("_FadeColor"))
            {
                LOD[i].GeneratedProperty[0] = 3;
            }
            else if (Mat.HasProperty("_Color"))
            {
                LOD[i].GeneratedProperty[0] = 4;
            }
        }

        // ApplyPoint stores Id + 1 in a byte, so only ids 0..254 (255 entries) fit; this only logs
        // and does not stop initialisation.
        if (Grass.Count > 255)
        {
            Debug.LogError("Grass : 255 Textures maximum.");
        }

        // Must stay the last step, because GenerateMesh relies on GrassPool being set.
        GrassPool = PoolManager.Pool.GetPool("GrassMeshData");
    }

    /// <summary>
    /// Logistic curve centred on x = 0.5 with slope Lerp(5, 15, distortion). x = 0.5 always gives
    /// 0.5. With distortion ≥ 1 (slope 15), x = 0.6 gives 1 / (1 + e^-1.5) ≈ 0.82, which pushes
    /// values away from the middle.
    /// </summary>
    public static float sCurve(float x, float distortion)
    {
        return (
            1/(1.0f + Mathf.Exp(-Mathf.Lerp(5f, 15f, distortion) * (x - 0.5f)))
            );
    }

    /// <summary>
    /// Builds a normal map from brightness differences. For each pixel, the left-minus-right and
    /// below-minus-above grayscale differences are mapped from -1..1 to 0..1, so flat areas give
    /// 0.5, and are then sharpened by sCurve. Blue and alpha are fixed at 1. For example, tl = 0.8
    /// and tr = 0.4 give dX = 0.7, and sCurve at slope 15 turns that into about 0.95. GetPixel and
    /// SetPixel are called once per pixel, so large atlases take a long time.
    /// </summary>
    public Texture2D toNormalMap(Texture2D t)
    {
        Texture2D heightMap = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
        int i, j;
        float tl, tr, bl, br, dX, dY;
        Color n = new Color();
        for (i = 0; i < t.height; i++)
        {
            for (j = 0; j < t.width; j++)
            {
                tl = t.GetPixel(j-1, i).grayscale;
                tr = t.GetPixel(j+1, i).grayscale;
                bl = t.GetPixel(j, i-1).grayscale;
                br = t.GetPixel(j, i+1).grayscale;
                dX = (tl - tr + 1) * 0.5f;
                dY = (bl - br + 1) * 0.5f;

                n.r = Mathf.Clamp01(sCurve(dX,Distortion));
                n.g = Mathf.Clamp01(sCurve(dY, Distortion));
                n.b = 1;
                n.a = 1;

                heightMap.SetPixel(j, i, n);
            }
        }
        // Apply uploads the pixels and rebuilds the mipmaps that the constructor requested.
        heightMap.Apply();
        return heightMap;
    }

    /// <summary>
    /// Makes sure every block has the per-voxel id store that GenerateMesh, ApplyPoint and
    /// OnFlushVoxels read.
    /// </summary>
    public override void OnBlockDataCreate(TerrainDatas Data)
    {
        SimpleTypeDatas CData = Data.GetCustomData<SimpleTypeDatas>(InternalDataName);

        if (CData == null)
        {
            CData = new SimpleTypeDatas();
            Data.RegisterCustomData(InternalDataName, CData);
        }
    }

    public override IWorldGenerator GetGenerator()
    {
        // DataName is built the same way as InternalDataName, so the generator writes into the
        // same store GenerateMesh reads.
        GrassGenerator generator = new GrassGenerator()
        {
            GroundType = GroundType,
            Priority = Priority,
            Density = (VectorI2)Density,
            Name = InternalName,
            DataName = "Grass-"+DataName,
            GrassObjects = Container.Grass
        };
        
        return generator;
    }

    /// <summary>
    /// Builds one chunk's grass for one LOD level and pushes a TempMeshDataId onto the shared
    /// MDatas stack. When nothing is generated, data stays null and the null is still registered,
    /// so ApplyMesh closes any existing renderer for that slot.
    /// </summary>
    public override void GenerateMesh(ActionThread Thread, TerrainBlock Block, int ChunkId,Stack<TempMeshDataId> MDatas, int GenerateId, int LODLevel)
    {
        // A block without voxels gets no entry on MDatas at all, unlike an empty chunk.
        if (Block.Voxels == null) return;

        SimpleTypeDatas CData = Block.Voxels.GetCustomData<SimpleTypeDatas>(InternalDataName);

        TempMeshData rData = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();

        // The container is pooled per thread, so it is cleared before use and closed at the end.
        TempSimpleTypeContainer TempObjects = Thread.Pool.GetData<TempSimpleTypeContainer>("TempSimpleTypeContainer", false);
        TempObjects.Clear();

        // Only ids in this LOD's ObjectsIndex are fetched, which keeps each grass type in the one
        // LOD it was registered to.
        GenerateGrass(CData, rData, Block, ChunkId,TempObjects,LOD[LODLevel].ObjectsIndex);

        PropertiesMeshDatas data = null;

        if(rData.Vertices.Count != 0)
        {
            // The pooled object keeps its CIndices array between uses, so it is allocated only the
            // first time; the mesh always has a single submesh.
            data = GrassPool.GetData<PropertiesMeshDatas>();
            data.EraseDatas = false;

            if(data.CIndices == null)
            {
                data.CIndices = new int[1][];
            }

            // Every buffer is read out here, before rData.Close below hands it back to its pool.
            data.CIndices[0] = rData.Triangles.Indices.ToArray();
            data.VerticesCount = rData.Vertices.Count;
            data.CVertices = rData.Vertices.ToArray();
            data.CNormals = rData.Normals.ToArray();
            data.CUVs = rData.Uvs.ToArray();
            data.CTangents = rData.Tangents.ToArray();
            data.CColors = rData.Colors.ToArray();

            // The LOD's material array and property byte are attached so ApplyMesh can set up
            // fading.
            data.CMaterials = LOD[LODLevel].GeneratedMaterials;
            data.Properties = LOD[LODLevel].GeneratedProperty;
        }

        TempMeshDataId MData = new TempMeshDataId();                
        MData.ChunkRef = new TerrainChunkRef(Block, ChunkId);
        MData.GenerateId = GenerateId;
        MData.MeshId = RegisterMeshData(data);
        MData.LODLevel = (byte)LODLevel;

        TempObjects.Close();
        rData.Close();

        // MDatas is a shared stack, so pushes are serialised with a lock.
        lock(MDatas)
        {
            MDatas.Push(MData);
        }
    }

    /// <summary>
    /// Appends geometry for every stored object in one chunk to Info. Objects come from BData
    /// inside the chunk's voxel bounds, filtered by AllowedObjects, and are walked from last to
    /// first. Each object's GrassType picks how it is built. Info.TriangleIndex is the first vertex
    /// index of the next shape, and every path advances it by the number of vertices it keeps.
    /// </summary>
    public void GenerateGrass(SimpleTypeDatas BData,TempMeshData Info, TerrainBlock Block, int ChunkId,TempSimpleTypeContainer TempObjects,HashSet<int> AllowedObjects)
    {
        TerrainInformation TInfo = TerrainManager.Instance.Informations;

        byte CId = 0;
        GrassInfo GInfo = null;

        Vector3 P = new Vector3();
        Vector3 V1 = new Vector3();
        Vector3 V2 = new Vector3();

        Vector3 WPos = new Vector3();

        Vector3 Offs = new Vector3();
        Vector3 Noise = new Vector3();
        Vector2 UV = new Vector2();
        Rect GrassUv = new Rect();
        byte Type = 0;
        float DegreesY = 0;


        float YV = 0;
        float YY = 0;

        int Max = 0;
        int i = 0;
        int LastId = -1;
        // Chunk origin in world space; vertices are stored relative to it and BWP is added back
        // wherever colour noise is sampled in world space.
        Vector3 BWP = Block.GetChunkWorldPosition(ChunkId);
        float Scale = TInfo.Scale;
        // Starts true, so each shape adds colours for its vertices and Info.Colors stays the same
        // length as Info.Vertices.
        bool HasColors = true;

        int VoxelPerChunk = TInfo.VoxelPerChunk;
        int x, y,z;
        int CV = 0;
        int WrongVertice = 0;

        SFastRandom SFast = new SFastRandom(0);

        ITerrainBlock GetHeightBlock = null;

        byte OldType = 0;

        // Alpha 0 is used at plane bases and white (alpha 1) at tops; the alpha is written per
        // vertex as a wind weight.
        Color GrassWindColor = new Color(1, 1, 1, 0);

        Quaternion CustomMeshRotation;

        int LimitX = 0;
        int LimitY = 0;
        int LimitZ = 0;

        // Turns ChunkId into chunk coordinates, then into voxel bounds covering Resolution chunks.
        // For example, chunk (1,0,2) with 16 voxels per chunk and Resolution 1 covers X 16..32 and
        // Z 32..48.
        TerrainChunk.GetChunkLocal(Block.Information.ChunkPerBlock, ref LimitX, ref LimitY, ref LimitZ, ChunkId);
        

        LimitX *= VoxelPerChunk;
        LimitZ *= VoxelPerChunk;
        LimitY *= VoxelPerChunk;
        int MaxX = LimitX + (byte)Resolution * VoxelPerChunk;
        int MaxZ = LimitZ + (byte)Resolution * VoxelPerChunk;
        int MaxY= LimitY + (byte)Resolution * VoxelPerChunk;

        float TestUv = 1;
        
        // Seeded from the block, chunk and bounds so the same chunk always produces the same
        // layout.
        TempObjects.FastRandom.Reinitialise(Block.BlockId + ChunkId + LimitX + LimitZ + LimitY + 1);
        BData.GetObjects(LimitX,LimitY,LimitZ,MaxX,MaxY,MaxZ, TempObjects.Objects, AllowedObjects);

        if(TempObjects.Objects.Count != 0)
        for (int ObjectIndex = TempObjects.Objects.Count-1; ObjectIndex >= 0; ObjectIndex--)
        {
            CId = TempObjects.Objects.array[ObjectIndex].Id;                    
            x = TempObjects.Objects.array[ObjectIndex].x;
            y = TempObjects.Objects.array[ObjectIndex].y;
            z = TempObjects.Objects.array[ObjectIndex].z;

            // P is the voxel's position in the block's local space; YY is the voxel's height above
            // the chunk floor and is used to reject planes whose ground lies too far from it.
            P.x =x* Scale;
            P.y =y* Scale;
            P.z =z* Scale;
            YY = (y-LimitY) * Scale;

            // The seed comes from 2D simplex noise at the world column. Noise in -1..1 gives 2 + n
            // in 1..3, so seeds fall between 10000 and 30000 and match for the same column
            // whichever chunk builds it.
            SFast.InitSeed((long)((2 + SimplexNoise.Noise2((Block.Voxels.WorldX + x) * 0.01,(Block.Voxels.WorldZ+z)*0.01))*10000));

            // Data for the current entry is cached between consecutive objects with the same id;
            // CV is the custom mesh vertex count, or 0 when the entry has no mesh.
            if (LastId != CId)
            {
                LastId = CId;
                GInfo = Grass[CId];
                if (GInfo.Data != null && GInfo.Data.CVertices != null)
                {
                    CV = GInfo.Data.CVertices.Length;
                }
                else
                    CV = 0;
            }
            // Height taken from the noise module, mapped through RandomScale.RandomY; only the
            // paths that check NoiseScaleModule use TestUv.
            if (GInfo.NoiseScaleModule != null)
            {
                TestUv = (float)GInfo.NoiseScaleModule.GetValue(x + Block.Voxels.Position.x, y + Block.Voxels.Position.y, z + Block.Voxels.Position.z);
                TestUv = GInfo.RandomScale.RandomY(TestUv);
            }
            DegreesY = 0;
            GrassUv = GInfo.Uv;
            Offs.x = Offs.z = Offs.y = 0;

          
            switch (GInfo.GrassType)
            {
                // Several upright quads per voxel, each with its own yaw, size and offset. Both
                // base corners are snapped to the ground through GetVertex. A plane is dropped
                // when either corner finds no ground (-1), sits more than 1.5 voxels from the
                // voxel's height, or the two corners differ by more than the plane width plus 1.5
                // voxels.
                case GrassTypes.PLANES:

                    TempObjects.FastRandom.Reinitialise(CId + ((x * y * z) + (ChunkId * Block.BlockId)));

                    // The count is a draw below PlaneMax, raised to PlaneMin when it comes out
                    // lower.
                    Max = TempObjects.FastRandom.Next(GInfo.PlaneMax);

                    if (Max < GInfo.PlaneMin)
                        Max = GInfo.PlaneMin;

                    
                    for (i = 0; i < Max; i++)
                    {
                        DegreesY= SFast.randomInt(90);
                        Noise = GInfo.RandomScale.RandomNoise3(Block.Voxels.WorldX + x, Block.Voxels.WorldZ + z);
                        SFast.randomVector3fXZ(ref Offs, Scale);

                        V1.x = V1.z = -0.5f;
                        V1.y = V2.y = 0; V2.x = V2.z = 0.5f;
                        V1.x *= Noise.x;
                        V2.x *= Noise.x;

                        V1 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V1, DegreesY) + Offs, BWP.y,Type,GInfo.HeightSide,Noise.y,Scale);
                        
                        if (V1.y == -1 || Mathf.Abs(YY-V1.y) > Scale*1.5f)
                            continue;
                        
                        V2 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V2, DegreesY) + Offs, BWP.y,Type,GInfo.HeightSide,Noise.y,Scale);
                        
                        if (V2.y == -1 || Mathf.Abs(YY - V2.y) > Scale*1.5f)
                            continue;


                        if (Mathf.Abs(V1.y - V2.y) > Noise.x + Scale* 1.5f)
                            continue;

                        // Without ground alignment, both base corners drop to the lower height so
                        // the quad stands level.
                        if (!GInfo.AlignToGround)
                        {
                            V1.y = Mathf.Min(V1.y, V2.y);
                            V2.y = V1.y;
                        }  

                        // DegreesY now serves as a lean angle about the Z axis rather than the yaw
                        // used above.
                        DegreesY = SFast.randomInt(45);

                        // Vertices go in the order base-left, top-left, top-right, base-right,
                        // which is the corner order AddPlane's triangles and UVs expect.
                        Info.Vertices.CheckArray(4);

                        Info.Vertices.AddSafe(V1);
                            
                        // Tilts the up vector used for the top edge. For example, 30 degrees about
                        // forward turns up into (-0.5, 0.866, 0), so the top shifts sideways by
                        // half the height.
                        Quaternion Q = Quaternion.AngleAxis(DegreesY, Vector3.forward);
                        Vector3 BU = Q * Vector3.up;

                        if (GInfo.NoiseScaleModule != null)
                        {
                            Info.Vertices.AddSafe(V1 + BU * TestUv);
                            Info.Vertices.AddSafe(V2 + BU * TestUv);
                        }
                        else
                        {
                            Info.Vertices.AddSafe(V1 + BU * Noise.y);
                            Info.Vertices.AddSafe(V2 + BU * Noise.y);
                        }

                        Info.Vertices.AddSafe(V2);

                        AddPlane(GInfo, Info, GrassUv, UvOffsets,0);
                    

                        // Base colours get alpha 0 and top colours alpha 1; the two tops are read
                        // back from the vertices just appended (Count-3 and Count-2).
                        if (GInfo.GenerateColors)
                        {
                             if (!HasColors)
                             {
                                 HasColors = true;
                                 Info.Colors.CheckArray(Info.Vertices.Count - 4);

                                 for (x = 0; x < Info.Vertices.Count - 4; x++)
                                 {
                                     Info.Colors.AddSafe(Color.white);
                                 }
                             }

                             Info.Colors.CheckArray(4);
                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                0
                                )); 

                            V1 = Info.Vertices.array[Info.Vertices.Count - 3];
                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                1
                                ));

                            V1 = Info.Vertices.array[Info.Vertices.Count - 2];
                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                1
                                ));

                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo, 
                                V2.x + BWP.x,
                                V2.y + BWP.y,
                                V2.z + BWP.z,
                                 0));
                            
                        }
                        else if (HasColors)
                        {
                            // Keeps Colors the same length as Vertices when this entry generates
                            // no colours.
                            Info.Colors.AddSafe(GrassWindColor, Color.white, Color.white, GrassWindColor);
                        }
                    }
                    break;
                // Builds one stem quad and then flower-head quads above it. The stem is centred
                // half a height above the ground point along H, so it runs from V1 to V1 +
                // 2·HeightNormal. Heads sit just above the stem top (factor 2.005).
                case GrassTypes.FLOWERS:
                    TempObjects.FastRandom.Reinitialise(CId + x ^ y ^ z + ChunkId + Block.BlockId);

                    Max = TempObjects.FastRandom.Next(GInfo.PlaneMax);

                    if (Max < GInfo.PlaneMin)
                        Max = GInfo.PlaneMin;

                    Noise = GInfo.RandomScale.RandomNoise3(Block.Voxels.WorldX + x, Block.Voxels.WorldZ + z);
                    // Offsets fall within 0..0.9 voxel on X and Z.
                    Offs.x = (Scale * (float)TempObjects.FastRandom.NextDouble())*0.9f;
                    Offs.z = (Scale * (float)TempObjects.FastRandom.NextDouble())*0.9f;

                    V1.x = V1.y = V1.z = 0;

                    V1 = GetVertex(Block, LimitX, LimitY, LimitZ, P + V1 + Offs, BWP.y,Type,GInfo.HeightSide,Noise.y,Scale);
                    
                    if (V1.y == -1 || Mathf.Abs(YY-V1.y) > Scale*1.5f)
                        break;

                    Vector3 H = Vector3.up;

                    if (GInfo.AlignToGround)
                    {
                        H = Block.GetNormal(x, y, z);
                    }

                    Vector3 HeightNormal = H * Noise.y * 0.5f;

                    // The stem uses CustomUVs entry 0, with wind weight 0.2 at the top and 0 at
                    // the bottom.
                    CreatePlane(GInfo,Info, GrassUv, UvOffsets, V1 + HeightNormal, Vector3.left * Noise.x, HeightNormal, HasColors, BWP, GrassWindColor, 0.2f, 0,0);

                    // Adds one so the draw starts past entry 0, the one the stem uses; CustomUVs
                    // needs at least two entries for the heads.
                    int UvType = SFast.randomIntAbs(GInfo.CustomUVs.Length-1)+1;

                    // Head half-size is (r + 0.5) · 0.15 for r in 0..1, so between 0.075 and
                    // 0.225.
                    float Sc = ((float)TempObjects.FastRandom.NextDouble() + 0.5f) * 0.15f;

                    CreatePlane(GInfo, Info, GrassUv, UvOffsets, V1 + HeightNormal*2.005f,
                        Vector3.Cross(H, Vector3.left)*Sc , Vector3.Cross(H, Vector3.forward)*Sc, HasColors, BWP, GrassWindColor, (float)TempObjects.FastRandom.NextDouble(), (float)TempObjects.FastRandom.NextDouble(),UvType);

                    

                    // Runs Max + 1 times, because it counts down to 0 inclusive, on top of the
                    // first head above.
                    while (Max >= 0)
                    {
                        Vector3 ActualPos = V1 + HeightNormal*2.005f;                            
                        ActualPos.x += (Noise.y * 1) * SFast.randomPosFloat();
                        
                        Offs.y = (Noise.y * 2) * SFast.randomPosFloat();
                        // The vertical offset is forced to be zero or negative, so extra heads sit
                        // at or below the first head.
                        if(Offs.y >0) Offs.y = -Offs.y;

                        ActualPos.y += Offs.y;
                        ActualPos.z += (Noise.y * 0.9f) * SFast.randomPosFloat();

                        Offs = (ActualPos - (V1 +  HeightNormal));

                        UvType = SFast.randomIntAbs(GInfo.CustomUVs.Length-1)+1;
                        Sc = ((float)TempObjects.FastRandom.NextDouble()+ 0.5f)*0.15f;

                        // Jitters H by up to ±0.25 on Y and renormalises; the change carries over
                        // into the next head.
                        H.y += ((float)TempObjects.FastRandom.NextDouble() - 0.5f)*0.5f;
                        H.Normalize();

                        CreatePlane(GInfo, Info, GrassUv, UvOffsets, ActualPos,
                        Vector3.Cross(H,Vector3.left)*Sc, Vector3.Cross(H,Vector3.forward)*Sc, HasColors, BWP, GrassWindColor, (float)TempObjects.FastRandom.NextDouble(), (float)TempObjects.FastRandom.NextDouble(),UvType);

                        Max--;
                    }                        

                    break;

                // Two perpendicular quads sharing one offset. DegreesY is still 0 here, so the
                // first runs along X and the second is turned 90 degrees. The tolerance is one
                // voxel instead of 1.5. If the first quad is rejected, the second is not built
                // either; if only the second is rejected, the first stays.
                case GrassTypes.CROSS_PLANES:

                    Noise = GInfo.RandomScale.RandomNoise3(Block.Voxels.WorldX + x, Block.Voxels.WorldZ + z);
                    SFast.randomVector3fXZ(ref Offs, Scale);

                    V1.x = V1.z = -0.5f;
                    V2.x = V2.z = 0.5f;
                    V1.y = V2.y = 0;
                    
                    V1.x *= Noise.x;
                    V2.x *= Noise.x;

                    V1 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V1, DegreesY) + Offs, BWP.y,Type,GInfo.HeightSide,Noise.y,Scale);                        
                    if (V1.y == -1 || Mathf.Abs(YY - V1.y) > Scale)
                        break;

                    V2 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V2, DegreesY) + Offs, BWP.y, Type, GInfo.HeightSide, Noise.y, Scale);
                    if (V2.y == -1 || Mathf.Abs(YY - V2.y) > Scale)
                        break;

                    if (Mathf.Abs(V1.y - V2.y) > Noise.x + Scale)
                        break;

                    if (!GInfo.AlignToGround)
                    {
                        V1.y = Mathf.Min(V1.y, V2.y);
                        V2.y = V1.y;
                    }  
                    Info.Vertices.CheckArray(4);

                    Info.Vertices.AddSafe(V1);

                    if (GInfo.NoiseScaleModule != null)
                    {
                        Info.Vertices.AddSafe(V1 + Vector3.up * TestUv);
                        Info.Vertices.AddSafe(V2 + Vector3.up * TestUv);
                    }
                    else
                    {
                        V1.y += Noise.y;
                        Info.Vertices.AddSafe(V1);
                        V2.y += Noise.y;
                        Info.Vertices.AddSafe(V2);
                        // V2 is lowered back to ground level so the fourth vertex closes the quad
                        // at its base.
                        V2.y -= Noise.y;
                    }

                    Info.Vertices.AddSafe(V2);

                    AddPlane(GInfo, Info, GrassUv, UvOffsets,0);

                    if (GInfo.GenerateColors)
                    {
                        if (!HasColors)
                        {
                            HasColors = true;
                            Info.Colors.CheckArray(Info.Vertices.Count - 4);

                            for (x = 0; x < Info.Vertices.Count - 4; x++)
                            {
                                Info.Colors.AddSafe(Color.white);
                            }
                        }
                        Info.Colors.CheckArray(4);
                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                            V1.x + BWP.x,
                            V1.y + BWP.y,
                            V1.z + BWP.z,
                            0
                            ));                            

                        V1 = Info.Vertices.array[Info.Vertices.Count - 3];
                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                            V1.x + BWP.x,
                            V1.y + BWP.y,
                            V1.z + BWP.z,
                            1
                            ));
                        V1 = Info.Vertices.array[Info.Vertices.Count - 2];
                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                            V1.x + BWP.x,
                            V1.y + BWP.y,
                            V1.z + BWP.z,
                            1
                            ));

                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo, 
                            V2.x + BWP.x,
                            V2.y + BWP.y,
                            V2.z + BWP.z,
                             0));
                    }
                    else if(HasColors)
                    {
                        Info.Colors.AddSafe(GrassWindColor, Color.white, Color.white, GrassWindColor);
                    }

                    V1.x = V1.z = -0.5f;
                    V2.x = V2.z = 0.5f;
                    V1.y = V2.y = 0;
                    V1.x *= Noise.x;
                    V2.x *= Noise.x;
                    V1 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V1, DegreesY + 90) + Offs, BWP.y, Type, GInfo.HeightSide, Noise.y, Scale);
                    // For the second quad, only missing ground and the width-plus-one-voxel slope
                    // limit are checked, not the distance to the voxel height.
                    if (V1.y == -1)
                        break;
                    V2 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V2, DegreesY + 90) + Offs, BWP.y, Type, GInfo.HeightSide, Noise.y, Scale);
                    if (V2.y == -1)
                        break;

                    if (Mathf.Abs(V1.y - V2.y) > Noise.x + Scale)
                        break;

                    if (!GInfo.AlignToGround)
                    {
                        V1.y = Mathf.Min(V1.y, V2.y);
                        V2.y = V1.y;
                    }  

                    Info.Vertices.CheckArray(4);
                    Info.Vertices.AddSafe(V1);
                   
                    if (GInfo.NoiseScaleModule != null)
                    {
                        Info.Vertices.AddSafe(V1 + Vector3.up * TestUv);                            
                        Info.Vertices.AddSafe(V2 + Vector3.up * TestUv);                            
                    }
                    else
                    {
                        V1.y += Noise.y;
                        Info.Vertices.AddSafe(V1);                            
                        V2.y += Noise.y;
                        Info.Vertices.AddSafe(V2);                            
                        V2.y -= Noise.y;
                    }
                    Info.Vertices.AddSafe(V2);

                    AddPlane(GInfo, Info, GrassUv, UvOffsets,0);

                    if (GInfo.GenerateColors)
                    {
                        if (!HasColors)
                        {
                            HasColors = true;
                            Info.Colors.CheckArray(Info.Vertices.Count - 4);

                            for (x = 0; x < Info.Vertices.Count - 4; x++)
                            {
                                Info.Colors.AddSafe(Color.white);
                            }
                        }
                        Info.Colors.CheckArray(4);
                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                            V1.x + BWP.x,
                            V1.y + BWP.y,
                            V1.z + BWP.z,
                            0
                            ));                            

                        V1 = Info.Vertices.array[Info.Vertices.Count - 3];
                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                            V1.x + BWP.x,
                            V1.y + BWP.y,
                            V1.z + BWP.z,
                            1
                            ));

                        V1 = Info.Vertices.array[Info.Vertices.Count - 2];
                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                            V1.x + BWP.x,
                            V1.y + BWP.y,
                            V1.z + BWP.z,
                            1
                            ));

                        Info.Colors.AddSafe(GenerateNoiseColor(GInfo, 
                            V2.x + BWP.x,
                            V2.y + BWP.y,
                            V2.z + BWP.z,
                             0));
                    }
                    else if (HasColors)
                    {
                        Info.Colors.AddSafe(GrassWindColor, Color.white, Color.white, GrassWindColor);
                    }

                    break;
                // Flat quads lying on the ground. Their count is PlaneMin plus a draw below
                // PlaneMax, or just PlaneMin when PlaneMax is 0.
                case GrassTypes.HORIZONTAL_PLANE:

                    Max = (GInfo.PlaneMax != 0 ? SFast.randomInt(GInfo.PlaneMax) : 0) + GInfo.PlaneMin;

                    for (i = 0; i < Max; i++)
                    {
                        DegreesY= SFast.randomInt(90);
                        Noise = GInfo.RandomScale.RandomNoise3(Block.Voxels.WorldX + x, Block.Voxels.WorldZ + z);
                        SFast.randomVector3fXZ(ref Offs, Scale);

                        V1.z = V2.z = V1.x = -0.5f; V2.x = 0.5f;
                        V1.y = V2.y = 0.005f*i;
                        V1.x *= Noise.x;
                        V2.x *= Noise.x;

                        V1 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V1,DegreesY) + Offs, BWP.y, Type, GInfo.HeightSide, Noise.y, Scale);
                        if (V1.y == -1 || Mathf.Abs(YY-V1.y) > Scale)
                            continue;
                        V2 = GetVertex(Block, LimitX, LimitY, LimitZ, P + MeshUtils.RotateVertice(V2, DegreesY) + Offs, BWP.y, Type, GInfo.HeightSide, Noise.y, Scale);
                        if (V2.y == -1 || Mathf.Abs(YY - V2.y) > Scale)
                            continue;


                        if (Mathf.Abs(V1.y - V2.y) > Noise.x + Scale)
                            continue;

                        // The base edge V1–V2 sits on the ground and the quad extends Noise.y
                        // along the rotated forward axis, so Noise.y sets its depth instead of its
                        // height.
                        Info.Vertices.AddSafe(V1, V1 + MeshUtils.RotateVertice(Vector3.forward * Noise.y, DegreesY), V2 + MeshUtils.RotateVertice(Vector3.forward * Noise.y, DegreesY), V2);
                        AddPlane(GInfo, Info, GrassUv, UvOffsets,0);

                        if (GInfo.GenerateColors)
                        {
                            if (!HasColors)
                            {
                                HasColors = true;
                                Info.Colors.CheckArray(Info.Vertices.Count - 4);

                                for (x = 0; x < Info.Vertices.Count - 4; x++)
                                {
                                    Info.Colors.AddSafe(Color.white);
                                }
                            }

                            Info.Colors.CheckArray(4);
                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                0
                                ));

                            V1 = Info.Vertices.array[Info.Vertices.Count-3];
                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                1
                                ));

                            V1 = Info.Vertices.array[Info.Vertices.Count - 2];
                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo,
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                1
                                ));

                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo, 
                                V2.x + BWP.x, 
                                V2.y + BWP.y, 
                                V2.z + BWP.z, 
                                0));
                        }
                        else if (HasColors)
                        {
                            Info.Colors.AddSafe(GrassWindColor, Color.white, Color.white, GrassWindColor);
                        }
                    }
                    break;

                // Copies the entry's mesh with a random yaw, per-axis scale from Noise and a
                // random ground offset. With the Le_Bas side, each vertex is moved to the local
                // ground height, clamped to ±1.5 voxels. If at least a third of the vertices
                // needed clamping or found no ground, everything appended for this object is
                // rolled back.
                case GrassTypes.CUSTOM_MESH:

                    DegreesY = SFast.randomInt(360);
                    Noise = GInfo.RandomScale.RandomNoise3(Block.Voxels.WorldX + x, Block.Voxels.WorldZ + z);
                    SFast.randomVector3fXZ(ref Offs, Scale);

                    // Converts P from block space into this chunk's space by removing the chunk's
                    // offset inside the block; the vertical position gets no random offset.
                    WPos.x = (P.x - (BWP.x - Block.WorldPosition.x)) + Offs.x;
                    WPos.y = (P.y - (BWP.y - Block.WorldPosition.y));
                    WPos.z = (P.z - (BWP.z - Block.WorldPosition.z)) + Offs.z;

                    if ((GInfo.Data.CColors != null && GInfo.Data.CColors.Length > 0) || GInfo.GenerateColors)
                    {
                        if (!HasColors)
                        {
                            HasColors = true;
                            Info.Colors.CheckArray(Info.Vertices.Count - Info.Colors.Count);

                            for (x = Info.Vertices.Count - Info.Colors.Count; x > 0; x--)
                            {
                                Info.Colors.AddSafe(Color.white);
                            }
                        }
                        Info.Colors.CheckArray(GInfo.Data.CVertices.Length);
                    }

                    Info.Vertices.CheckArray(GInfo.Data.CVertices.Length);
                    Info.Normals.CheckArray(GInfo.Data.CVertices.Length);
                    Info.Tangents.CheckArray(GInfo.Data.CVertices.Length);
                    Info.Uvs.CheckArray(GInfo.Data.CVertices.Length);
                    Info.Triangles.Indices.CheckArray(GInfo.Indices.Length);

                    OldType = Type;
                    WrongVertice = 0;
                    CustomMeshRotation = Quaternion.Euler(0, DegreesY, 0);
                    for (i = 0; i < CV; i++)
                    {
                        V1 = Vector3.Scale(CustomMeshRotation * GInfo.Data.CVertices[i], Noise);
                        
                        if(GInfo.HeightSide == HeightSides.Le_Bas)
                        {
                            V2 = Block.GetLocalHeight(ref GetHeightBlock, V1 + P, ref OldType, null);

                            if (V2.y != -1)
                            {
                                YV = (V2.y - BWP.y - YY);

                                // For example, with Scale 1 a ground point 2 units below the
                                // object (YV = -2) is clamped to -1.5 and counted as wrong.
                                if (YV < -Scale * 1.5f)
                                {
                                    WrongVertice++;
                                    V1.y += -Scale * 1.5f;
                                }
                                else if (YV > Scale * 1.5f)
                                {
                                    WrongVertice++;
                                    V1.y += Scale * 1.5f;
                                }
                                else
                                {
                                    V1.y += YV;
                                }
                            }
                            else
                            {
                                WrongVertice++;
                            }
                        }

                        V1.x += WPos.x;
                        V1.y += WPos.y;
                        V1.z += WPos.z;

                        Info.Vertices.AddSafe(V1);
                        Info.Normals.AddSafe(CustomMeshRotation * GInfo.Data.CNormals[i]);
                        Info.Tangents.AddSafe((CustomMeshRotation * (Vector3)GInfo.Data.CTangents[i]));

                        UV = GInfo.Data.CUVs[i];
                        // Maps the mesh UV into this entry's atlas rect. For example, a rect with
                        // x 0.5 and width 0.25 turns u = 0.4 into 0.6.
                        UV.x = GInfo.Uv.x + GInfo.Uv.width * UV.x;
                        UV.y = GInfo.Uv.y + GInfo.Uv.height * UV.y;

                        Info.Uvs.AddSafe(UV);

                        // Mesh vertex colours are tinted by noise colour when both exist; noise
                        // colour alone uses alpha 0; otherwise white keeps Colors in step with
                        // Vertices.
                        if ((GInfo.Data.CColors != null && GInfo.Data.CColors.Length > 0))
                        {
                            if (GInfo.GenerateColors)
                            {
                                Info.Colors.AddSafe(GInfo.Data.CColors[i] * GenerateNoiseColor(GInfo,
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                1
                                ));
                            }
                            else
                            {
                                Info.Colors.AddSafe(GInfo.Data.CColors[i]);
                            }
                        }
                        else if (GInfo.GenerateColors)
                        {
                            Info.Colors.AddSafe(GenerateNoiseColor(GInfo, 
                                V1.x + BWP.x,
                                V1.y + BWP.y,
                                V1.z + BWP.z,
                                0));
                        }
                        else if (HasColors)
                        {
                            Info.Colors.AddSafe(Color.white);
                        }
                    }

                    // The rollback only lowers the counts, so the vertices just written are
                    // overwritten by the next shape. No indices were added, and TriangleIndex is
                    // not advanced.
                    if(WrongVertice >= GInfo.Data.CVertices.Length/3)
                    {
                        Info.Vertices.Count -= GInfo.Data.CVertices.Length;
                        Info.Normals.Count -= GInfo.Data.CVertices.Length;
                        Info.Tangents.Count -= GInfo.Data.CVertices.Length;
                        Info.Uvs.Count -= GInfo.Data.CVertices.Length;

                        if (HasColors)
                            Info.Colors.Count -= GInfo.Data.CVertices.Length;
                    }
                    else
                    { 
                        for (i = 0; i < GInfo.Indices.Length; i++)
                        {
                            // The mesh's own indices are shifted by the first vertex index of this
                            // copy.
                            Info.Triangles.Indices.AddSafe(GInfo.Indices[i] + Info.TriangleIndex);
                        }

                        Info.TriangleIndex += GInfo.Data.CVertices.Length;
                    }
                    break;
            }
           
        }
    }

    /// <summary>
    /// Samples 3D simplex noise, maps it from -1..1 to 0..1 and looks up NoiseColors. For example,
    /// noise of -0.2 reads the gradient at 0.4. Alpha is replaced by a, which carries the wind
    /// weight.
    /// </summary>
    public static Color GenerateNoiseColor(GrassInfo GInfo, float x, float y, float z,float a)
    {
        float Val = (((float)SimplexNoise.Noise(x * GInfo.NoiseColorScale, y * GInfo.NoiseColorScale, z * GInfo.NoiseColorScale))+1)*0.5f;
        Color N = GInfo.NoiseColors.Evaluate(Val);
        N.a = a;

        return N;
    }

    /// <summary>
    /// Builds a quad centred on Center, where Direction is half the width and HeightDirection is
    /// half the height. Corners are appended base-left, top-left, top-right, base-right to match
    /// AddPlane. Colours use BottomWind as alpha at the base and TopWind at the top.
    /// </summary>
    public static void CreatePlane(GrassInfo GInfo,TempMeshData Info, Rect Uv,Vector2 UvOffsets, Vector3 Center, Vector3 Direction, Vector3 HeightDirection, bool HasColors,Vector3 WorldPosition
        , Color WindColor, float TopWind, float BottomWind,int UvIndex = 0)
    {
        Vector3 BottomLeft = Center - Direction - HeightDirection;
        Vector3 BottomRight = Center + Direction - HeightDirection;
        Vector3 TopLeft = Center - Direction + HeightDirection;
        Vector3 TopRight = Center + Direction + HeightDirection;

        Info.Vertices.CheckArray(4);
        Info.Vertices.AddSafe(BottomLeft);
        Info.Vertices.AddSafe(TopLeft);
        Info.Vertices.AddSafe(TopRight);
        Info.Vertices.AddSafe(BottomRight);

        AddPlane(GInfo, Info, Uv, UvOffsets,UvIndex);

        if (GInfo.GenerateColors)
        {
            if (!HasColors)
            {
                HasColors = true;
                Info.Colors.CheckArray(Info.Vertices.Count - 4);

                for (int i = 0; i < Info.Vertices.Count - 4; i++)
                {
                    Info.Colors.AddSafe(Color.white);
                }
            }

            Info.Colors.CheckArray(4);
            Info.Colors.AddSafe(GenerateNoiseColor(GInfo, BottomLeft.x + WorldPosition.x, BottomLeft.y + WorldPosition.y, BottomLeft.z + WorldPosition.z,BottomWind));
            Info.Colors.AddSafe(GenerateNoiseColor(GInfo, TopLeft.x + WorldPosition.x, TopLeft.y + WorldPosition.y, TopLeft.z + WorldPosition.z,TopWind));
            Info.Colors.AddSafe(GenerateNoiseColor(GInfo, TopRight.x + WorldPosition.x, TopRight.y + WorldPosition.y, TopRight.z + WorldPosition.z,TopWind));
            Info.Colors.AddSafe(GenerateNoiseColor(GInfo,BottomRight.x + WorldPosition.x, BottomRight.y + WorldPosition.y, BottomRight.z + WorldPosition.z,BottomWind));
        }
        else if (HasColors)
        {
            // WindColor is a struct passed by value, so changing its alpha here does not affect
            // the caller's colour.
            Color BottomC = WindColor;
            BottomC.a = BottomWind;
            WindColor.a = TopWind;
            Info.Colors.AddSafe(BottomC, WindColor, WindColor, BottomC);
        }
    }

    /// <summary>
    /// Adds two triangles (0,1,2) and (2,3,0) relative to TriangleIndex for the four vertices just
    /// appended, plus their UVs, up-facing normals and a constant tangent. It then advances
    /// TriangleIndex by 4, so it must be called exactly once after each group of four vertices.
    /// </summary>
    public static void AddPlane(GrassInfo GInfo, TempMeshData Info, Rect Uv,Vector2 UvOffsets, int UvIndex = 0)
    {
        Info.Triangles.Indices.CheckArray(6);

        Info.Triangles.Indices.AddSafe(Info.TriangleIndex);
        Info.Triangles.Indices.AddSafe(Info.TriangleIndex + 1);
        Info.Triangles.Indices.AddSafe(Info.TriangleIndex + 2);

        Info.Triangles.Indices.AddSafe(Info.TriangleIndex + 2);
        Info.Triangles.Indices.AddSafe(Info.TriangleIndex + 3);
        Info.Triangles.Indices.AddSafe(Info.TriangleIndex);

        Vector2 V = new Vector2();

        Info.Uvs.CheckArray(4);
        if (!GInfo.UseCustomUVs)
        {
            // Atlas corners are pulled inward by UvOffsets. For example, a rect starting at 0.25
            // with width 0.25 and an offset of 0.001 gives u from 0.251 to 0.499.
            V.x = Uv.x + UvOffsets.x;
            V.y = Uv.y + UvOffsets.y;
            Info.Uvs.AddSafe(V);

            V.x = Uv.x + UvOffsets.x;
            V.y = Uv.height + Uv.y - UvOffsets.y;
            Info.Uvs.AddSafe(V);

            V.x = Uv.x + Uv.width - UvOffsets.x;
            V.y = Uv.y + Uv.height - UvOffsets.y;
            Info.Uvs.AddSafe(V);

            V.x = Uv.x + Uv.width - UvOffsets.x;
            V.y = Uv.y + UvOffsets.y;
            Info.Uvs.AddSafe(V);
        }
        else
        {
            // A custom rect is given in 0..1 of the entry's atlas rect. For example, atlas rect
            // (0.5, 0, 0.25, 0.5) with custom rect (0.5, 0.5, 0.5, 0.5) gives u 0.625..0.75 and v
            // 0.25..0.5.
            Rect UseRect = GInfo.CustomUVs[UvIndex];

            float PLeft = Uv.x + UseRect.x * Uv.width;
            float PBottom = Uv.y + UseRect.y * Uv.height;
            float PRight = PLeft + Uv.width * UseRect.width;
            float PTop = PBottom + Uv.height * UseRect.height;

            V.x = PLeft;
            V.y = PBottom;
            Info.Uvs.AddSafe(V);

            V.x = PLeft;
            V.y = PTop;
            Info.Uvs.AddSafe(V);

            V.x = PRight ;
            V.y = PTop ;
            Info.Uvs.AddSafe(V);

            V.x = PRight;
            V.y = PBottom;
            Info.Uvs.AddSafe(V);
        }

        Info.Normals.AddSafe(Vector3.up, Vector3.up, Vector3.up, Vector3.up);

        Vector4 Xu = new Vector4(0, 1, 0, 1);
        Info.Tangents.AddSafe(Xu, Xu, Xu, Xu);

        Info.TriangleIndex += 4;
    }

    /// <summary>
    /// Finds the ground under a block-local point, from below for Le_Bas and from the top
    /// otherwise, and returns the point in chunk-local space on that ground. y = -1 means no ground
    /// was found and is returned unchanged. With the top side, the point is lowered by Height.
    /// </summary>
    public Vector3 GetVertex(ITerrainBlock Block, int StartX, int StartY, int StartZ, Vector3 LocalWorldPosition, float WorldPositionY, byte GroundType, HeightSides Side, float Height, float Scale)
    {
        Vector3 V;
        if (Side == HeightSides.Le_Bas)
            V = Block.GetLocalHeight(ref Block, LocalWorldPosition, ref GroundType, null);
        else
            V = Block.GetTopLocalHeight(ref Block, LocalWorldPosition, ref GroundType, null);

        if (V.y == -1)
            return V;

        // The ground height is made relative to the chunk's world Y, and X and Z are shifted by
        // the chunk's start voxel times Scale.
        LocalWorldPosition.y = V.y - WorldPositionY;

        LocalWorldPosition.x -= StartX * Scale;
        LocalWorldPosition.z -= StartZ * Scale;
        LocalWorldPosition.y -= Side == HeightSides.Le_Bas ? 0 : Height;

        Block.GetPositionOffset(ref LocalWorldPosition.x, ref LocalWorldPosition.y, ref LocalWorldPosition.z);

        return LocalWorldPosition;
    }

    /// <summary>
    /// Each chunk and LOD gets its own GrassScript slot, found by the hash of InternalDataName and
    /// the index ChunkId + TotalChunksPerBlock · LODLevel. For example, chunk 5 at LOD 2 with 64
    /// chunks per block uses slot 133. A new script is taken from the pool only when valid data
    /// arrives, and it starts fading in at the current time.
    /// </summary>
    public override void ApplyMesh(TerrainBlock Block, int ChunkId, IMeshData Data, int GenerateId, int LODLevel)
    {
        int CId = InternalDataName.GetHashCode();
        
        int Index = ChunkId + Block.Information.TotalChunksPerBlock * LODLevel;

        Block.CheckGameObject();

        GrassScript GO = Block.Script.GetSubScript<GrassScript>(CId,Index);

        if (GO == null)
        {
            if(Data != null && Data.IsValid())
            {
                GameObject G = GameObjectPool.GetGameObject(InternalDataName);                    
                GO = G.GetComponent<GrassScript>();

                GO.Init(CId, Index, this, Block.Script);

                GO.transform.position = Block.GetChunkWorldPosition(ChunkId);
                GO.CRenderer.enabled = true;

                GO.FadeTime = LOD[LODLevel].FadeTime;
                GO.FadeStart = ThreadManager.UnityTime;
                GO.FadeName = LOD[LODLevel].FadePropertyName;

                // Assumes Data came from GenerateMesh as a PropertiesMeshDatas; the property byte
                // tells the script which fade property to drive.
                GO.HasProperties = ((PropertiesMeshDatas)Data).Properties;

                GO.Apply(Data);

                GO.CRenderer.shadowCastingMode = LOD[LODLevel].CastShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                GO.CRenderer.receiveShadows = LOD[LODLevel].ReceiveShadow;

                GO.UpdateFade();
            }
        }
        else
        {
            // An existing slot with empty or invalid data is closed, which is how a chunk that has
            // lost all its grass is removed.
            if (Data == null || !Data.IsValid())
            {
                GO.Close(true);
            }
            else
                GO.Apply(Data);
        }
    }

    public override void DesactiveChunk(TerrainBlock Block, int ChunkId, int LODLevel)
    {
        base.DesactiveChunk(Block, ChunkId, LODLevel);
        
        if (Block.Script == null) return;

        // Uses the same slot formula as ApplyMesh, so the matching LOD's renderer is closed.
        GrassScript G = Block.Script.GetSubScript<GrassScript>(InternalDataName.GetHashCode(), ChunkId + Block.Information.TotalChunksPerBlock * LODLevel);
        if(G != null)
        {
            G.Close(true);
        }
    }

    /// <summary>
    /// Closes every grass script on the block with Close(false), skipping empty slots in the
    /// container.
    /// </summary>
    public override void OnTerrainUnityClose(TerrainBlock Terrain)
    {
        if (Terrain.Script == null) return;

        ITerrainScript.SubScriptsContainer Container = Terrain.Script.GetContainer(InternalDataName.GetHashCode(), false);

        if (Container == null) return;

        for (int i = 0; i < Container.Scripts.Count; i++)
        {
            if (Container.Scripts.array[i] == null) continue;

            Container.Scripts.array[i].Close(false);
        }
    }
    
    public override void OnFlushVoxels(ActionThread Thread, TerrainObject Obj, ref VoxelFlush Voxel)
    {
        SimpleTypeDatas GData = Voxel.Block.Voxels.GetCustomData<SimpleTypeDatas>(InternalDataName);

        // Clears the object stored at the flushed voxel; when the call returns non-zero, the chunk
        // is queued for rebuilding.
        if (GData.SetByteIfExist(Voxel.x, Voxel.y, Voxel.z, 0) !=0)
        {
            AddToFlush(new TerrainChunkRef(Voxel.Block, Voxel.ChunkId), 0);
        }
    }

    public virtual byte GetGroundType(string Name)
    {
        return ((byte)GroundType);
    }

    public override int GetDataIdByName(string Name)
    {
        // ObjectId equals the list index assigned in OnInitManager.
        return GetInfo(Name).ObjectId;
    }

    public override KeyValuePair<string,int>[] GetDatas()
    {
        KeyValuePair<string, int>[] Datas = new KeyValuePair<string, int>[Grass.Count];
        for (int i = 0; i < Grass.Count; i++)
        {
            // Names come from each entry's texture and ids from its list position, matching
            // ObjectId.
            Datas[i] = new KeyValuePair<string, int>(Grass[i].Texture.name,i);
        }
        return Datas;
    }

    /// <summary>
    /// Only SET changes are handled. The stored byte is Point.Id + 1, so 0 can mean no grass. If
    /// the voxel already holds that value, nothing is written and no chunk is marked.
    /// </summary>
    public override void ApplyPoint(IBlockProcessor.ProcessorVoxelPoint Point)
    {
        SimpleTypeDatas Data = Point.Block.Voxels.GetCustomData<SimpleTypeDatas>(InternalDataName);

        if (Data == null)
            return;

        switch (Point.ModifyType)
        {
            case IBlockProcessor.ProcessorVoxelChangeType.SET:

                byte TypeB = Data.GetByte(Point.x, Point.y, Point.z);
                if (TypeB != Point.Id + 1)
                {
                    // Also writes an int of 0 and the point's rotation alongside the byte.
                    Data.SetByteIntFloat(Point.x, Point.y, Point.z, (byte)(Point.Id + 1),0,Point.Rotation);                       

                    TerrainChunkRef t = new TerrainChunkRef(Point.Block, Point.ChunkId);
                    // The chunk id is converted to the processor's chunk resolution before it is
                    // compared, so edits inside one merged chunk are recorded only once.
                    ConvertChunkResolution(Point.Block, ref t.ChunkId);

                    if (!ModifiedChunks.Contains(t))
                    {
                        ModifiedChunks.Add(t);
                    }
                    
                }
                break;                
        }
    }

    public static int _CutoffId = 0;
}
