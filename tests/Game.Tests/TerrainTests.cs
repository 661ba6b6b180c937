using System;
using System.Linq;
using TerrainEngine;
using UnityEngine;
using Xunit;

public class TerrainTests : GameTest
{
    // Columns around the viewer (32, 50, 32), inside block (0,0,0), whose chunks get colliders.
    static readonly Vector2[] Points = { new Vector2(20, 24), new Vector2(27, 41), new Vector2(32, 32), new Vector2(38, 22), new Vector2(44, 40), new Vector2(25, 33) };

    /// <summary>
    /// Builds the game's terrain scene with the seed and steps frames (bounded) until the blocks
    /// around the viewer are built and the columns under test have colliders.
    /// </summary>
    static TerrainManager Load(int Seed)
    {
        EngineHost.Reset();
        TerrainManager Manager = Scenes.BuildTerrain(Seed);
        RaycastHit Hit;
        for (int Frame = 0; Frame < 3000; Frame++)
        {
            EngineHost.Step(1);
            if (Manager.isLoaded && Manager.Container.Blocks.Count == 9 && Manager.Builder.Actions.Count == 0 && !Manager.Builder.BlockBuilder.IsGenerating
                && Points.All(P => Down(P.x, P.y, out Hit)))
                return Manager;
        }
        throw new TimeoutException("terrain not built");
    }

    static float[] Heights(TerrainManager Manager)
    {
        TerrainBlock Block = Manager.Container.GetBlock(new VectorI3(0, 0, 0)) as TerrainBlock;
        return Points.Select(P => Block.Voxels.HeightMap.GetHeight((int)P.x, (int)P.y)).ToArray();
    }

    [Fact]
    public void SeedGivesTerrainOfItsHeightMap()
    {
        TerrainManager Manager = Load(1);
        float[] First = Heights(Manager);
        RaycastHit Hit;
        for (int i = 0; i < Points.Length; i++)
        {
            Assert.True(Down(Points[i].x, Points[i].y, out Hit));
            Assert.Equal(8, Hit.collider.gameObject.layer);
            // The surface lies where the volume (height - y) crosses the iso level 0.5.
            Assert.InRange(Hit.point.y, First[i] - 0.5f - 0.05f, First[i] - 0.5f + 0.05f);
        }
        Assert.True(First.Max() - First.Min() > 1f);
        // The preset's height map goes through its erosion post-process before it is meshed.
        Assert.IsType<LibNoise.FastErodePostProcess>(UnityEngine.Object.FindObjectOfType<AdvancedHeightMap>().Gen.PostProcess.Input);

        float[] Second = Heights(Load(2));
        Assert.Contains(Enumerable.Range(0, Points.Length), i => Math.Abs(First[i] - Second[i]) > 0.5f);
        for (int i = 0; i < Points.Length; i++)
        {
            Assert.True(Down(Points[i].x, Points[i].y, out Hit));
            Assert.InRange(Hit.point.y, Second[i] - 0.55f, Second[i] - 0.45f);
        }
    }

    [Fact]
    public void BoxEditRebuildsTheMesh()
    {
        TerrainManager Manager = Load(3);
        RaycastHit Hit;
        Assert.True(Down(32, 32, out Hit));
        float Before = Hit.point.y;
        TerrainChunkScript Chunk = Hit.collider.GetComponent<TerrainChunkScript>();
        Vector3[] Vertices = Chunk.GetMesh(false).vertices;

        // As Brivenex CubeModifier: a box of empty voxels (5 wide) at the surface point.
        TerrainBlock Block = Manager.GetBlockFromWorldPosition(Hit.point);
        BoxOperator Box = new BoxOperator();
        Box.InitPosition(Block, Block.GetVoxelFromWorldPosition(Hit.point, false));
        Box.Init(0, 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, false);
        Box.SizeX = Box.SizeY = Box.SizeZ = 2;
        Manager.ModificationInterface.AddOperator(Box);
        IAction Flush = Manager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        Assert.NotNull(Flush);
        for (int Frame = 0; Frame < 600 && !(Flush.IsDone() && Down(32, 32, out Hit) && Hit.point.y < Before - 1f); Frame++)
            EngineHost.Step(1);

        Assert.True(Flush.IsDone());
        Assert.False(Vertices.SequenceEqual(Chunk.GetMesh(false).vertices));
        Assert.True(Down(32, 32, out Hit));
        Assert.InRange(Hit.point.y, Before - 4f, Before - 1f);
    }

    /// <summary>
    /// The seed's objects (GameObjectProcessor) spawn standing on the terrain, and the grass
    /// (AdvancedGrass) builds chunk meshes whose blades stand on it.
    /// </summary>
    [Fact]
    public void ObjectsAndGrassStandOnTheTerrain()
    {
        Load(4);
        GrassScript[] Grass = null;
        for (int Frame = 0; Frame < 600 && (Grass = UnityEngine.Object.FindObjectsOfType<GrassScript>()).Length < 10; Frame++)
            EngineHost.Step(1);
        RaycastHit Hit, Other;
        int Checked = 0;
        foreach (IGameObjectsScriptsContainer Spawned in UnityEngine.Object.FindObjectsOfType<IGameObjectsScriptsContainer>())
        {
            Vector3 P = Spawned.transform.position;
            if (!Down(P.x, P.z, out Hit))
                continue;
            Checked++;
            Assert.InRange(P.y, Hit.point.y - 0.05f, Hit.point.y + 0.05f);
        }
        Assert.True(Checked > 10);

        Assert.True(Grass.Length >= 10);
        foreach (GrassScript Script in Grass)
        {
            // Each blade is a quad: bottom-left, top-left, top-right, bottom-right; its base
            // sits at the lower of its two corners' ground, within half a voxel, since the blade
            // follows the height map and the collider the meshed surface between voxels.
            Vector3[] V = Script.GetComponent<MeshFilter>().sharedMesh.vertices;
            Assert.NotEmpty(V);
            for (int i = 0; i < V.Length; i += 4)
            {
                Vector3 A = Script.transform.TransformPoint(V[i]), B = Script.transform.TransformPoint(V[i + 3]);
                if (Down(A.x, A.z, out Hit) && Down(B.x, B.z, out Other))
                    Assert.InRange(A.y, Math.Min(Hit.point.y, Other.point.y) - 0.5f, Math.Min(Hit.point.y, Other.point.y) + 0.5f);
            }
        }
    }
}
