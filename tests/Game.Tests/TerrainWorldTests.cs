using System.Linq;
using TerrainEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine's other worlds and terrain sources, each set up as a caller of the engine would:
/// another manager in place of the game's TransvoxelManager, or other processors on its object.
/// </summary>
public class TerrainWorldTests : GameTest
{
    /// <summary>
    /// The game's terrain object (Scenes.TerrainPart) with manager T in place of its
    /// TransvoxelManager and Brivenex's Manager, taking their Informations, palette and chunk
    /// prefab; only the children named in Keep stay. The object stays inactive until the caller
    /// has set the rest up and activates it.
    /// </summary>
    internal static T Swap<T>(int Seed, IVoxelPalette Palette, params string[] Keep) where T : TerrainManager
    {
        GameObject Terrain = Scenes.TerrainPart();
        Terrain.SetActive(false);
        TransvoxelManager Old = Terrain.GetComponent<TransvoxelManager>();
        T Manager = Terrain.AddComponent<T>();
        Manager.Informations = Old.Informations;
        Manager.ChunkPrefab = Old.ChunkPrefab;
        Manager.Palette = Palette ?? Old.Palette;
        Object.DestroyImmediate(Old);
        Object.DestroyImmediate(Terrain.GetComponent<Brivenex.TerrainEngineExpanded.Manager>());
        foreach (Transform Child in Terrain.transform.Cast<Transform>().ToArray())
            if (!Keep.Contains(Child.name))
                Object.DestroyImmediate(Child.gameObject);
        Manager.Informations.Init();
        Manager.Informations.Seed = "" + Seed;
        return Manager;
    }

    /// <summary>
    /// A chunk prefab on the terrain layer with the chunk script T, kept inactive as a template.
    /// </summary>
    internal static GameObject Chunk<T>() where T : TerrainChunkScript
    {
        GameObject Chunk = new GameObject("Chunk");
        Chunk.SetActive(false);
        Chunk.layer = 8;
        Chunk.AddComponent<MeshFilter>();
        Chunk.AddComponent<MeshRenderer>();
        Chunk.AddComponent<T>();
        return Chunk;
    }

    internal static GameObject Viewer(Vector3 Position)
    {
        GameObject Viewer = new GameObject("Main Camera");
        Viewer.tag = "MainCamera";
        Viewer.transform.position = Position;
        Viewer.AddComponent<Camera>();
        Viewer.AddComponent<TerrainObject>();
        Viewer.AddComponent<LocalTerrainObjectServerScript>().CTransform = Viewer.transform;
        return Viewer;
    }

    internal static void Loaded(TerrainManager Manager, int Blocks)
    {
        StepUntil(() => Manager.isLoaded && Manager.Container.Blocks.Count == Blocks && Manager.Builder.Actions.Count == 0
            && !Manager.Builder.BlockBuilder.IsGenerating, 3000, "terrain loaded");
    }

    [Fact]
    public void MarchingManagerMeshesTheGameTerrainAtFullResolution()
    {
        MarchingManager Manager = Swap<MarchingManager>(5, null, "Palette", "HeightMap", "Colliders");
        Manager.gameObject.SetActive(true);
        Viewer(new Vector3(32, 50, 32));
        Loaded(Manager, 9);
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        Assert.IsType<MarchingBlock>(Block);
        RaycastHit Hit;
        StepUntil(() => Down(20, 24, out Hit) && Down(44, 40, out Hit), 600, "chunk colliders");
        foreach (Vector2 P in new[] { new Vector2(20, 24), new Vector2(27, 41), new Vector2(44, 40) })
        {
            Assert.True(Down(P.x, P.y, out Hit));
            float Height = Block.Voxels.HeightMap.GetHeight((int)P.x, (int)P.y);
            Assert.InRange(Hit.point.y, Height - 0.55f, Height - 0.45f);
        }
    }

    /// <summary>
    /// The cube world: VoxelManager with a VoxelPalette of BlockInformation, the game's height map
    /// as generator, a colour generator named as the Grass block, and the minimap processor with
    /// its follower camera around the viewer.
    /// </summary>
    [Fact]
    public void CubeWorldMeshesAndItsMinimapFollows()
    {
        GameObject Palette = new GameObject("Palette");
        VoxelPalette Blocks = Palette.AddComponent<VoxelPalette>();
        Blocks.VoxelBlocks = new[]
        {
            new BlockInformation { Name = "None", VoxelType = VoxelTypes.EMPTY },
            new BlockInformation { Name = "Grass", VoxelType = VoxelTypes.OPAQUE, Top = new Texture2D(8, 8), Side = new Texture2D(8, 8), Bottom = new Texture2D(8, 8) },
            new BlockInformation { Name = "Water", VoxelType = VoxelTypes.FLUID, Top = new Texture2D(64, 64) },
        };
        VoxelManager Manager = Swap<VoxelManager>(6, Blocks, "HeightMap", "Colliders");
        Palette.transform.SetParent(Manager.transform, false);
        Manager.ChunkPrefab = Chunk<TerrainChunkScript>();
        Manager.WorldTextureShader = Shader.Find("Diffuse");
        Manager.WorldTextureShaderAlpha = Shader.Find("Transparent/Diffuse");
        Manager.ColorGameObject = new GameObject("Colors");
        NoiseColorGenerator Noise = Manager.ColorGameObject.AddComponent<NoiseColorGenerator>();
        Noise.Name = "grass";
        Noise.AllowedFaces = new[] { BlockHelper.BlockFace.Top };
        Noise.NoiseDetail = 40;
        Noise.NormalColor = Color.green;
        Noise.NoiseMin = Color.red;
        Noise.NoiseMax = Color.blue;

        GameObject View = Viewer(new Vector3(32, 50, 32));
        GameObject MinimapCamera = new GameObject("Minimap Camera");
        FollowTransformScript Follower = MinimapCamera.AddComponent<FollowTransformScript>();
        Follower.LookAt = Follower.FollowRotation = false;
        Follower.PositionOffset = new Vector3(0, 100, 0);
        GameObject Minimap = new GameObject("Minimap");
        Minimap.transform.SetParent(Manager.transform, false);
        MiniMapProcessor Maps = Minimap.AddComponent<MiniMapProcessor>();
        Maps.PlayerTObject = View.GetComponent<TerrainObject>();
        Maps.Follower = Follower;
        Manager.gameObject.SetActive(true);
        Loaded(Manager, 9);

        // The chunk meshes: grass cubes whose tops the generator colours, sides white.
        RaycastHit Hit;
        StepUntil(() => Down(32, 32, out Hit), 600, "chunk collider");
        Assert.True(Down(32, 32, out Hit));
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        Assert.IsType<VoxelBlock>(Block);
        Assert.Equal(Mathf.Floor(Hit.point.y), Hit.point.y, 3);
        Mesh Chunk = Hit.collider.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] Normals = Chunk.normals;
        Color[] Colors = Chunk.colors;
        Assert.Equal(Chunk.vertexCount, Colors.Length);
        Assert.Contains(Enumerable.Range(0, Colors.Length), i => Normals[i] == Vector3.up && Colors[i] != Color.white);
        Assert.All(Enumerable.Range(0, Colors.Length).Where(i => Normals[i] != Vector3.up), i => Assert.Equal(Color.white, Colors[i]));
        // BuildType VERTICES_5: each face a centre vertex and four triangles.
        Assert.Equal(0, Chunk.vertexCount % 5);
        Assert.Equal(Chunk.vertexCount / 5 * 12, Chunk.GetTriangles(0).Length);

        // Water put in by the modification interface is meshed apart, with its alpha material.
        BoxOperator Box = new BoxOperator();
        Box.InitPosition(Block, Block.GetVoxelFromWorldPosition(Hit.point + Vector3.up * 0.5f, false));
        Box.Init(Manager.Palette.GetVoxelId("Water"), 1f, VoxelModificationType.SET_TYPE_SET_VOLUME, false);
        Box.SizeX = Box.SizeY = Box.SizeZ = 1;
        Manager.ModificationInterface.AddOperator(Box);
        IAction Flush = Manager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        MeshRenderer Renderer = Hit.collider.GetComponent<MeshRenderer>();
        StepUntil(() => Flush.IsDone() && Renderer.sharedMaterials.Length == 2, 600, "water meshed");
        Assert.Equal(Blocks.VoxelBlocks[2].FluidMaterial, Renderer.sharedMaterials[1]);
        Assert.Equal("Transparent/Diffuse", Renderer.sharedMaterials[1].shader.name);
        Mesh Watered = Hit.collider.GetComponent<MeshFilter>().sharedMesh;
        // Its faces take the whole water texture (inset 1/64), not a rect of the atlas.
        Assert.Contains(Watered.GetTriangles(1), i => Watered.uv[i].x > 0.98f && Watered.uv[i].x < 0.99f);

        // The minimap meshes the blocks around the viewer on layer Minimap; its camera follows.
        StepUntil(() => Object.FindObjectsOfType<MeshFilter>().Count(F => F.gameObject.layer == 31) == 9, 600, "minimaps");
        Assert.NotEmpty(Object.FindObjectsOfType<MeshFilter>().First(F => F.name == "Minimap :" + Block.WorldPosition).sharedMesh.vertices);
        Assert.Equal(new Vector3(32, 150, 32), MinimapCamera.transform.position);
        View.transform.position = new Vector3(40, 60, 20);
        StepUntil(() => MinimapCamera.transform.position == new Vector3(40, 160, 20), 60, "minimap camera follows");
    }

    /// <summary>
    /// Unity Terrain import: the four converters in place of the game's height map, grass and
    /// objects, fed from a TerrainData 128 units wide (65 height samples, 64 detail samples), on
    /// voxels of 2 units, so one heightmap cell and one detail sample are one voxel.
    /// </summary>
    [Fact]
    public void UnityTerrainConvertersBringItsDataIn()
    {
        TerrainData Data = new TerrainData();
        Data.heightmapResolution = 65;
        Data.size = new Vector3(128, 40, 128);
        float[,] Heights = new float[65, 65];
        for (int z = 0; z < 65; z++)
            for (int x = 0; x < 65; x++)
                Heights[z, x] = 0.8f * x / 64 + 0.1f * z / 64;
        Data.SetHeights(0, 0, Heights);
        GameObject Bush = new GameObject("Bush");
        Bush.SetActive(false);
        Bush.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, uv = new Vector2[3], colors = new Color[3], triangles = new[] { 0, 1, 2 } };
        Bush.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Terrain/Grass");
        Data.detailPrototypes = new[] { new DetailPrototype { prototype = Bush }, new DetailPrototype { prototypeTexture = Resources.Load<Texture2D>("Terrain/GrassBlade") } };
        Data.SetDetailResolution(64, 8);
        int[,] Layer = new int[64, 64];
        Layer[10, 20] = 5;
        Data.SetDetailLayer(0, 0, 0, Layer);
        Layer = new int[64, 64];
        Layer[30, 40] = 3;
        Data.SetDetailLayer(0, 0, 1, Layer);
        Data.treePrototypes = new[] { new TreePrototype { prefab = Resources.Load<GameObject>("Terrain/Tree") } };
        Data.treeInstances = new[] { new TreeInstance { position = new Vector3(0.25f, 0.1f, 0.75f), rotation = 1f, heightScale = 1, widthScale = 1 } };

        TransvoxelManager Manager = Swap<TransvoxelManager>(7, null, "Palette", "Colliders");
        Manager.Informations.Scale = 2;
        Material Grass = Resources.Load<Material>("Terrain/Grass");
        GameObject Child = new GameObject("Heights");
        Child.AddComponent<UnityTerrainConverterProcessor>().UnityTerrain = Data;
        Child.transform.SetParent(Manager.transform, false);
        Child = new GameObject("Details");
        UnityTerrainDetailsConverter Details = Child.AddComponent<UnityTerrainDetailsConverter>();
        Details.UnityTerrain = Data;
        Details.DataName = "Details";
        Details.LOD[0].Material = Grass;
        Child.transform.SetParent(Manager.transform, false);
        Child = new GameObject("Grass");
        UnityTerrainGrassConverter Blades = Child.AddComponent<UnityTerrainGrassConverter>();
        Blades.UnityTerrain = Data;
        Blades.DataName = "Grass";
        Blades.LOD[0].Material = Grass;
        Child.transform.SetParent(Manager.transform, false);
        Child = new GameObject("Objects");
        UnityTerrainGameObjectConverter Trees = Child.AddComponent<UnityTerrainGameObjectConverter>();
        Trees.UnityTerrain = Data;
        Trees.DataName = "Objects";
        Child.transform.SetParent(Manager.transform, false);
        Manager.gameObject.SetActive(true);
        Viewer(new Vector3(64, 30, 64));
        Loaded(Manager, 9);

        // Heights: voxel (x, z) reads sample (x, z), 20 voxels (40 units) a full height, plus a half.
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        foreach (Vector2 P in new[] { new Vector2(60, 10), new Vector2(20, 50), new Vector2(33, 33) })
            Assert.Equal((0.8f * P.x / 64 + 0.1f * P.y / 64) * 20 + 0.5f, Block.Voxels.HeightMap.GetHeight((int)P.x, (int)P.y), 2);

        // The mesh detail at sample (20, 10), the grass at (40, 30), each on its column's ground.
        int y = (int)Block.Voxels.HeightMap.GetHeight(20, 10);
        Assert.Equal(1, Block.Voxels.GetCustomData<SimpleTypeDatas>("Details-Details").GetByte(20, y, 10));
        Assert.Single(Details.Container.Details);
        y = (int)Block.Voxels.HeightMap.GetHeight(40, 30);
        Assert.Equal(1, Block.Voxels.GetCustomData<SimpleTypeDatas>("Grass-Grass").GetByte(40, y, 30));
        Assert.Single(Blades.Container.Grass);

        // The tree at a quarter and three quarters of the terrain, stored with its rotation of
        // 1 radian in degrees (57, kept to a 255th of a turn), spawned there.
        GameObjectDatas Objects = Block.Voxels.GetCustomData<GameObjectDatas>("GO-Objects");
        GameObjectDatas.LocalObjectPositionId Stored = Objects.Chunks.Where(C => C != null).SelectMany(C => C.array.Take(C.Count)).Single(P => P.Id == 1);
        Assert.Equal(new[] { 16, 48 }, new int[] { Stored.x, Stored.z });
        Assert.InRange(Objects.ConvertOrientation(Stored.AngleY), 55, 57);
        IGameObjectsScriptsContainer Tree = null;
        StepUntil(() => (Tree = Object.FindObjectsOfType<IGameObjectsScriptsContainer>().FirstOrDefault()) != null, 600, "tree spawned");
        Assert.InRange(Tree.transform.position.x, 32, 34);
        Assert.InRange(Tree.transform.position.z, 96, 98);
    }

    /// <summary>
    /// The 2D world: Voxel2DManager with a tile palette (Dirt at 2, as the biome's grass pass reads
    /// it) sharing one decoder, Voxel2DBiome generating, chunks with Voxel2DChunkScript, Add's
    /// parts on its object before it starts, and the orthographic viewer View at (32, 32, -10).
    /// </summary>
    internal static Voxel2DManager World2D(System.Action<GameObject> Add, out GameObject View)
    {
        // The engine's threads and real-time frames of the game's terrain part, not its manager.
        Object.DestroyImmediate(Scenes.TerrainPart());
        GameObject Terrain = new GameObject("TerrainManager");
        Terrain.SetActive(false);
        Voxel2DManager Manager = Terrain.AddComponent<Voxel2DManager>();
        Manager.Informations = new TerrainInformation
        {
            Name = "World2D", FolderName = "GameData/World2D", Scale = 1, Seed = "8", WorldGroundLevel = 32, DataType = TerrainDataType.TYPE_DATA,
            VoxelPerChunkXYZ = VoxelSizes.SIZE_16, ChunkPerBlockXYZ = VoxelSizes.SIZE_4,
            MinRange = new VectorI3(-1, -1, 0), MaxRange = new VectorI3(1, 1, 0),
        };
        Manager.ChunkPrefab = Chunk<Voxel2DChunkScript>();
        GameObject Palette = new GameObject("Palette");
        Palette.transform.SetParent(Terrain.transform, false);
        Voxel2DTileDecoder Decoder = Palette.AddComponent<Voxel2DTileDecoder>();
        Decoder.Tiles = new[] { new Voxel2DTile { Name = "Full", Tiles = new[] { new Vector2(0, 0), new Vector2(1, 0) } } };
        Voxel2DPalette Tiles = Palette.AddComponent<Voxel2DPalette>();
        Tiles.VoxelBlocks = new[] { "None", "Grass", "Dirt", "Flore", "Copper", "Stone", "Ore", "Tree", "TreeBranche", "TreeTop", "Lianes", "Spider" }
            .Select(Name => new Voxel2DInformation { Name = Name, VoxelType = Name == "None" ? VoxelTypes.EMPTY : VoxelTypes.OPAQUE, Tiles = new Texture2D(64, 64), Decoder = Decoder })
            .ToArray();
        Manager.Palette = Tiles;
        // Without caves each column is solid up to its noise surface.
        GameObject Biome = new GameObject("Biome");
        Biome.AddComponent<Voxel2DBiome>().CanGenerateCaves = false;
        Biome.transform.SetParent(Terrain.transform, false);
        Add?.Invoke(Terrain);
        Terrain.SetActive(true);

        View = Viewer(new Vector3(32, 32, -10));
        // The blocks load at depth 0, in front of the camera.
        View.GetComponent<LocalTerrainObjectServerScript>().FixedPositions = new Vector3(0, 0, 1);
        Camera Cam = View.GetComponent<Camera>();
        Cam.orthographic = true;
        Cam.orthographicSize = 16;
        return Manager;
    }

    /// <summary>
    /// In the 2D world, both editing tools on the orthographic camera: a mouse click paints the
    /// selected tile, a one-finger touch removes one.
    /// </summary>
    [Fact]
    public void World2DGeneratesAndMouseAndTouchEditATile()
    {
        GameObject View;
        Voxel2DManager Manager = World2D(null, out View);
        Camera Cam = View.GetComponent<Camera>();
        Voxel2DModifyTool Mouse = View.AddComponent<Voxel2DModifyTool>();
        Mouse.SelectedID = 5;
        Voxel2DTouchModifyTool Touch = View.AddComponent<Voxel2DTouchModifyTool>();
        Touch.CursorObject = new GameObject("Cursor");
        Touch.ToolSize = 0;
        Loaded(Manager, 9);

        // Dirt up to the noise surface, grass on top, meshed in tiles: a column of block (0,0,0),
        // or of the block below or above, whose surface lies inside it.
        TerrainBlock Block = null;
        int X = 0, Top = 0;
        foreach (int By in new[] { 0, -1, 1 })
        {
            Block = Manager.Container.GetBlock(new VectorI3(0, By, 0)) as TerrainBlock;
            X = Enumerable.Range(0, 64).FirstOrDefault(x => Enumerable.Range(4, 54).Any(y => Block.Voxels.GetType(x, y, 0) == 1 && Block.Voxels.GetType(x, y + 1, 0) == 0), -1);
            if (X >= 0)
                break;
        }
        Assert.True(X >= 0, "a surface in the blocks");
        Top = Enumerable.Range(4, 54).Last(y => Block.Voxels.GetType(X, y, 0) == 1 && Block.Voxels.GetType(X, y + 1, 0) == 0);
        Assert.Equal(2, Block.Voxels.GetType(X, Top - 2, 0));
        Assert.Contains(Object.FindObjectsOfType<Voxel2DChunkScript>(), C => C.GetMesh(false) != null && C.GetMesh(false).vertexCount > 0);
        Vector3 Surface = Block.WorldPosition + new Vector3(X, Top, 0);

        // A left click on the air 3 above the surface paints it with the selected Stone.
        View.transform.position = Surface + new Vector3(0, 0, -10);
        EngineHost.Step(1);
        Assert.Equal(0, Block.Voxels.GetType(X, Top + 3, 0));
        Input.HostSetMousePosition(Cam.WorldToScreenPoint(Surface + new Vector3(0.5f, 3.5f, 0)));
        Input.HostSetKey(KeyCode.Mouse0, true);
        EngineHost.Step(1);
        Input.HostSetKey(KeyCode.Mouse0, false);
        StepUntil(() => Block.Voxels.GetType(X, Top + 3, 0) == 5, 300, "mouse edit");
        Assert.Equal(0, Block.Voxels.GetType(X, Top + 4, 0));

        // A one-finger tap removes the dirt under the cursor, 10 ahead of the camera.
        View.transform.position = Surface + new Vector3(0, -2, -10);
        EngineHost.Step(2);
        Input.HostSetTouches(new Touch { position = new Vector2(100, 100), phase = TouchPhase.Began });
        StepUntil(() => Block.Voxels.GetType(X, Top - 2, 0) == 0, 300, "touch edit");
        Assert.Equal(2, Block.Voxels.GetType(X, Top - 3, 0));
    }
}
