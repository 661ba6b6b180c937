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
    static bool Down(float x, float z, out RaycastHit Hit)
    {
        return Physics.Raycast(new Vector3(x + 0.01f, 500, z + 0.01f), Vector3.down, out Hit, 1000, 256);
    }

    /// <summary>
    /// The game's terrain object (Scenes.TerrainPart) with manager T in place of its
    /// TransvoxelManager and Brivenex's Manager, taking their Informations, palette and chunk
    /// prefab; only the children named in Keep stay. Enabled with the seed.
    /// </summary>
    static T Swap<T>(int Seed, IVoxelPalette Palette, params string[] Keep) where T : TerrainManager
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
        Terrain.SetActive(true);
        return Manager;
    }

    static GameObject Viewer(Vector3 Position)
    {
        GameObject Viewer = new GameObject("Main Camera");
        Viewer.tag = "MainCamera";
        Viewer.transform.position = Position;
        Viewer.AddComponent<Camera>();
        Viewer.AddComponent<TerrainObject>();
        Viewer.AddComponent<LocalTerrainObjectServerScript>().CTransform = Viewer.transform;
        return Viewer;
    }

    static void Loaded(TerrainManager Manager, int Blocks)
    {
        StepUntil(() => Manager.isLoaded && Manager.Container.Blocks.Count == Blocks && Manager.Builder.Actions.Count == 0
            && !Manager.Builder.BlockBuilder.IsGenerating, 3000, "terrain loaded");
    }

    [Fact]
    public void MarchingManagerMeshesTheGameTerrainAtFullResolution()
    {
        MarchingManager Manager = Swap<MarchingManager>(5, null, "Palette", "HeightMap", "Colliders");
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
}
