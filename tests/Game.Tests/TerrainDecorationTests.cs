/*
 * Builds the game's terrain with extra decoration parts and checks what they do. Load starts each
 * terrain with a caller's callback that adds parts to the terrain object, then steps the engine
 * until the terrain is ready. The first test uses a made-up detail mesh, and each test drives the
 * result through engine steps, voxel edits, viewer moves or key presses. Most tests keep objects
 * such as flames, stones and bushes inactive as templates, then find the active copies by name or
 * component. Each test checks the terrain data, the meshes or the scene objects it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TerrainEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// The terrain engine's decoration processors and scripts, held as a caller of the engine holds
/// them: extra processors on the game's TerrainManager object before the terrain starts, scripts
/// on scene and spawned objects.
/// </summary>
public class TerrainDecorationTests : GameTest
{
    /// <summary>
    /// The game's terrain with the caller's parts, stepped (bounded) until the blocks around the
    /// viewer are built and the ground under it has colliders.
    /// </summary>
    static TerrainManager Load(int Seed, Action<GameObject> Parts)
    {
        TerrainManager Manager = Scenes.BuildTerrain(Seed, Parts);
        RaycastHit Hit;
        // All four conditions must hold in the same step: the manager reports loaded, the
        // container holds exactly nine blocks, the block builder is not generating, and a downward
        // ray at x 32, z 32 hits a collider. The hit itself is thrown away; the ray only shows
        // that ground colliders exist there.
        StepUntil(() => Manager.isLoaded && Manager.Container.Blocks.Count == 9 && !Manager.Builder.BlockBuilder.IsGenerating && Down(32, 32, out Hit), 3000, "terrain built");
        return Manager;
    }

    static GameObject Child(GameObject Parent, string Name)
    {
        // The new object is parented at once, so it is active only while Parent is active in the
        // hierarchy.
        GameObject Part = new GameObject(Name);
        Part.transform.parent = Parent.transform;
        return Part;
    }

    /// <summary>
    /// A small quad standing on its base, as a detail's mesh.
    /// </summary>
    static MeshFilter Pebble()
    {
        GameObject Quad = new GameObject("Pebble");
        Mesh M = new Mesh();
        // Vertices 0 and 3 lie on the base at y 0 and vertices 1 and 2 on the top at y 0.4. The
        // detail test takes the midpoint of vertices i and i+3 of each quad as its base, which for
        // this quad is (0, 0, 0).
        M.vertices = new[] { new Vector3(-0.2f, 0, 0), new Vector3(-0.2f, 0.4f, 0), new Vector3(0.2f, 0.4f, 0), new Vector3(0.2f, 0, 0) };
        M.uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
        // Two triangles, 0-1-2 and 0-2-3, cover the 0.4 by 0.4 quad with no vertices shared beyond
        // these four.
        M.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        Quad.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
        MeshFilter Filter = Quad.AddComponent<MeshFilter>();
        Filter.sharedMesh = M;
        return Filter;
    }

    [Fact]
    public void DetailsScatterOnTheGroundAndADigRemovesOneAndSpawnsItsObject()
    {
        // Inactive, so the active-object search at the end finds only copies spawned from it,
        // never the template itself.
        GameObject Spawned = new GameObject("Stone");
        Spawned.SetActive(false);
        DetailProcessor Processor = null;
        TerrainManager Manager = Load(5, Terrain =>
        {
            GameObject Part = Child(Terrain, "Details");
            Part.SetActive(false);
            DetailsContainer Container = Part.AddComponent<DetailsContainer>();
            Container.Details = new List<DetailInfo> { new DetailInfo { Object = Pebble(), HeightSide = HeightSides.BOTTOM, AlignToTerrain = false } };
            Processor = Part.AddComponent<DetailProcessor>();
            Processor.DataName = "Details";
            Processor.Density = new Vector2(1, 8);
            Processor.Container = Container;
            // Meshed two chunks a side at a time: an edited chunk is meshed again through its group.
            Processor.Resolution = IViewableProcessor.ViewableResolutions.SIZE_2;
            SpawnOnRemoveProcessorScript Spawn = Child(Part, "SpawnOnRemove").AddComponent<SpawnOnRemoveProcessorScript>();
            // ObjectId 0 and Name "Pebble" match the container's only detail entry, whose mesh
            // object Pebble names "Pebble".
            Spawn.Objects = new List<SpawnOnRemoveProcessorScript.SpawnOnRemoveInfo> { new SpawnOnRemoveProcessorScript.SpawnOnRemoveInfo { Enable = true, Obj = Spawned, ObjectId = 0, Name = "Pebble" } };
            Part.SetActive(true);
        });

        DetailsScript[] Scripts = null;
        // The array is reassigned inside the condition, so when the wait ends Scripts holds the
        // last filter: more than two detail scripts whose meshes have vertices.
        StepUntil(() => (Scripts = UnityEngine.Object.FindObjectsOfType<DetailsScript>().Where(S => S.GetComponent<MeshFilter>().sharedMesh != null && S.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0).ToArray()).Length > 2, 600, "details meshed");
        RaycastHit Hit;
        int Checked = 0;
        foreach (DetailsScript Script in Scripts)
        {
            Vector3[] V = Script.GetComponent<MeshFilter>().sharedMesh.vertices;
            // Steps four vertices at a time, reading each detail as one copy of the Pebble quad in
            // the same vertex order.
            for (int i = 0; i < V.Length; i += 4)
            {
                Vector3 Base = Script.transform.TransformPoint((V[i] + V[i + 3]) / 2);
                // A detail with nothing under it to hit is skipped rather than failed, and it does
                // not count towards Checked.
                if (!Down(Base.x, Base.z, out Hit))
                    continue;
                Checked++;
                Assert.InRange(Base.y, Hit.point.y - 1f, Hit.point.y + 1f);
            }
        }
        // More than ten checked bases are needed, so the test cannot pass on an empty loop.
        Assert.True(Checked > 10);

        // A detail in the viewer's block, near its centre: a dig of its voxel takes it away.
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        SimpleTypeDatas Data = Block.Voxels.GetCustomData<SimpleTypeDatas>("Details-Details");
        FList<BiomeData.SimpleTempObject> Found = new FList<BiomeData.SimpleTempObject>(100);
        // Searches voxels 24 to 40 on x and z over the full height 0 to 64, collecting up to the
        // list's capacity of 100.
        Data.GetObjects(24, 0, 24, 40, 64, 40, Found, null);
        Assert.True(Found.Count > 0);
        BiomeData.SimpleTempObject Detail = Found.array[0];
        Vector3 At = Block.GetWorldPosition(new VectorI3(Detail.x, Detail.y, Detail.z), false);
        // Of the meshed scripts whose position is at or below the detail on all three axes, it
        // takes the nearest, as the chunk holding that detail.
        DetailsScript Meshed = Scripts.OrderBy(S => (S.transform.position - At).sqrMagnitude).First(S => S.transform.position.x <= At.x && S.transform.position.z <= At.z && S.transform.position.y <= At.y);
        int Before = Meshed.GetComponent<MeshFilter>().sharedMesh.vertexCount;

        BoxOperator Box = new BoxOperator();
        Box.InitPosition(Block, new VectorI3(Detail.x, Detail.y, Detail.z));
        // Type 0 and volume 0 are written with SET_TYPE_SET_VOLUME, and the 1×1×1 box size clears
        // only the detail's own voxel.
        Box.Init(0, 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, false);
        Box.SizeX = Box.SizeY = Box.SizeZ = 1;
        Manager.ModificationInterface.AddOperator(Box);
        // The queued box is applied by this flush, and the wait below needs both the flush done
        // and the chosen chunk meshed again with fewer vertices.
        IAction Flush = Manager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        StepUntil(() => Flush.IsDone() && Meshed.GetComponent<MeshFilter>().sharedMesh.vertexCount < Before, 600, "the dug detail's chunk meshed again");
        // A zero byte at the detail's voxel shows the detail entry itself was removed from the
        // block's data.
        Assert.Equal(0, Data.GetByte(Detail.x, Detail.y, Detail.z));
        StepUntil(() => UnityEngine.Object.FindObjectsOfType<Transform>().Any(T => T.name.StartsWith("Stone") && T.gameObject.activeInHierarchy), 120, "spawned on remove");
        Transform Stone = UnityEngine.Object.FindObjectsOfType<Transform>().First(T => T.name.StartsWith("Stone") && T.gameObject.activeInHierarchy);
        // Only horizontal distance is compared, with y set to 0 on both points; the spawned stone
        // must be within 2 units of the dug detail.
        Assert.InRange(Vector3.Distance(new Vector3(Stone.position.x, 0, Stone.position.z), new Vector3(At.x, 0, At.z)), 0f, 2f);
    }

    /// <summary>
    /// The palette's noise colour generator on the Grass entry colours the terrain meshed by the
    /// MarchingManager into chunks that keep the mesher's colours (the game's transvoxel chunks
    /// take only positions and normals).
    /// </summary>
    [Fact]
    public void PaletteNoiseColoursTheTerrain()
    {
        MarchingManager Manager = TerrainWorldTests.Swap<MarchingManager>(5, null, "Palette", "HeightMap", "Colliders");
        MarchingPalette Palette = (MarchingPalette)Manager.Palette;
        NoiseColorGenerator Generator = Palette.gameObject.AddComponent<NoiseColorGenerator>();
        Generator.NoiseDetail = 40;
        Generator.NoiseMin = Color.black;
        Generator.NormalColor = Color.gray;
        Generator.NoiseMax = Color.white;
        Palette.VoxelBlocks[1].ColorGenerator = Generator;
        // COLORS is added to the mesh state so the built chunk meshes carry a colour per vertex,
        // which the check below reads.
        Manager.DefaultMeshState |= MeshDataStates.COLORS;
        Manager.ChunkPrefab = TerrainWorldTests.Chunk<TerrainChunkScript>();
        // The manager is switched on only after the generator, mesh state and chunk prefab are
        // set.
        Manager.gameObject.SetActive(true);
        TerrainWorldTests.Viewer(new Vector3(32, 50, 32));
        TerrainWorldTests.Loaded(Manager, 9);

        RaycastHit Hit;
        StepUntil(() => Down(32, 32, out Hit), 600, "chunk colliders");
        // The ray is cast again after the wait so Hit holds the collider found in the step that
        // passed.
        Down(32, 32, out Hit);
        Mesh Chunk = Hit.collider.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] Vertices = Chunk.vertices;
        Color[] Colors = Chunk.colors;
        Assert.Equal(Vertices.Length, Colors.Length);
        // Each grass vertex takes the generator's colour at its world position.
        Vector3 Origin = Hit.collider.transform.position;
        int Coloured = 0;
        for (int i = 0; i < Vertices.Length; i++)
        {
            // Adding the collider's position assumes the chunk is neither rotated nor scaled, so a
            // local vertex plus the origin gives its world point.
            Vector3 W = Origin + Vertices[i];
            Color Expected = Generator.GenerateColor(W.x, W.y, W.z, Vector3.zero);
            // A vertex left white while the generator gives another colour is skipped, so only
            // vertices that took a generated colour are compared. Only the red channel is checked,
            // within 0.01.
            if (Colors[i] == Color.white && Expected != Color.white)
                continue;
            Assert.InRange(Colors[i].r, Expected.r - 0.01f, Expected.r + 0.01f);
            Coloured++;
        }
        // More than half the vertices must match, and over five distinct red values rounded to two
        // places show that the noise varies across the chunk.
        Assert.True(Coloured > Vertices.Length / 2);
        Assert.True(Colors.Select(C => Math.Round(C.r, 2)).Distinct().Count() > 5);
    }

    [Fact]
    public void SpawnedTreesSwitchTheirLodByDistanceAndBillboardsFaceTheViewer()
    {
        Load(4, Terrain =>
        {
            // The game's tree with LODs, and a bush whose leaves turn to the viewer.
            GameObjectsContainer Objects = Terrain.transform.Find("Objects").GetComponent<GameObjectsContainer>();
            Objects.Objects[0].UseLod = true;
            Objects.Objects[0].UseFading = false;
            // 40 is also the range limit the last check of this test compares each tree against.
            Objects.Objects[0].LodDistance = 40;
            GameObject Bush = new GameObject("Bush");
            // The bush is an inactive template. Its Leaves child is the one transform its
            // billboard turns.
            Bush.SetActive(false);
            Bush.AddComponent<GS_Billboard>().Transforms = new[] { Child(Bush, "Leaves").transform };
            Objects.Objects.Add(new GameObjectInfo { Object = Bush, HeightSide = HeightSides.BOTTOM });
        });

        // Trees spawn within their draw distance, and their switcher turns them on.
        Transform Viewer = Camera.main.transform;
        GS_ActiveDisable[] Trees = null;
        // Only trees whose LOD switcher has recorded a range above zero count, and more than three
        // must show up.
        StepUntil(() => (Trees = UnityEngine.Object.FindObjectsOfType<GS_ActiveDisable>().Where(T => T.GetComponent<GS_LODSwitcher>().LastRange > 0).ToArray()).Length > 3, 600, "trees checked by their LOD switcher");
        Assert.All(Trees, T => Assert.True(T.State));
        // Two more steps give the billboards a chance to turn after the trees were found.
        EngineHost.Step(2);
        // Only leaves north of the viewer on z are checked.
        Transform[] Leaves = UnityEngine.Object.FindObjectsOfType<GS_Billboard>().Select(B => B.Transforms[0]).Where(L => L.position.z > Viewer.position.z).ToArray();
        Assert.NotEmpty(Leaves);
        foreach (Transform Leaf in Leaves)
        {
            Vector3 ToViewer = Viewer.position - Leaf.position;
            // Height is dropped, so only the horizontal direction to the viewer is compared with
            // each leaf's forward, within one degree.
            ToViewer.y = 0;
            Assert.True(Vector3.Angle(Leaf.forward, ToViewer) < 1f);
        }

        // The viewer goes away: the trees now out of range are switched off.
        Viewer.position += new Vector3(120, 0, 0);
        StepUntil(() => Trees.Any(T => T != null && T.GetComponent<GS_LODSwitcher>().LastRange >= 40), 600, "ranges checked again");
        // Destroyed trees compare equal to null and are left out. Each remaining tree must be on
        // exactly when its last range is below 40.
        Assert.All(Trees.Where(T => T != null), T => Assert.Equal(T.GetComponent<GS_LODSwitcher>().LastRange < 40, T.State));
    }

    [Fact]
    public void FireBurnsTheGrassAndSpreads()
    {
        TerrainManager Manager = Load(7, null);
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        SimpleTypeDatas Grass = Block.Voxels.GetCustomData<SimpleTypeDatas>("Grass-Grass");
        FList<BiomeData.SimpleTempObject> Found = new FList<BiomeData.SimpleTempObject>(100);
        Grass.GetObjects(24, 0, 24, 40, 64, 40, Found, null);
        // The grass tuft with the most grass around it, where the fire has somewhere to go.
        VectorI3 Voxel = Enumerable.Range(0, Found.Count).Select(i => new VectorI3(Found.array[i].x, Found.array[i].y, Found.array[i].z))
            .OrderByDescending(V => Enumerable.Range(0, 26).Count(a => Grass.GetByte(V.x + BlockHelper.direction[a].x, V.y + BlockHelper.direction[a].y, V.z + BlockHelper.direction[a].z) != 0)).First();

        GameObject Flames = new GameObject("Flames");
        // The flames object is an inactive template passed to the fire as its only random effect.
        Flames.SetActive(false);
        GameObject Fire = new GameObject("Fire");
        Fire.SetActive(false);
        Fire.transform.position = Block.GetWorldPosition(Voxel, false) + Manager.Informations.DemiScale;
        FlammableScript Script = Fire.AddComponent<FlammableScript>();
        Script.RandomEffects = new[] { Flames };
        Script.PropagationTime = 0.5f;
        Script.DestroyTime = 1f;
        // Turned on only after its effects and timings are set, so the fire starts with them.
        Fire.SetActive(true);

        StepUntil(() => Grass.GetByte(Voxel.x, Voxel.y, Voxel.z) == 0, 300, "the grass under the fire burnt");
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), T => T.name.StartsWith("Flames") && T.gameObject.activeSelf);
        // A second FlammableScript in the scene is what counts as the fire spreading.
        StepUntil(() => UnityEngine.Object.FindObjectsOfType<FlammableScript>().Length > 1, 120, "the fire spread");
    }

    /// <summary>
    /// Two objects showing one mesh, each with FlipNormals: each shows the normals turned over,
    /// and the shared mesh keeps its own.
    /// </summary>
    [Fact]
    public void FlipNormalsTurnsEachObjectsNormalsAndKeepsTheSharedMesh()
    {
        // Three vertices and no triangles are enough, since only the normals are compared. They
        // all point up.
        Mesh Shared = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward }, normals = new[] { Vector3.up, Vector3.up, Vector3.up } };
        MeshFilter[] Filters = new MeshFilter[2];
        for (int i = 0; i < 2; i++)
        {
            Filters[i] = new GameObject("Inside" + i).AddComponent<MeshFilter>();
            Filters[i].sharedMesh = Shared;
            Filters[i].gameObject.AddComponent<FlipNormals>();
        }
        // One step lets each FlipNormals component run.
        EngineHost.Step(1);

        // Each filter now shows a mesh with downward normals, while the shared mesh below still
        // has its upward ones, so each object got its own flipped mesh.
        Assert.All(Filters, F => Assert.All(F.sharedMesh.normals, N => Assert.True(N == Vector3.down)));
        Assert.All(Shared.normals, N => Assert.True(N == Vector3.up));
    }

    [Fact]
    public void FirstLoadingEventsFireAsTheTerrainLoads()
    {
        GameObject Loading = Inactive("LoadingScreen"), Loaded = Inactive("Loaded"), Local = Inactive("Local");
        TerrainObject Marker = new GameObject("Marker").AddComponent<TerrainObject>();
        // The marker sits at x 32, z 32, over the same spot Load waits on.
        Marker.transform.position = new Vector3(32, 20, 32);
        OnFirstLoadingProcessor Processor = null;
        Load(8, Terrain =>
        {
            Processor = Child(Terrain, "FirstLoading").AddComponent<OnFirstLoadingProcessor>();
            Processor.OnLoadingStart = new ActiveDisableContainer { GoToActive = new List<GameObject> { Loading } };
            // When all terrain has loaded, Loaded is switched on and the loading screen off, so
            // Loading ends inactive even though the start event switched it on.
            Processor.OnCompleteTerrainLoaded = new ActiveDisableContainer { GoToActive = new List<GameObject> { Loaded }, GoToDisable = new List<GameObject> { Loading } };
            Processor.OnLocalTerrainLoaded = new List<OnFirstLoadingProcessor.LocalTerrainLoadedEvent> { new OnFirstLoadingProcessor.LocalTerrainLoadedEvent(Marker) };
            Processor.OnLocalTerrainLoaded[0].OnTerrainLoaded.GoToActive.Add(Local);
        });

        // FirstLoading turning false is taken as the end of the first load; the events' effects
        // are checked after it.
        StepUntil(() => !Processor.FirstLoading, 600, "all terrain loaded");
        Assert.True(Loaded.activeSelf);
        Assert.False(Loading.activeSelf);
        Assert.True(Local.activeSelf);
        Assert.True(Processor.OnLocalTerrainLoaded[0].Called);
        // The marker's own object is toggled by its event.
        Assert.False(Marker.gameObject.activeSelf);
    }

    [Fact]
    public void DebugProcessorSetsTheFogAndKeysAndThePreviewFollowsTheViewer()
    {
        AdvancedHeighMapPreview Preview = null;
        Load(9, Terrain =>
        {
            Child(Terrain, "Debug").AddComponent<DebugGUIProcessor>().IsDemo = false;
            Preview = new GameObject("Preview").AddComponent<AdvancedHeighMapPreview>();
            // The preview reads the height map found among the terrain object's children.
            Preview.HeightMap = Terrain.GetComponentInChildren<AdvancedHeightMap>();
        });
        Transform Viewer = Camera.main.transform;
        Preview.ToFollow = Viewer;

        // Three blocks of 64 voxels a side: the fog ends at the edge of the loaded range.
        Assert.Equal(64 * 2 * 0.99f, RenderSettings.fogEndDistance, 3);
        // With the end at 64 × 2 × 0.99 = 126.72, the start must be 0.9 of it, 114.048, to three
        // decimal places.
        Assert.Equal(RenderSettings.fogEndDistance * 0.9f, RenderSettings.fogStartDistance, 3);

        StepUntil(() => Preview.PreviewTexture != null, 60, "preview drawn");
        Color[] First = Pixels(Preview.PreviewTexture);
        // More than five distinct red values show the preview is not one flat colour.
        Assert.True(First.Select(C => C.r).Distinct().Count() > 5);
        Viewer.position += new Vector3(200, 0, 0);
        // After a 200 unit move on x, the preview must differ from the first pixels within 60
        // steps.
        StepUntil(() => !Pixels(Preview.PreviewTexture).SequenceEqual(First), 60, "preview moved with the viewer");

        Input.HostSetKey(KeyCode.H, true);
        EngineHost.Step(2);
        Assert.False(DebugGUIProcessor.DrawGUI);
        // H is released between presses so that the second press is a fresh key-down. The first
        // press turns the GUI off and the second turns it back on.
        Input.HostSetKey(KeyCode.H, false);
        EngineHost.Step(1);
        Input.HostSetKey(KeyCode.H, true);
        EngineHost.Step(2);
        Assert.True(DebugGUIProcessor.DrawGUI);
    }

    static Color[] Pixels(Texture2D Texture)
    {
        // Reads pixels row by row: x is i modulo the width and y is i divided by it, so with width
        // 4, i 6 reads (2, 1).
        return Enumerable.Range(0, Texture.width * Texture.height).Select(i => Texture.GetPixel(i % Texture.width, i / Texture.width)).ToArray();
    }

    static GameObject Inactive(string Name)
    {
        GameObject Target = new GameObject(Name);
        // Created inactive, so each event's switch to active or disabled can be seen in
        // activeSelf.
        Target.SetActive(false);
        return Target;
    }
}
