/*
 * Tests placing, building and demolishing roads and sidewalks, junctions and crosswalks, and a
 * quick save and load that restores them. Ahead gives piece centres on an even grid starting 6
 * ahead of the player, and Place takes them with a second argument of 0 for strips along z and 1
 * for those along x. Jackhammer demolishes whatever piece lies under a point. BuiltByTheCrew and
 * LayCorner are shared with other test classes. Costs are checked through Funds, read before and
 * after an action.
 */
using System;
using System.IO;
using System.Linq;
using Brivenex.Player;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Road = Brivenex.City.Infrastructure.Road.Road;
using Sidewalk = Brivenex.City.Infrastructure.Sidewalk.Sidewalk;
using Player = Brivenex.Player.Player;

public class RoadTests : GameTest
{
    // What the laser's scan confirms: centres stepping forward (+z) from in front of the player.
    static Vector3[] Ahead(int Count, float Step)
    {
        // Example: feet at (3.4, 10.2, 7.1) give x Round(1.7)*2 = 4, y Ceil(10.2) = 11 and z
        // Round(3.55)*2 + 6 = 14, then 16 and 18 for a step of 2.
        Vector3 Feet = Player.Instance.transform.position;
        Vector3[] Centers = new Vector3[Count];
        for (int i = 0; i < Count; i++)
            Centers[i] = new Vector3(Mathf.Round(Feet.x * 0.5f) * 2, Mathf.Ceil(Feet.y), Mathf.Round(Feet.z * 0.5f) * 2 + 6 + i * Step);
        return Centers;
    }

    // The jackhammer (ActionLeft) with the player standing on the point, until its clip is over.
    static void Jackhammer(Vector3 Point)
    {
        // The player is put 0.5 above the point so it lands on the piece, and control is locked
        // for the clip.
        Player.Instance.transform.position = Point + Vector3.up * 0.5f;
        Run("ActionLeft");
        Assert.False(Player.Instance.AllowControl);
        StepUntil(() => Player.Instance.AllowControl, 300, "jackhammer clip over");
    }

    // The crew builds every road and sidewalk piece laid; the clock runs four times as fast.
    internal static void BuiltByTheCrew()
    {
        // Time runs four times as fast only while waiting, up to 6000 steps, and is set back to 1
        // afterwards.
        Time.timeScale = 4;
        StepUntil(() => Road.Instance.SectionData.All(S => S.Pieces.All(P => P.Constructed)) && Sidewalk.Instance.SectionData.All(S => S.Pieces.All(P => P.Constructed)), 6000, "the crew builds the pieces");
        Time.timeScale = 1;
    }

    /// <summary>
    /// From where the player stands: a strip of Length pieces ahead (+z) laid with the laser's road
    /// scan, and a road of Side pieces to the right (+x) from the strip's fifth piece, scanned with
    /// the player on that piece (the scan starts beside the road); the crew builds both. Returns
    /// the strip's centres.
    /// </summary>
    internal static Vector3[] LayCorner(int Length, int Side)
    {
        // The side scan is made with the player on the strip's fifth centre, turned 90 degrees,
        // and its first centre must come out 6 along +x from it.
        Vector3[] Strip = ScannerTests.ScanStrip(Substate.TOOL_LASER_ROAD, Length);
        Player.Instance.transform.position = Strip[4] + Vector3.up * 0.5f;
        Run("wait 30");
        ScannerTests.Turn(90);
        Assert.Equal(Strip[4] + new Vector3(6, 0, 0), ScannerTests.ScanStrip(Substate.TOOL_LASER_ROAD, Side)[0]);
        BuiltByTheCrew();
        Run("wait 90");
        return Strip;
    }

    static int Funds => Brivenex.City.CityControl.Instance.Wallet.Funds;

    [Fact]
    public void PlacedRoadStripGetsItsMeshAndBuildsPieceByPiece()
    {
        NewGame();
        Road Roads = Road.Instance;
        // Three unbuilt pieces form one section, on layer 17, with a mesh.
        Roads.Place(Ahead(3, 2), 0);
        Run("wait 5");
        var Section = Assert.Single(Roads.SectionData);
        Assert.Equal(3, Section.Pieces.Count);
        Assert.All(Section.Pieces, P => Assert.False(P.Constructed));
        Assert.Equal(17, Section.Section.gameObject.layer);
        Assert.True(Section.Section.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
        RaycastHit Hit;
        // A raycast down on layer 17 only hits the middle piece's mesh, and get_Piece maps the hit
        // point back to that piece.
        Assert.True(Physics.Raycast(Section.Pieces[1].Center + Vector3.up * 2, Vector3.down, out Hit, 5, 1 << 17));
        Assert.Same(Section.Pieces[1], Roads.get_Piece(Hit.point));
        // Each of the three unbuilt pieces has a frame whose body name starts with "Frame_".
        var Frames = UnityEngine.Object.FindObjectsOfType<Brivenex.City.Infrastructure.Road.Frame>();
        Assert.Equal(3, Frames.Length);
        Assert.All(Frames, F => Assert.StartsWith("Frame_", F.Body.name));
        // Each piece's terraformer empties the ground from the road up and lays a type-5 bed just
        // under it.
        Vector3 Center = Section.Pieces[1].Center;
        TerrainEngine.TerrainBlock Block = Brivenex.TerrainEngineExpanded.Manager.Instance.TerrainManager.GetBlockFromWorldPosition(Center);
        // Reads the voxel type and volume in the terrain block at height y above the piece's
        // centre.
        Func<float, (byte Type, float Volume)> Voxel = y =>
        {
            VectorI3 V = Block.GetVoxelFromWorldPosition(new Vector3(Center.x, y, Center.z), false);
            byte Type = 0;
            float Volume = 0;
            Block.Voxels.GetTypeAndVolume(V.x, V.y, V.z, ref Type, ref Volume);
            return (Type, Volume);
        };
        StepUntil(() => Voxel(Center.y - 1) == (5, 1f) && Voxel(Center.y).Volume == 0 && Voxel(Center.y + 1).Volume == 0, 300, "road bed laid");

        // Building all three costs 300, 100 each, removes the frames and leaves three traffic
        // pieces.
        int Before = Funds;
        foreach (var Piece in Section.Pieces.ToArray())
            Section.Construct(Piece);
        Run("wait 3");
        Assert.All(Section.Pieces, P => Assert.True(P.Constructed));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Brivenex.City.Infrastructure.Road.Frame>());
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Brivenex.City.Traffic.Piece>().Length);
        Assert.Equal(Before - 3 * 100, Funds);
        // Count reads 6 for these three pieces, and after update_Count stats_Placed is 0.006.
        Assert.Equal(6f, Roads.Count);
        Roads.update_Count();
        Assert.Equal(0.006f, Roads.stats_Placed, 5);
    }

    [Fact]
    public void JackhammerDemolishesABuiltRoadPieceAndSplitsTheStrip()
    {
        NewGame();
        Road Roads = Road.Instance;
        Roads.Place(Ahead(5, 2), 0);
        Run("wait 3");
        var Section = Assert.Single(Roads.SectionData);
        foreach (var Piece in Section.Pieces.ToArray())
            Section.Construct(Piece);
        Run("wait 3");
        // The player has not moved, so Ahead gives the same centres, and index 2 is the middle one
        // of five.
        var Middle = Roads.get_Piece(Ahead(5, 2)[2]);
        Assert.NotNull(Middle);
        int Before = Funds;
        // Demolishing the built middle piece refunds 50, half of its 100 building cost, and splits
        // the five into two sections of two.
        Jackhammer(Middle.Center);
        Assert.Null(Roads.get_Piece(Middle.Center));
        Assert.Equal(2, Roads.SectionData.Count);
        Assert.All(Roads.SectionData, S => Assert.Equal(2, S.Pieces.Count));
        Assert.Equal(Before + 50, Funds);
        Assert.Equal(2f, Roads.stats_Removed);
    }

    [Fact]
    public void SidewalkTilesArePlacedBuiltAndDemolished()
    {
        NewGame();
        Sidewalk Walks = Sidewalk.Instance;
        Vector3[] Tiles = Ahead(3, 2);
        Walks.Place(Tiles, 0);
        Run("wait 5");
        var Section = Assert.Single(Walks.SectionData);
        Assert.Equal(3, Section.Pieces.Count);
        // Sidewalk sections sit on layer 19, while road sections sit on 17.
        Assert.Equal(19, Section.Section.gameObject.layer);
        foreach (var Piece in Section.Pieces.ToArray())
            Piece.Construct();
        Run("wait 3");
        // Three built tiles give three objects tagged PedestrianNode.
        Assert.Equal(3, GameObject.FindGameObjectsWithTag("PedestrianNode").Length);
        // A walk joining the middle tile from the side turns it into a junction tile.
        Vector3 Cross = Tiles[1] + new Vector3(2, 0, 0);
        // The side walk starts 2 along +x from the middle tile, which becomes a junction tile;
        // that leaves four sections.
        Walks.Place(new[] { Cross, Cross + new Vector3(2, 0, 0) }, 1);
        Run("wait 5");
        Assert.Equal(4, Walks.SectionData.Count);
        Assert.True(Walks.get_Section(Walks.get_Piece(Tiles[1])).Intersection);
        Assert.Equal(2, Walks.get_Section(Walks.get_Piece(Cross)).Pieces.Count);
        Walks.UpdateCount();
        Assert.Equal(0.006f, Walks.stats_Placed, 5);
        int Before = Funds;
        // Demolishing a sidewalk tile refunds 25.
        Jackhammer(Walks.get_Piece(Tiles[0]).Center);
        Assert.Null(Walks.get_Piece(Tiles[0]));
        Assert.Equal(Before + 25, Funds);
        Assert.Equal(2f, Walks.stats_Removed);
        // Taking one tile off the two-tile walk along x leaves the other.
        Jackhammer(Cross + new Vector3(2, 0, 0));
        Assert.Null(Walks.get_Piece(Cross + new Vector3(2, 0, 0)));
        Assert.NotNull(Walks.get_Piece(Cross));
    }

    [Fact]
    public void ARoadEndingBesideAStripMakesAJunction()
    {
        NewGame();
        Road Roads = Road.Instance;
        Vector3[] Strip = Ahead(9, 2);
        Roads.Place(Strip, 0);
        // The side road's first centre is 6 along +x from the strip's fifth centre.
        Vector3 Side = Strip[4] + new Vector3(6, 0, 0);
        Roads.Place(new[] { Side, Side + new Vector3(2, 0, 0), Side + new Vector3(4, 0, 0) }, 1);
        Run("wait 5");
        // The junction splits the strip, leaving a two-piece section at each end, the junction
        // section and the three-piece side road.
        Assert.Equal(4, Roads.SectionData.Count);
        var Junction = Roads.get_Piece(Strip[4]);
        Assert.True(Junction.Intersection);
        var Section = Roads.get_Section(Junction.SectionKey);
        Assert.Equal(Brivenex.City.Infrastructure.Road.RoadType.THREEWAY, Section.RoadType);
        // The junction's section is on layer 18.
        Assert.Equal(18, Section.Section.gameObject.layer);
        Assert.Equal(Brivenex.City.Infrastructure.Road.FractureState.THREEWAY_0, Roads.get_FractureState(Strip[4]));
        Assert.Equal(2, Roads.get_Section(Roads.get_Piece(Strip[0]).SectionKey).Pieces.Count);
        Assert.Equal(2, Roads.get_Section(Roads.get_Piece(Strip[8]).SectionKey).Pieces.Count);
        Assert.Equal(3, Roads.get_Section(Roads.get_Piece(Side).SectionKey).Pieces.Count);

        // A road from the other side makes it a four-way junction.
        Vector3 Other = Strip[4] - new Vector3(6, 0, 0);
        // A road from the other side adds a fifth section and makes the junction four-way.
        Roads.Place(new[] { Other, Other - new Vector3(2, 0, 0) }, 1);
        Run("wait 5");
        Assert.Equal(5, Roads.SectionData.Count);
        Assert.Equal(Brivenex.City.Infrastructure.Road.RoadType.FOURWAY, Roads.get_Section(Roads.get_Piece(Strip[4]).SectionKey).RoadType);
        Assert.Equal(Brivenex.City.Infrastructure.Road.FractureState.FOURWAY, Roads.get_FractureState(Strip[4]));

        // Demolishing the junction piece leaves four sections.
        Jackhammer(Strip[4]);
        Assert.Null(Roads.get_Piece(Strip[4]));
        Assert.Equal(4, Roads.SectionData.Count);
    }

    [Fact]
    public void SidewalksOnBothSidesAllowACrosswalkThatGoesWithTheSidewalk()
    {
        NewGame();
        Road Roads = Road.Instance;
        Vector3[] Strip = Ahead(3, 2);
        Roads.Place(Strip, 0);
        var Piece = Roads.get_Piece(Strip[1]);
        // A piece is not a valid crosswalk until sidewalks run 6 to its left and 6 to its right.
        Assert.False(Piece.check_ValidCrosswalk());
        Vector3[] Left = System.Array.ConvertAll(Strip, P => P - new Vector3(6, 0, 0));
        Vector3[] Right = System.Array.ConvertAll(Strip, P => P + new Vector3(6, 0, 0));
        Sidewalk.Instance.Place(Left, 0);
        Sidewalk.Instance.Place(Right, 0);
        Run("wait 3");
        Assert.Equal(2, Sidewalk.Instance.SectionData.Count);
        Assert.True(Piece.check_ValidCrosswalk());

        // The crosswalk item marks the piece; the sidewalk tile it rests on goes under the jackhammer.
        Piece.SetRoadType(Brivenex.City.Infrastructure.Road.RoadType.CROSSWALK);
        Roads.get_Section(Piece.SectionKey).UpdateMesh();
        Assert.False(Piece.check_ValidCrosswalk());
        Jackhammer(Right[1]);
        Assert.Null(Sidewalk.Instance.get_Piece(Right[1]));
        Assert.Equal(Brivenex.City.Infrastructure.Road.RoadType.STRAIGHT, Piece.RoadType);
        Assert.False(Piece.check_ValidCrosswalk());
    }

    [Fact]
    public void QuickLoadBringsBackRoadsAndSidewalks()
    {
        NewGame();
        Vector3[] Strip = Ahead(3, 2);
        Road.Instance.Place(Strip, 0);
        Vector3[] Tiles = System.Array.ConvertAll(Strip, P => P + new Vector3(6, 0, 0));
        Sidewalk.Instance.Place(Tiles, 0);
        Run("wait 3");
        // One road piece and one sidewalk tile are built before the quick save, so the load must
        // bring back the built and unbuilt states.
        Road.Instance.SectionData[0].Construct(Road.Instance.get_Piece(Strip[0]));
        Sidewalk.Instance.get_Piece(Tiles[0]).Construct();
        Run("wait 3");
        Run("QuickSave");
        StepUntil(() => File.Exists("GameData/SaveData/QuickSave/GameData.dat"), 60, "quick saved");
        Run("wait 2");
        // The third piece is removed after saving and must come back with the quick load.
        Road.Instance.Remove(Road.Instance.get_Piece(Strip[2]));
        Run("wait 2");
        Run("QuickLoad");
        StepUntil(() => Road.Instance != null && Road.Instance.get_Piece(Strip[2]) != null, 300, "road back");
        // Restored pieces can appear before the load ends, so this waits until deserializing is
        // over and the save lock is 0.
        StepUntil(() => !LevelSerializer.IsDeserializing && Brivenex.GameManager.Instance.SaveLock == 0, 900, "load finished");
        var Section = Assert.Single(Road.Instance.SectionData);
        Assert.Equal(3, Section.Pieces.Count);
        Assert.True(Road.Instance.get_Piece(Strip[0]).Constructed);
        Assert.False(Road.Instance.get_Piece(Strip[2]).Constructed);
        // The road container holds only the loaded section, so nothing from before the load is
        // left beside it.
        Assert.Equal(1, Road.Instance.Container.childCount);
        Assert.Same(Section.Section.transform, Road.Instance.Container.GetChild(0));
        Assert.True(Sidewalk.Instance.get_Piece(Tiles[0]).Constructed);
        Assert.Equal(3, Sidewalk.Instance.SectionData[0].Pieces.Count);
    }
}
