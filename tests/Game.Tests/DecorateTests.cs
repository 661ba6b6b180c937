/*
 * Drives the decorate tool as a player would, through scripted input commands and frame waits: a
 * helper equips the tool, another opens a bar sector's item menu and confirms its first item, and
 * ActionRight places whatever the preview shows. The helpers share no fields of their own; they
 * read Player.Instance, the tool in hand and the equipment screen each time they run. Equip must
 * come before Pick, which expects the decorate bar and backs out of an active item first.
 * PlaceLight and PlaceCrosswalk are internal, so other tests in the assembly can use them to set
 * up traffic lights and crosswalks.
 */
using System;
using System.IO;
using System.Linq;
using Brivenex.City;
using Brivenex.Data;
using Brivenex.Equipment;
using Brivenex.Equipment.Decorate;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

public class DecorateTests : GameTest
{
    /// <summary>
    /// Waits up to 300 steps for the equip animation to end with a DecorateTool in hand, then up to
    /// 100 for control to return. The cast on return cannot fail because the first wait requires
    /// Tool to be a DecorateTool.
    /// </summary>
    static DecorateTool Equip(Player Player)
    {
        Run("EquipDecorate");
        StepUntil(() => !Player.Equipment.Animating && Player.Equipment.Tool is DecorateTool, 300, "decorate tool in hand");
        StepUntil(() => Player.AllowControl, 100, "control back");
        return (DecorateTool)Player.Equipment.Tool;
    }

    /// <summary>
    /// Not cached: every access searches the scene again, so after EngineHost.Reset it finds the
    /// reloaded screen rather than a destroyed one.
    /// </summary>
    static Brivenex.UserInterface.Equipment Screen => UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>();

    /// <summary>
    /// The decorate bar's sector opens the item menu, whose first item is confirmed.
    /// </summary>
    static void Pick(string Sector)
    {
        // With an item active, ActionLeft returns to the plain decorate bar and drops the preview
        // (the placing test checks exactly this at its end), so Pick can be called again straight
        // after a placement.
        if (Screen.Substate == Substate.TOOL_DECORATE_ACTIVE)
            Run("ActionLeft", "wait 2");
        // Needs both the TOOL_DECORATE substate and ActionBar.IsDisplaying false before the sector
        // is clicked; gives up after 200 steps.
        StepUntil(() => Screen.Substate == Substate.TOOL_DECORATE && !Screen.ActionBar.IsDisplaying, 200, "decorate bar shown");
        // The 20-frame wait comes before the sector click; Confirm then takes the menu's first
        // item, which makes it the active item.
        Run("wait 20", "click " + Sector, "wait 2", "Confirm", "wait 2");
    }

    /// <summary>
    /// Moves the player 3 units to its right and 1 up, then waits until it is grounded again, so
    /// the next preview does not land on the spot just filled (a taken spot keeps IsValid false, as
    /// TakenSpotKeepsConfirmOff shows).
    /// </summary>
    static void StepAside(Player Player)
    {
        Player.transform.position += Player.transform.right * 3 + Vector3.up;
        Run("wait 30");
        StepUntil(() => Player.Grounded, 200, "player grounded after a step aside");
    }

    /// <summary>
    /// Only items whose container came from the HandPlacedProcessor count, so generated trees near
    /// the point never match; returns null when no placed tree lies within 1 unit, which the axe
    /// test uses to detect felling.
    /// </summary>
    static Brivenex.Items.TerrainItem TreeAt(Vector3 At) => UnityEngine.Object.FindObjectsOfType<Brivenex.Items.TerrainItem>().FirstOrDefault(T => T.Container != null && T.Container.ClientData.Processor == Brivenex.TerrainEngineExpanded.Manager.Instance.HandPlacedProcessor && Vector3.Distance(T.transform.position, At) < 1f);

    /// <summary>
    /// The decorate listener's confirm button; the tests expect its controlIsEnabled to follow
    /// Tool.IsValid.
    /// </summary>
    static Brivenex.UserInterface.Item.Button Confirm => UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Item.Listener.DecorateInputListener>().button_Confirm;

    /// <summary>
    /// The item menu's Traffic category offers the crosswalk subtype: its tab filters the list and
    /// All shows it whole again; the Value toggle sorts it, the crosswalk first.
    /// </summary>
    [Fact]
    public void ItemMenuFiltersBySubtypeAndSortsByValue()
    {
        // Equip returns the tool, which this test does not need; only the menu is checked.
        Equip(NewGame());
        Run("wait 20", "click Traffic", "wait 2");
        Brivenex.UserInterface.ItemMenu.Selection.Selection List = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.ItemMenu.ItemMenu>().Selection;
        // The Traffic category holds two items, keys 400001 and 400002.
        Assert.Equal(2, List.ScrollList.Count);
        Run("click Crosswalks", "wait 1");
        Assert.Equal(1, List.ScrollList.Count);
        // The Crosswalks tab leaves only key 400002.
        Assert.Equal(400002, List.ScrollList.GetItem(0).GetComponent<Brivenex.UserInterface.ItemMenu.Selection.Item>().Data.Key);
        Run("click All", "wait 1");
        Assert.Equal(2, List.ScrollList.Count);
        // With All, the list is back in ascending key order; the Value toggle reverses it so
        // 400002 comes first.
        Assert.Equal(new[] { 400001, 400002 }, List.Items.Select(I => I.Data.Key));
        Run("click Value", "wait 1");
        Assert.Equal(new[] { 400002, 400001 }, List.Items.Select(I => I.Data.Key));
    }

    [Fact]
    public void PlacesATreeAnItemAndALightPaidForAndCounted()
    {
        Player Player = NewGame();
        DecorateTool Tool = Equip(Player);
        int Funds = CityControl.Instance.Wallet.Funds;

        Pick("Foliage");
        Assert.Equal(Substate.TOOL_DECORATE_ACTIVE, Screen.Substate);
        Vector3 Aim = Brivenex.Camera.GameCamera.Instance.transform.forward;
        Vector3 Ahead = Tool.Preview.transform.position - Player.transform.position;
        // The preview must lie ahead of the player along the camera's horizontal forward, within 1
        // degree.
        Assert.InRange(Vector3.Angle(new Vector3(Aim.x, 0, Aim.z), new Vector3(Ahead.x, 0, Ahead.z)), 0f, 1f);
        Assert.True(Tool.IsValid);
        Assert.True(Confirm.InterfaceObject.controlIsEnabled);
        // Each NavigateRight and ActionPrimary pair changes one setting: the first sets rotation
        // to 15, the second sets scale x to 0.9, compared to three decimals.
        Run("NavigateRight", "wait 1", "ActionPrimary", "wait 1");
        Assert.Equal(15f, Tool.Rotation);
        Run("NavigateRight", "wait 1", "ActionPrimary", "wait 1");
        Assert.Equal(0.9f, Tool.Preview.transform.localScale.x, 3);
        Vector3 At = Tool.Preview.transform.position;
        Run("ActionRight", "wait 2");
        // The tree appears in the terrain some frames after the command, so the test waits up to
        // 120 steps for it at the preview's position.
        StepUntil(() => TreeAt(At) != null, 120, "the tree stands where the preview was");

        StepAside(Player);
        Pick("TownItems");
        Run("ActionRight", "wait 2");
        Brivenex.Items.City Bench = Brivenex.TerrainEngineExpanded.Manager.Instance.PlacedItemContainer.GetComponentInChildren<Brivenex.Items.City>();
        Assert.Equal(200000, Bench.Data.Key);

        StepAside(Player);
        Pick("Lights");
        Run("ActionRight", "wait 2");
        // Two children: the bench and the light. The tree is a terrain item and sits elsewhere,
        // yet PlacedCount still counts all three.
        Assert.Equal(2, Brivenex.TerrainEngineExpanded.Manager.Instance.PlacedItemContainer.childCount);

        Assert.Equal(3, CityControl.Instance.ItemControl.PlacedCount);
        // The three placement costs, 10, 25 and 40, are subtracted and 50 is added; the next line
        // asserts that job 3 is complete.
        Assert.Equal(Funds - 10 - 25 - 40 + 50, CityControl.Instance.Wallet.Funds);
        Assert.True(CityControl.Instance.Jobs.JobsDictionary[3].IsComplete());

        Run("ActionLeft", "wait 2");
        Assert.Null(Tool.Preview);
        Assert.Equal(Substate.TOOL_DECORATE, Screen.Substate);
    }

    [Fact]
    public void TakenSpotKeepsConfirmOff()
    {
        Player Player = NewGame();
        DecorateTool Tool = Equip(Player);
        Pick("TownItems");
        // The preview stays on the bench just placed, so after 40 frames the spot is taken.
        Run("ActionRight", "wait 40");
        int Funds = CityControl.Instance.Wallet.Funds;
        Assert.False(Tool.IsValid);
        Assert.False(Confirm.InterfaceObject.controlIsEnabled);
        // With the spot taken, a second ActionRight places nothing and charges nothing.
        Run("ActionRight", "wait 2");
        Assert.Equal(1, CityControl.Instance.ItemControl.PlacedCount);
        Assert.Equal(Funds, CityControl.Instance.Wallet.Funds);
        StepAside(Player);
        // One step aside frees the spot, and IsValid and the confirm button turn back on.
        Assert.True(Tool.IsValid);
        Assert.True(Confirm.InterfaceObject.controlIsEnabled);
    }

    [Fact]
    public void PlacedItemsComeBackWithTheSave()
    {
        Player Player = NewGame();
        Equip(Player);
        Pick("Foliage");
        Vector3 At = ((DecorateTool)Player.Equipment.Tool).Preview.transform.position;
        Run("ActionRight", "wait 2");
        StepUntil(() => TreeAt(At) != null, 120, "the tree stands");
        StepAside(Player);
        Pick("TownItems");
        Vector3 Bench = ((DecorateTool)Player.Equipment.Tool).Preview.transform.position;
        Run("ActionRight", "wait 60");
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
        // Reset and re-registering the scenes stand for a restart; the save is then loaded from
        // the main menu and the test waits up to 1800 steps to reach the equipment state.
        EngineHost.Reset();
        Scenes.Register();
        Run("wait 2", "click LoadGame", "wait 1", "click LoadSave", "wait 2");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player in the loaded game");
        Brivenex.Items.City Placed = Brivenex.TerrainEngineExpanded.Manager.Instance.PlacedItemContainer.GetComponentInChildren<Brivenex.Items.City>();
        Assert.Equal(200000, Placed.Key);
        // The bench must come back within 0.01 of where its preview stood.
        Assert.InRange(Vector3.Distance(Bench, Placed.transform.position), 0f, 0.01f);
        // The hand-placed tree is spawned again after loading, so it gets its own wait of up to
        // 300 steps.
        StepUntil(() => TreeAt(At) != null, 300, "the hand-placed tree is back");
    }

    [Fact]
    public void AxeFellsAPlacedTree()
    {
        Player Player = NewGame();
        DecorateTool Tool = Equip(Player);
        Pick("Foliage");
        Vector3 At = Tool.Preview.transform.position;
        Run("ActionRight", "wait 2");
        StepUntil(() => TreeAt(At) != null, 120, "the tree stands");
        Brivenex.Items.TerrainItem Tree = TreeAt(At);
        // The container's data and spawn position are kept before felling, since the tree object
        // is gone afterwards; the final assertion reads that voxel and expects 0.
        TerrainEngine.GameObjectDatas Data = Tree.Container.Data;
        TerrainEngine.GameObjectClientDatas.ClientGameObjectSpawn Spawn = Tree.Container.Spawn;
        Run("EquipAxe");
        StepUntil(() => !Player.Equipment.Animating && Player.Equipment.Tool.Type == EquipmentType.AXE && Player.AllowControl, 300, "axe in hand");
        Vector3 Aim = Brivenex.Camera.GameCamera.Instance.transform.forward;
        // Stands the player 1.5 units back along the camera's horizontal forward and 1 up, so the
        // axe aims at the tree.
        Player.transform.position = At - new Vector3(Aim.x, 0, Aim.z).normalized * 1.5f + Vector3.up;
        StepUntil(() => CityControl.Instance.ItemControl.Target == Tree.GetComponent<Brivenex.Items.Item>(), 120, "the tree is aimed at");
        int Funds = CityControl.Instance.Wallet.Funds;
        Run("ActionMain");
        StepUntil(() => TreeAt(At) == null, 120, "the tree is felled");
        // Felling a placed tree pays 5 and counts one removal.
        Assert.Equal(Funds + 5, CityControl.Instance.Wallet.Funds);
        Assert.Equal(1, CityControl.Instance.ItemControl.RemovedCount);
        Assert.Equal(0, Data.GetByte(Spawn.x, Spawn.y, Spawn.z));
    }

    // Stands the player so that the tool's preview, ahead along the camera, falls on the point.
    static void Aim(DecorateTool Tool, Vector3 Point)
    {
        Vector3 Ahead = Brivenex.Camera.GameCamera.Instance.transform.forward;
        // Example: a camera forward of (0, -0.5, 0.866) flattens to (0, 0, 1); with a Distance of
        // 4 the player stands at Point minus (0, 0, 4), lifted 1, so the preview falls back on
        // Point.
        Player.Instance.transform.position = Point - new Vector3(Ahead.x, 0, Ahead.z).normalized * Tool.Distance + Vector3.up;
    }

    /// <summary>
    /// The decorate tool's traffic light (picked from the Traffic menu unless it is in hand) aimed
    /// at a free socket of a junction and placed there.
    /// </summary>
    internal static Brivenex.City.Traffic.Director PlaceLight(Brivenex.City.Traffic.Socket Socket)
    {
        // Reuses a decorate tool already in hand, which lets a test place several lights without
        // equipping again.
        DecorateTool Tool = Player.Instance.Equipment.Tool as DecorateTool ?? Equip(Player.Instance);
        // Picks only when no item is active, so a light already chosen stays in hand; Pick
        // confirms the first Traffic item.
        if (Screen.Substate != Substate.TOOL_DECORATE_ACTIVE)
            Pick("Traffic");
        Aim(Tool, Socket.transform.position);
        StepUntil(() => Tool.IsValid, 120, "the preview is on the socket");
        Assert.True(Confirm.InterfaceObject.controlIsEnabled);
        Run("ActionRight", "wait 2");
        // The director is looked for under the socket; this is null if the placement did not
        // happen.
        return Socket.GetComponentInChildren<Brivenex.City.Traffic.Director>();
    }

    /// <summary>
    /// From where the player stands: a road of three pieces ahead (+z) laid with the laser's road
    /// scan, a walk tile either side of its middle piece scanned from that piece and moved half a
    /// unit down (a built tile's top, 0.4 up, must lie within a quarter unit of the road's height),
    /// both built by the crew; then the decorate tool's crosswalk, the Traffic menu's second item,
    /// placed on the middle piece, which is returned.
    /// </summary>
    internal static Brivenex.City.Infrastructure.Road.Piece PlaceCrosswalk()
    {
        Vector3[] Strip = ScannerTests.ScanStrip(Substate.TOOL_LASER_ROAD, 3);
        // Stands the player on the middle of the three road pieces.
        Player.Instance.transform.position = Strip[1] + Vector3.up * 0.5f;
        Run("wait 30");
        // Facing each side in turn (yaw 90, then 270), one walk tile is scanned, with PositionDown
        // moving it down.
        foreach (float Yaw in new[] { 90f, 270f })
        {
            ScannerTests.Turn(Yaw);
            ScannerTests.ScanStrip(Substate.TOOL_LASER_SIDEWALK, 1, "PositionDown");
        }
        RoadTests.BuiltByTheCrew();
        var Piece = Brivenex.City.Infrastructure.Road.Road.Instance.get_Piece(Strip[1]);

        DecorateTool Tool = Equip(Player.Instance);
        Run("wait 20", "click Traffic", "wait 2");
        // Holding the axis for one frame moves the menu's selection down one item, to the
        // crosswalk, which the assertion checks before Confirm.
        Rewired.ReInput.HostSetAxis("NavigateVertical", -1f);
        Run("wait 1");
        Rewired.ReInput.HostSetAxis("NavigateVertical", 0f);
        Run("wait 1");
        Assert.Equal(400002, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.ItemMenu.ItemMenu>().Preview.Data.Key);
        Run("Confirm", "wait 2");
        // Aims at the middle piece's centre; the preview turns valid only once it sits on that
        // piece.
        Aim(Tool, Piece.Center);
        StepUntil(() => Tool.IsValid, 120, "the preview is on the road piece");
        Run("ActionRight", "wait 2");
        return Piece;
    }

    [Fact]
    public void TrafficLightGoesIntoAJunctionSocket()
    {
        Player Player = NewGame();
        Vector3[] Strip = RoadTests.LayCorner(9, 3);
        // The piece under Strip[4] must carry an Intersection; its first enabled socket is taken.
        var Junction = Assert.IsType<Brivenex.City.Traffic.Intersection>(Brivenex.City.Infrastructure.Road.Road.Instance.get_Piece(Strip[4]).TrafficPiece);
        Brivenex.City.Traffic.Socket Socket = Junction.Sockets.First(S => S.Enabled);

        DecorateTool Tool = Equip(Player);
        Pick("Traffic");
        // Before aiming, the preview is on no socket, so placing stays off.
        Assert.False(Tool.IsValid);
        Assert.False(Confirm.InterfaceObject.controlIsEnabled);
        int Funds = CityControl.Instance.Wallet.Funds;
        Brivenex.City.Traffic.Director Light = PlaceLight(Socket);
        Assert.Contains(Light, Junction.Lights);
        // A filled socket is disabled, so the preview still on it turns invalid; the light costs
        // 50.
        Assert.False(Socket.Enabled);
        Assert.False(Tool.IsValid);
        Assert.Equal(Funds - 50, CityControl.Instance.Wallet.Funds);
        Assert.Equal(1, CityControl.Instance.ItemControl.PlacedCount);
    }

    [Fact]
    public void CrosswalkGoesOnARoadPieceBetweenSidewalks()
    {
        NewGame();
        var Piece = PlaceCrosswalk();
        Assert.Equal(Brivenex.City.Infrastructure.Road.RoadType.CROSSWALK, Piece.RoadType);
        Brivenex.Items.Crosswalk Placed = Brivenex.TerrainEngineExpanded.Manager.Instance.PlacedItemContainer.GetComponentInChildren<Brivenex.Items.Crosswalk>();
        // The crosswalk is placed exactly on the piece's centre.
        Assert.Equal(Piece.Center, Placed.transform.position);
        Run("wait 2");
        // After two frames the same spot is no longer valid for a second crosswalk.
        Assert.False(((DecorateTool)Player.Instance.Equipment.Tool).IsValid);
        // Removing the item with both flags false turns the piece back to STRAIGHT.
        CityControl.Instance.ItemControl.Remove(Placed, false, false);
        Assert.Equal(Brivenex.City.Infrastructure.Road.RoadType.STRAIGHT, Piece.RoadType);
    }

    /// <summary>
    /// A placed crosswalk comes back with a game saved and loaded from the main menu after a
    /// restart, on the crosswalk piece's rebuilt traffic piece; the hammer aimed at it removes it
    /// and gives the road piece back.
    /// </summary>
    [Fact]
    public void PlacedCrosswalkComesBackWithTheSaveAndTheHammerRemovesIt()
    {
        NewGame();
        Vector3 Center = PlaceCrosswalk().Center;
        Run("wait 60", "Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
        EngineHost.Reset();
        Scenes.Register();
        Run("wait 2", "click LoadGame", "wait 1", "click LoadSave", "wait 2");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player in the loaded game");
        Player Player = Player.Instance;
        StepUntil(() => Player.AllowControl && Player.Grounded, 400, "player grounded");
        Brivenex.Items.Crosswalk Placed = Brivenex.TerrainEngineExpanded.Manager.Instance.PlacedItemContainer.GetComponentInChildren<Brivenex.Items.Crosswalk>();
        var Piece = Brivenex.City.Infrastructure.Road.Road.Instance.get_Piece(Center);
        Assert.Equal(Brivenex.City.Infrastructure.Road.RoadType.CROSSWALK, Piece.RoadType);
        // The loaded crosswalk must point to the traffic piece rebuilt for its road piece, not
        // merely an equal one.
        Assert.Same(Piece.TrafficPiece, Placed.TrafficPiece);

        Run("EquipHammer");
        StepUntil(() => !Player.Equipment.Animating && Player.Equipment.Tool.Type == EquipmentType.HAMMER && Player.AllowControl, 300, "hammer in hand");
        Rewired.ReInput.HostSetAxis("LookVertical", -1f);
        // Looking down to a pitch of 60 or more, with the player 1 unit back along the flattened
        // forward, lets the hammer aim at the flat crosswalk.
        StepUntil(() => Brivenex.Camera.GameCamera.Instance.Pitch >= 60f, 120, "the camera looks down");
        Rewired.ReInput.HostSetAxis("LookVertical", 0f);
        Vector3 Aim = Brivenex.Camera.GameCamera.Instance.transform.forward;
        Player.transform.position = Center - new Vector3(Aim.x, 0, Aim.z).normalized + Vector3.up;
        StepUntil(() => CityControl.Instance.ItemControl.Target == Placed, 120, "the crosswalk is aimed at");
        Run("ActionMain");
        StepUntil(() => Piece.RoadType == Brivenex.City.Infrastructure.Road.RoadType.STRAIGHT, 200, "the road piece is straight again");
        Run("wait 2");
        // Unity's overloaded == makes a destroyed object compare equal to null, which is how
        // removal is checked.
        Assert.True(Placed == null);
    }
}
