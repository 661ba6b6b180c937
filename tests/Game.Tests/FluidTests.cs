using System;
using System.IO;
using System.Linq;
using TerrainEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// The terrain engine's fluid processors, each a child processor of the game's terrain manager
/// object with a Water (and Lava) entry added to its palette, as a caller of the engine holds them.
/// </summary>
public class FluidTests : GameTest
{
    /// <summary>
    /// The game's terrain part with the fluid entries in its palette and the child that Add fills,
    /// started by Manager.Initialize as the game starts it, and the viewer at (32, 50, 32).
    /// </summary>
    static TerrainManager Start(int Seed, Action<GameObject> Add, bool Cubes = false)
    {
        // A second game in one test starts on a fresh engine, as a scene change would.
        EngineHost.Reset();
        return Scenes.BuildTerrain(Seed, Terrain =>
        {
            if (Cubes)
                VoxelWorld(Terrain);
            MarchingPalette Palette = Terrain.GetComponentInChildren<MarchingPalette>();
            if (Palette != null)
                Palette.VoxelBlocks = Palette.VoxelBlocks.Concat(new[] {
                new MarchingInformation { Name = "Water", VoxelType = VoxelTypes.FLUID, Material = new Material(Shader.Find("Water")) },
                new MarchingInformation { Name = "Lava", VoxelType = VoxelTypes.FLUID, Material = new Material(Shader.Find("Lava")) } }).ToArray();
            GameObject Fluid = new GameObject("Fluid");
            Fluid.transform.parent = Terrain.transform;
            Add(Fluid);
        });
    }

    /// <summary>
    /// The terrain manager object turned into a cube-voxel world: a VoxelManager with the game's
    /// settings in place of the TransvoxelManager, a VoxelPalette of textured blocks and the
    /// height map as its generator.
    /// </summary>
    static void VoxelWorld(GameObject Terrain)
    {
        Terrain.SetActive(false);
        TransvoxelManager Old = Terrain.GetComponent<TransvoxelManager>();
        VoxelManager Voxel = Terrain.AddComponent<VoxelManager>();
        Voxel.enabled = false;
        Voxel.Informations = Old.Informations;
        Voxel.ChunkPrefab = Old.ChunkPrefab;
        Voxel.WorldTextureShader = Shader.Find("Blocks");
        Voxel.WorldTextureShaderAlpha = Shader.Find("Fluids");
        GameObject PaletteObject = Old.Palette.gameObject;
        UnityEngine.Object.DestroyImmediate(Old.Palette);
        UnityEngine.Object.DestroyImmediate(Old);
        VoxelPalette Blocks = PaletteObject.AddComponent<VoxelPalette>();
        Blocks.VoxelBlocks = new[] { "None", "Grass", "Dirt", "Water" }.Select((Name, i) => new BlockInformation
        {
            Name = Name,
            VoxelType = i == 0 ? VoxelTypes.EMPTY : i == 3 ? VoxelTypes.FLUID : VoxelTypes.OPAQUE,
            Top = i == 0 ? null : new Texture2D(4, 4),
            Side = i == 0 || i == 3 ? null : new Texture2D(4, 4),
            Bottom = i == 0 || i == 3 ? null : new Texture2D(4, 4)
        }).ToArray();
        Voxel.Palette = Blocks;
        Terrain.GetComponent<Brivenex.TerrainEngineExpanded.Manager>().TerrainManager = Voxel;
        foreach (string Name in new[] { "Objects", "HandPlaced", "Grass" })
            Terrain.transform.Find(Name).gameObject.SetActive(false);
        Terrain.SetActive(true);
    }

    static TerrainSubScript[] Meshes(string Name)
    {
        return UnityEngine.Object.FindObjectsOfType<TerrainSubScript>().Where(S => S.name == Name && S.gameObject.activeInHierarchy
            && S.CFilter.sharedMesh != null && S.CFilter.sharedMesh.vertexCount > 0).ToArray();
    }

    static bool Built(TerrainManager Manager)
    {
        return Manager.isLoaded && Manager.Container.Blocks.Count == 9 && Manager.Builder.Actions.Count == 0 && !Manager.Builder.BlockBuilder.IsGenerating;
    }

    static Vector3[] Vertices(string Name)
    {
        return Meshes(Name).SelectMany(M => M.CFilter.sharedMesh.vertices.Select(M.transform.TransformPoint)).ToArray();
    }

    /// <summary>
    /// AdvancedFluidProcessor fills each column whose ground lies below OceanLevel up to it, and a
    /// custom box's columns up to the box's top, from the height map the generator ran after; the
    /// LOD mesher puts the surfaces on the Water layer, at the iso level half a voxel below.
    /// </summary>
    [Fact]
    public void OceanColumnsAreMeshedOnTheWaterLayer()
    {
        TerrainManager Manager = Start(1, F =>
        {
            GameObject Pond = new GameObject("Pond");
            Pond.transform.position = new Vector3(40, 50, 40);
            Pond.transform.localScale = new Vector3(8, 20, 8);
            Ocean(F).Boxes = new[] { new AdvancedFluidGenerator.CustomBox { TR = Pond.transform } };
        });
        StepUntil(() => Built(Manager) && Meshes("Fluid-Water").Length > 0, 3000, "ocean meshed");

        Assert.All(Meshes("Fluid-Water"), M => Assert.Equal(LayerMask.NameToLayer("Water"), M.gameObject.layer));
        Vector3[] Water = Vertices("Fluid-Water");
        Func<Vector3, bool> InPond = V => V.x >= 35 && V.x <= 45 && V.z >= 35 && V.z <= 45;
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        int Covered = 0;
        for (int x = 2; x < 64; x += 4)
            for (int z = 2; z < 64; z += 4)
                if (Block.Voxels.HeightMap.GetHeight(x, z) < 29 && !InPond(new Vector3(x, 0, z)))
                {
                    Covered++;
                    Assert.Contains(Water, V => Math.Abs(V.x - x) <= 1 && Math.Abs(V.z - z) <= 1 && Math.Abs(V.y - 29.44f) < 0.1f);
                }
        Assert.True(Covered > 4);
        Assert.DoesNotContain(Water, V => !InPond(V) && V.y > 30);
        Assert.Contains(Water, V => InPond(V) && Math.Abs(V.y - 59.44f) < 0.1f);
    }

    static AdvancedFluidProcessor Ocean(GameObject F)
    {
        AdvancedFluidProcessor Ocean = F.AddComponent<AdvancedFluidProcessor>();
        Ocean.DataName = "Water";
        Ocean.OceanLevel = 30;
        Ocean.Priority = 10;
        Ocean.Boxes = new AdvancedFluidGenerator.CustomBox[0];
        return Ocean;
    }

    /// <summary>
    /// A second game in the same process gets its ocean meshed too, with the object pools of the
    /// first game reset.
    /// </summary>
    [Fact]
    public void ASecondGameMeshesItsOcean()
    {
        Start(1, F => Ocean(F));
        StepUntil(() => Meshes("Fluid-Water").Length > 0, 3000, "first ocean meshed");
        Start(2, F => Ocean(F));
        StepUntil(() => Meshes("Fluid-Water").Length > 0, 3000, "second ocean meshed");
    }

    /// <summary>
    /// AdvancedFastFluidProcessor seeds its ocean from the height map; a hole dug beside the water
    /// fills as the water flows in and falls to its floor, gets meshed, and no water is lost.
    /// </summary>
    [Fact]
    public void FlowingFluidFillsADugHole()
    {
        AdvancedFastFluidProcessor Flow = null;
        TerrainManager Manager = Start(1, F => { Flow = F.AddComponent<AdvancedFastFluidProcessor>(); Flow.DataName = "Water"; Flow.Priority = 10;
            Flow.FluidsInformation = new FastFluidInformationContainer { Fluids = new[] { new FastFluidInformation { OceanLevel = 30 } } }; });
        StepUntil(() => Built(Manager) && Meshes("Fluid-Water").Length > 0, 3000, "fluid meshed");
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        AdvancedFastFluidData Data = Block.Voxels.GetCustomData<AdvancedFastFluidData>("Fluid-Water");
        // A dry column a little above the ocean with an ocean column three columns away: the hole
        // dug around it (5 columns wide, inside one chunk) opens beside the water.
        int X = -1, Z = -1;
        Func<int, int, float> Ground = (x, z) => Block.Voxels.HeightMap.GetHeight(x, z);
        for (int x = 3; x < 61 && X < 0; x++)
            for (int z = 2; z < 62 && X < 0; z++)
                if (x % 16 >= 3 && Ground(x, z) > 29.5f && Ground(x, z) < 31.5f && Ground(x - 3, z) < 28.3f)
                {
                    X = x;
                    Z = z;
                }
        int H = (int)Ground(X, Z);
        BoxOperator Box = new BoxOperator();
        Box.InitPosition(Block, new VectorI3(X, H - 3, Z));
        Box.Init(0, 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, false);
        Box.SizeX = Box.SizeY = Box.SizeZ = 2;
        Manager.ModificationInterface.AddOperator(Box);
        IAction Dig = Manager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        StepUntil(() => Dig.IsDone(), 600, "dug");

        // The dug cells hold no fluid until the water beside them flows in and falls to the
        // hole's floor, whose cells then get meshed as water.
        byte Type = 0;
        float Volume = 0;
        Func<int, bool> Wet = x =>
        {
            Data.GetFluidTypeAndVolume(x, H - 5, Z, ref Type, ref Volume);
            return Type == Flow.FluidsInformation.Fluids[0].VoxelId && Volume > 0.6f;
        };
        Assert.False(Wet(X));
        long Before = Water(Manager);
        StepUntil(() => Enumerable.Range(X - 2, 5).All(Wet), 1200, "hole flooded");
        StepUntil(() => Vertices("Fluid-Water").Any(V => Math.Abs(V.x - X) < 1.5f && Math.Abs(V.z - Z) < 1.5f && V.y < H - 2), 600, "hole water meshed");

        // What flowed into the hole left the water beside it: the world holds as much as before.
        Assert.Equal(Before, Water(Manager));

        // A flow taken again from the pool for a larger chunk marks its cells past the first size.
        AdvancedFluidFlow Reused = new AdvancedFluidFlow();
        Reused.Init(Data.VoxelPerChunk + 2);
        Reused.Init(Data.VoxelPerChunk + 4);
        Reused.Set(Reused.Fluids.Length - 1, Type, 1, AdvancedFastFluidData.FluidDirections.NONE);
        Assert.True(Reused.Dirty[Reused.Fluids.Length - 1]);
    }

    /// <summary>
    /// The fluid levels of every cell the flow sees (not inside ground), summed over the loaded
    /// blocks while no block flows: each has handed its meshes to the frame not yet stepped, or
    /// has nothing to flow.
    /// </summary>
    static long Water(TerrainManager Manager)
    {
        TerrainBlock[] Blocks = Manager.Container.Blocks.Cast<TerrainBlock>().ToArray();
        Func<AdvancedFastFluidData, bool> Still = D => D.Step == AdvancedFastFluidData.FluidSteps.BUILD_MESH
            || (D.Step == AdvancedFastFluidData.FluidSteps.NONE && !D.Dirty);
        for (int i = 0; i < 3000 && !Blocks.All(B => Still(B.Voxels.GetCustomData<AdvancedFastFluidData>("Fluid-Water"))); i++)
            System.Threading.Thread.Sleep(10);
        long Sum = 0;
        byte Type = 0, Level = 0, Ground = 0;
        float Solid = 0;
        foreach (TerrainBlock Block in Blocks)
        {
            AdvancedFastFluidData Data = Block.Voxels.GetCustomData<AdvancedFastFluidData>("Fluid-Water");
            Assert.True(Still(Data), "no block flows");
            for (int x = 0; x < 64; x++)
                for (int y = 0; y < 32; y++)
                    for (int z = 0; z < 64; z++)
                    {
                        // As the flow reads a cell: its chunk's store, or the ocean where none is.
                        int V = Data.VoxelPerChunk, C = Data.ChunkPerBlock, i = (x % V * V + y % V) * V + z % V;
                        AdvancedFastFluidData.ChunkFluids Chunk = Data.GetChunk((x / V * C + y / V) * C + z / V);
                        if (Chunk == null)
                            Data.GetFluidTypeAndLevel(x, y, z, ref Type, ref Level);
                        Block.Voxels.GetTypeAndVolume(x, y, z, ref Ground, ref Solid);
                        if (Ground == 0 || Solid < 0.5f)
                            Sum += Chunk == null ? Level : Chunk.Levels[i];
                    }
        }
        return Sum;
    }

    /// <summary>
    /// The legacy FluidProcessor fills the ocean cells below the ground level + YOffset and meshes
    /// them through the marching constructor on its object, water and lava alike; a chunk at the
    /// border of the loaded world draws no wall against the world's unloaded side.
    /// </summary>
    [Theory]
    [InlineData("Water", typeof(FluidMarchingConstructor))]
    [InlineData("Lava", typeof(LavaMarchingConstructor))]
    public void LegacyProcessorMeshesThroughItsConstructor(string Fluid, Type Constructor)
    {
        TerrainManager Manager = Start(1, F =>
        {
            FluidProcessor Legacy = F.AddComponent<FluidProcessor>();
            F.AddComponent(Constructor);
            Legacy.DataName = "Legacy";
            Legacy.YOffset = -2;
            Legacy.Priority = 10;
            Legacy.Fluids = new[] { new FluidInformation { VoxelName = Fluid } };
        });
        StepUntil(() => Built(Manager) && Meshes("Legacy").Length > 10, 3000, "legacy meshed");

        Material Mat = Manager.Palette.GetVoxelData<MarchingInformation>(Manager.Palette.GetVoxelId(Fluid)).Material;
        Assert.All(Meshes("Legacy"), M => Assert.Same(Mat, M.CRenderer.sharedMaterial));
        Vector3[] Cells = Vertices("Legacy");
        Assert.InRange(Cells.Max(V => V.y), 29.4f, 30f);
        // The ocean reaches the world's far side (z 128) and stops at its last cell there.
        Assert.Contains(Cells, V => V.z > 126.5f);
        Assert.DoesNotContain(Cells, V => V.x > 127.01f || V.z > 127.01f);
    }

    /// <summary>
    /// On a cube-voxel world the legacy processor meshes its ocean through FluidVoxelConstructor:
    /// whole cells of water up to the level, drawn with the Water block's fluid material.
    /// </summary>
    [Fact]
    public void LegacyProcessorMeshesCubeFluidOnAVoxelManager()
    {
        TerrainManager Manager = Start(1, F =>
        {
            FluidProcessor Legacy = F.AddComponent<FluidProcessor>();
            F.AddComponent<FluidVoxelConstructor>();
            Legacy.DataName = "Legacy";
            Legacy.YOffset = -2;
            Legacy.Priority = 10;
        }, true);
        StepUntil(() => Built(Manager) && Meshes("Legacy").Length > 10, 3000, "cube fluid meshed");

        Material Mat = Manager.Palette.GetVoxelData<BlockInformation>(Manager.Palette.GetVoxelId("Water")).FluidMaterial;
        Assert.NotNull(Mat);
        Assert.All(Meshes("Legacy"), M => Assert.Same(Mat, M.CRenderer.sharedMaterial));
        Vector3[] Cells = Vertices("Legacy");
        Assert.Equal(30f, Cells.Max(V => V.y), 3);
        // Whole cells: corners on the cells' edges, face centres (the manager's five-vertex faces)
        // at their middle.
        Assert.All(Cells, V => Assert.Equal(V.x * 2, Mathf.Round(V.x * 2), 3));
    }

    /// <summary>
    /// In the 2D world the legacy processor meshes through FluidGenerator2D: a water tile put on
    /// the ground spreads and comes to rest, and each of its wet cells on the z 0 layer gets one
    /// quad there, as high as its fill and drawn with the Water tile's fluid material.
    /// </summary>
    [Fact]
    public void LegacyProcessorMeshesWaterTilesInA2DWorld()
    {
        Material Mat = new Material(Shader.Find("Water"));
        GameObject View;
        Voxel2DManager Manager = TerrainWorldTests.World2D(T =>
        {
            Voxel2DPalette Tiles = (Voxel2DPalette)T.GetComponent<Voxel2DManager>().Palette;
            Tiles.VoxelBlocks = Tiles.VoxelBlocks.Concat(new[] { new Voxel2DInformation { Name = "Water", VoxelType = VoxelTypes.FLUID,
                Tiles = new Texture2D(64, 64), Decoder = Tiles.VoxelBlocks[0].Decoder, FluidMaterial = Mat } }).ToArray();
            GameObject F = new GameObject("Fluid");
            F.transform.SetParent(T.transform, false);
            FluidProcessor Legacy = F.AddComponent<FluidProcessor>();
            F.AddComponent<FluidGenerator2D>();
            Legacy.DataName = "Legacy";
            Legacy.IgnoreZ = true;
            Legacy.GenerateOcean = false;
        }, out View);
        TerrainWorldTests.Loaded(Manager, 9);

        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        int Top = Enumerable.Range(0, 63).Last(y => Block.Voxels.GetType(20, y, 0) != 0);
        VoxelsOperator Op = new VoxelsOperator();
        Op.Voxels.Add(new VoxelPoint(Block.BlockId, 20, Top + 1, 0, Manager.Palette.GetVoxelId("Water")));
        Manager.ModificationInterface.AddOperator(Op);
        Manager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        FluidDirections Direction = 0;
        int Volume = 0;
        Func<Vector3[]> Wet = () => Manager.Container.Blocks.Cast<TerrainBlock>().SelectMany(B => Enumerable.Range(0, 64 * 64).Where(i =>
        {
            B.Voxels.GetCustomData<FluidDatas>("Fluid-Legacy").GetVolumeAndDirection(i / 64, i % 64, 0, B.Information.GetChunkIdFromVoxels(i / 64, i % 64, 0),
                B.Information.GetVoxelFlatten(i / 64, i % 64, 0), ref Direction, ref Volume);
            return Volume > 0;
        }).Select(i => B.WorldPosition + new Vector3(i / 64, i % 64, 0))).OrderBy(V => V.x).ThenBy(V => V.y).ToArray();
        // Each quad's corners: top left, top right, bottom left (the cell's corner), bottom right.
        Func<Vector3[]> Corners = () => Vertices("Legacy").Where((V, i) => i % 4 == 2).Select(V => new Vector3(V.x, V.y, 0)).OrderBy(V => V.x).ThenBy(V => V.y).ToArray();
        // The flow keeps trading a unit of volume between neighbours, but the wet cells stay.
        // Bounded in real time: the 2D world's frames run unpaced, ahead of its worker threads.
        System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        while (!(Wet().Length > 1 && Wet().SequenceEqual(Corners())) && Clock.Elapsed.TotalSeconds < 30)
        {
            EngineHost.Step(1);
            System.Threading.Thread.Sleep(5);
        }
        Assert.True(Wet().Length > 1 && Wet().SequenceEqual(Corners()), "the spread water meshed cell by cell");

        Assert.All(Meshes("Legacy"), M => Assert.Same(Mat, M.CRenderer.sharedMaterial));
        Vector3[] Quads = Vertices("Legacy");
        Assert.All(Enumerable.Range(0, Quads.Length / 4), q => Assert.InRange(Quads[4 * q].y - Quads[4 * q + 2].y, 0.199f, 1.001f));
    }
}
