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
    static bool Down(float x, float z, out RaycastHit Hit)
    {
        return Physics.Raycast(new Vector3(x + 0.01f, 500, z + 0.01f), Vector3.down, out Hit, 1000, 256);
    }

    /// <summary>
    /// The game's terrain with the caller's parts, stepped (bounded) until the blocks around the
    /// viewer are built and the ground under it has colliders.
    /// </summary>
    static TerrainManager Load(int Seed, Action<GameObject> Parts)
    {
        TerrainManager Manager = Scenes.BuildTerrain(Seed, Parts);
        RaycastHit Hit;
        StepUntil(() => Manager.isLoaded && Manager.Container.Blocks.Count == 9 && !Manager.Builder.BlockBuilder.IsGenerating && Down(32, 32, out Hit), 3000, "terrain built");
        return Manager;
    }

    static GameObject Child(GameObject Parent, string Name)
    {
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
        M.vertices = new[] { new Vector3(-0.2f, 0, 0), new Vector3(-0.2f, 0.4f, 0), new Vector3(0.2f, 0.4f, 0), new Vector3(0.2f, 0, 0) };
        M.uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
        M.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        Quad.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
        MeshFilter Filter = Quad.AddComponent<MeshFilter>();
        Filter.sharedMesh = M;
        return Filter;
    }

    [Fact]
    public void DetailsScatterOnTheGroundAndADigRemovesOneAndSpawnsItsObject()
    {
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
            Spawn.Objects = new List<SpawnOnRemoveProcessorScript.SpawnOnRemoveInfo> { new SpawnOnRemoveProcessorScript.SpawnOnRemoveInfo { Enable = true, Obj = Spawned, ObjectId = 0, Name = "Pebble" } };
            Part.SetActive(true);
        });

        DetailsScript[] Scripts = null;
        StepUntil(() => (Scripts = UnityEngine.Object.FindObjectsOfType<DetailsScript>().Where(S => S.GetComponent<MeshFilter>().sharedMesh != null && S.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0).ToArray()).Length > 2, 600, "details meshed");
        RaycastHit Hit;
        int Checked = 0;
        foreach (DetailsScript Script in Scripts)
        {
            Vector3[] V = Script.GetComponent<MeshFilter>().sharedMesh.vertices;
            for (int i = 0; i < V.Length; i += 4)
            {
                Vector3 Base = Script.transform.TransformPoint((V[i] + V[i + 3]) / 2);
                if (!Down(Base.x, Base.z, out Hit))
                    continue;
                Checked++;
                Assert.InRange(Base.y, Hit.point.y - 1f, Hit.point.y + 1f);
            }
        }
        Assert.True(Checked > 10);

        // A detail in the viewer's block, near its centre: a dig of its voxel takes it away.
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        SimpleTypeDatas Data = Block.Voxels.GetCustomData<SimpleTypeDatas>("Details-Details");
        FList<BiomeData.SimpleTempObject> Found = new FList<BiomeData.SimpleTempObject>(100);
        Data.GetObjects(24, 0, 24, 40, 64, 40, Found, null);
        Assert.True(Found.Count > 0);
        BiomeData.SimpleTempObject Detail = Found.array[0];
        Vector3 At = Block.GetWorldPosition(new VectorI3(Detail.x, Detail.y, Detail.z), false);
        DetailsScript Meshed = Scripts.OrderBy(S => (S.transform.position - At).sqrMagnitude).First(S => S.transform.position.x <= At.x && S.transform.position.z <= At.z && S.transform.position.y <= At.y);
        int Before = Meshed.GetComponent<MeshFilter>().sharedMesh.vertexCount;

        BoxOperator Box = new BoxOperator();
        Box.InitPosition(Block, new VectorI3(Detail.x, Detail.y, Detail.z));
        Box.Init(0, 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, false);
        Box.SizeX = Box.SizeY = Box.SizeZ = 1;
        Manager.ModificationInterface.AddOperator(Box);
        IAction Flush = Manager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        StepUntil(() => Flush.IsDone() && Meshed.GetComponent<MeshFilter>().sharedMesh.vertexCount < Before, 600, "the dug detail's chunk meshed again");
        Assert.Equal(0, Data.GetByte(Detail.x, Detail.y, Detail.z));
        StepUntil(() => UnityEngine.Object.FindObjectsOfType<Transform>().Any(T => T.name.StartsWith("Stone") && T.gameObject.activeInHierarchy), 120, "spawned on remove");
        Transform Stone = UnityEngine.Object.FindObjectsOfType<Transform>().First(T => T.name.StartsWith("Stone") && T.gameObject.activeInHierarchy);
        Assert.InRange(Vector3.Distance(new Vector3(Stone.position.x, 0, Stone.position.z), new Vector3(At.x, 0, At.z)), 0f, 2f);
    }
}
