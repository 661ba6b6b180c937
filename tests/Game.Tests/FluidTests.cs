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
[Collection("Engine")]
public class FluidTests : IDisposable
{
    static FluidTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("game-tests-").FullName);
    }

    /// <summary>
    /// The game's terrain part with the fluid entries in its palette and the child that Add fills,
    /// started by Manager.Initialize as the game starts it, and the viewer at (32, 50, 32).
    /// </summary>
    static TerrainManager Start(int Seed, Action<GameObject> Add)
    {
        EngineHost.Reset();
        PoolManager.Reset();
        // The menu's part that a new game's profile reads (as Scenes.BuildTerrain).
        GameObject Build = new GameObject("BuildNumber");
        Build.SetActive(false);
        Build.AddComponent<Brivenex.BuildNumber>().SpriteText = Build.AddComponent<SpriteText>();
        Build.SetActive(true);
        Brivenex.Data.DataManager.NewGame("Brivenex");
        GameObject Terrain = Scenes.TerrainPart();
        MarchingPalette Palette = Terrain.GetComponentInChildren<MarchingPalette>();
        Palette.VoxelBlocks = Palette.VoxelBlocks.Concat(new[] {
            new MarchingInformation { Name = "Water", VoxelType = VoxelTypes.FLUID, Material = new Material(Shader.Find("Water")) },
            new MarchingInformation { Name = "Lava", VoxelType = VoxelTypes.FLUID, Material = new Material(Shader.Find("Lava")) } }).ToArray();
        GameObject Fluid = new GameObject("Fluid");
        Fluid.transform.parent = Terrain.transform;
        Add(Fluid);
        Terrain.GetComponent<Brivenex.TerrainEngineExpanded.Manager>().Initialize(Seed, 0.5f, 0.5f);

        GameObject Viewer = new GameObject("Main Camera");
        Viewer.tag = "MainCamera";
        Viewer.transform.position = new Vector3(32, 50, 32);
        Viewer.AddComponent<Camera>();
        Viewer.AddComponent<TerrainObject>();
        Viewer.AddComponent<LocalTerrainObjectServerScript>().CTransform = Viewer.transform;
        return Terrain.GetComponent<TerrainManager>();
    }

    static void StepUntil(Func<bool> Done, int Frames, string What)
    {
        for (int Frame = 0; Frame < Frames && !Done(); Frame++)
            EngineHost.Step(1);
        Assert.True(Done(), What);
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
        GameObject Pond = new GameObject("Pond");
        Pond.transform.position = new Vector3(40, 50, 40);
        Pond.transform.localScale = new Vector3(8, 20, 8);
        TerrainManager Manager = Start(1, F => Ocean(F).Boxes = new[] { new AdvancedFluidGenerator.CustomBox { TR = Pond.transform } });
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

    [Fact]
    public void ASecondGameMeshesItsOcean()
    {
        Start(1, F => Ocean(F));
        StepUntil(() => Meshes("Fluid-Water").Length > 0, 3000, "first ocean meshed");
        Start(2, F => Ocean(F));
        StepUntil(() => Meshes("Fluid-Water").Length > 0, 3000, "second ocean meshed");
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }
}
