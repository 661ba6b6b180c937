using System;
using System.IO;
using System.Linq;
using Brivenex.Player;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;
using Scanner = Brivenex.Equipment.Scanner.Scanner;
using StructureType = Brivenex.City.Structure.StructureType;

public class ScannerTests : GameTest
{
    // Presses the mouse button at one screen point, drags to another and lets go.
    static void Drag(Vector3 From, Vector3 To)
    {
        Input.HostSetMousePosition(From);
        Run("wait 3");
        Rewired.ReInput.HostSetAxis("MouseAction", 1f);
        Run("wait 3");
        Input.HostSetMousePosition(To);
        Run("wait 10");
        Rewired.ReInput.HostSetAxis("MouseAction", 0f);
        Run("wait 5");
    }

    // Drags the mouse across the plot between two world points as a player aims: the camera
    // turned to look down on the plot and settled, at the surface that the reticle casts against
    // under each point.
    internal static void DragOnPlot(Vector3 From, Vector3 To)
    {
        Camera Camera = Brivenex.Camera.GameCamera.Instance.Camera;
        Rewired.ReInput.HostSetAxis("TargetRotationY", 1f);
        StepUntil(() => Brivenex.Camera.GameCamera.Instance.Pitch >= 60f, 120, "the camera looks down");
        Rewired.ReInput.HostSetAxis("TargetRotationY", 0f);
        Vector3 Last = Vector3.positiveInfinity;
        StepUntil(() => { bool Still = (Camera.transform.position - Last).sqrMagnitude < 1e-6f; Last = Camera.transform.position; return Still; }, 300, "the camera settles");
        Drag(Camera.WorldToScreenPoint(Surface(From)), Camera.WorldToScreenPoint(Surface(To)));
    }

    // Points the mouse at the designed storey's south wall, Across units east of the plot's centre.
    static void PointAtSouthWall(Brivenex.City.Design.Design Design, float Across)
    {
        Vector3 Center = Design.transform.position + Design.GetCenter_World();
        RaycastHit Wall;
        Assert.True(Physics.Raycast(Center + new Vector3(Across, 1.5f, -10), Vector3.forward, out Wall, 20, 1 << 27));
        Input.HostSetMousePosition(Brivenex.Camera.GameCamera.Instance.Camera.WorldToScreenPoint(Wall.point));
    }

    static Vector3 Surface(Vector3 Point)
    {
        RaycastHit Hit;
        Assert.True(Physics.Raycast(Point + Vector3.up * 20, Vector3.down, out Hit, 60, Brivenex.City.Design.Design.Instance.Reticle.Layers));
        return Hit.point;
    }

    // In a new game (or the running one when not Fresh), equips the laser (EquipLaser) unless it
    // is out, picks the scan and sets the laser up.
    internal static Scanner StartScan(Substate Scan = Substate.TOOL_LASER_DESIGN, bool Fresh = true)
    {
        if (Fresh)
            NewGame();
        if (Player.Instance.Equipment.EquipmentType != Brivenex.Equipment.EquipmentType.LASER)
            Run("EquipLaser");
        StepUntil(() => !Player.Instance.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(Brivenex.Equipment.EquipmentType.LASER, Player.Instance.Equipment.EquipmentType);
        UserInterface.Instance.SetMenuSubstate(Scan);
        UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().UseLaser(true);
        return SetUp();
    }

    // The laser level clip sets the laser up, which switches its scanner on.
    static Scanner SetUp()
    {
        StepUntil(() => UnityEngine.Object.FindObjectOfType<Scanner>() != null, 120, "the laser is set up");
        Run("wait 2");
        return UnityEngine.Object.FindObjectOfType<Scanner>();
    }

    // Turns the camera with the look stick, and the player with it, to a heading in degrees.
    internal static void Turn(float Yaw)
    {
        Brivenex.Camera.GameCamera Camera = Brivenex.Camera.GameCamera.Instance;
        Rewired.ReInput.HostSetAxis("LookHorizontal", Mathf.DeltaAngle(Camera.Yaw, Yaw) > 0 ? 1f : -1f);
        StepUntil(() => Mathf.Abs(Mathf.DeltaAngle(Camera.Yaw, Yaw)) < 3f, 300, "the camera turns");
        Rewired.ReInput.HostSetAxis("LookHorizontal", 0f);
        StepUntil(() => Mathf.Abs(Mathf.DeltaAngle(Player.Instance.transform.eulerAngles.y, Yaw)) < 20f, 120, "the player turns");
    }

    /// <summary>
    /// The laser's road or sidewalk scan from where the player stands, Pieces long, moved with the
    /// scanner's Keys, confirmed: the pieces are laid and their frames queued for the crew. Returns
    /// the laid pieces' centres, nearest first.
    /// </summary>
    internal static Vector3[] ScanStrip(Substate Scan, int Pieces, params string[] Keys)
    {
        Scanner Scanner = StartScan(Scan, false);
        for (int i = 1; i < Pieces; i++)
            Run("StepVertical", "wait 2");
        foreach (string Key in Keys)
            Run(Key, "wait 2");
        Run("wait 30");
        Vector3[] Centers = Scanner.Container.GetComponentsInChildren<Brivenex.Equipment.Scanner.Section>().Select(S => S.WorldCenter).Reverse().ToArray();
        Run("ScanConfirm", "wait 5");
        return Centers;
    }

    [Fact]
    public void LaserScansAPlotThatGrowsAndMoves()
    {
        Scanner Scanner = StartScan();
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.DESIGN, Scanner.Constraints.ScanType);
        Assert.NotNull(Scanner.Container);
        Assert.Equal(7, Scanner.Constraints.Length);
        Vector3 Start = Scanner.Container.position;
        Run("PositionVertical", "wait 2");
        Assert.Equal(Start + Vector3.forward, Scanner.Container.position);
        Brivenex.Equipment.Scanner.Section Section = Scanner.Container.GetComponentInChildren<Brivenex.Equipment.Scanner.Section>();
        Rewired.ReInput.HostPress("StepVertical", -1f);
        Run("wait 2");
        Assert.Equal(6, Section.Length);
        Run("StepVertical", "wait 2");
        Assert.Equal(7, Section.Length);
        Assert.True(Section.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);

        // Cancel ends the scan; taking the laser down switches the scanner off.
        Run("ScanCancel", "wait 2");
        Assert.Equal(Substate.TOOL_LASER, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().Substate);
        StepUntil(() => UnityEngine.Object.FindObjectOfType<Scanner>() == null, 120, "the laser is taken down");
        Assert.Null(GameObject.Find("Scanner"));
    }

    [Fact]
    public void RoadScanLaysARoad()
    {
        Scanner Scanner = StartScan(Substate.TOOL_LASER_ROAD);
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.ROAD, Scanner.Constraints.ScanType);
        Run("StepVertical", "wait 2", "StepVertical", "wait 2");
        Assert.Equal(3, Scanner.Container.GetComponentsInChildren<Brivenex.Equipment.Scanner.Section>().Length);
        Run("wait 30", "ScanConfirm", "wait 5");
        // The confirmed scan lays one strip of three pieces, 2 apart, ahead of the player, each
        // queued as a frame for the crew.
        var Section = Assert.Single(Brivenex.City.Infrastructure.Road.Road.Instance.SectionData);
        Assert.Equal(3, Section.Pieces.Count);
        Assert.True(Section.Section.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
        Vector3 Feet = Player.Instance.transform.position;
        Assert.All(Section.Pieces, P => Assert.InRange(P.Center.z - Feet.z, 1f, 7f));
        Assert.All(Section.Pieces, P => Assert.InRange(P.Center.x - Feet.x, -1f, 1f));
        Assert.Equal(2f, Vector3.Distance(Section.Pieces[0].Center, Section.Pieces[1].Center), 2);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Brivenex.City.Infrastructure.Road.Frame>().Length);
    }

    /// <summary>
    /// As a player designs a house (in a new game, or the running one when not Fresh): the laser's
    /// design scan confirmed, the foundation dragged across the plot, a walled storey on it with a
    /// door from the item menu, and the door picked as the entrance after the entrance scan.
    /// Another structure type is picked on the design screen's drop-down, as a player clicks its
    /// entry (named as the StructureType), once the foundation is laid.
    /// </summary>
    internal static Brivenex.City.Design.Design DesignAHouse(bool Fresh = true, StructureType Type = StructureType.HOUSE)
    {
        StartScan(Substate.TOOL_LASER_DESIGN, Fresh);
        Run("wait 30", "ScanConfirm", "wait 5");
        Brivenex.City.Design.Design Design = Brivenex.City.Design.Design.Instance;
        Assert.NotNull(Design);
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        Assert.Single(Design.Blueprint.Levels);
        int Empty = Design.GetDesignCost();

        // Drag the foundation across the plot with the mouse.
        Rewired.ReInput.HostSetController(Rewired.ControllerType.Mouse);
        Vector3 Center = Design.transform.position + Design.GetCenter_World();
        Run("wait 120");
        DragOnPlot(Center + new Vector3(-1.4f, 0, -1.4f), Center + new Vector3(1.4f, 0, 1.4f));
        Assert.True(Design.GetDesignCost() > Empty, "cost " + Design.GetDesignCost() + " after " + Empty);
        Assert.True(Design.Blueprint.Levels[0].GetVertexCount(true) > 0, "foundation floor");
        if (Type != StructureType.HOUSE)
        {
            Run("click " + Type, "wait 2");
            Assert.Equal(Type, Design.Blueprint.StructureType);
        }

        // The entrance scan finds no doors yet and gives the input back.
        Run("click EntryScan", "wait 2");
        Assert.NotNull(Design.GetComponentInChildren<Brivenex.City.Design.EntryScan>());
        Assert.True(UIManager.instance.AllowInput());

        // A storey up on the foundation, walled.
        Run("ActionNext", "wait 3");
        Assert.Equal(2, Design.Blueprint.Levels.Count);
        UserInterface.Instance.SetMenuSubstate(Substate.DESIGN_DESIGN);
        Assert.Equal(Brivenex.City.Design.Reticle.State.WALLS, Design.Reticle.State);
        DragOnPlot(Center + new Vector3(-1.4f, 0, -1.4f), Center + new Vector3(1.4f, 0, 1.4f));
        Assert.True(Design.Blueprint.Levels[1].GetVertexCount(true) > 0, "walls on the storey");

        // A door from the item menu goes on the storey's south wall.
        Run("click DesignDecorate", "wait 20", "click Doors", "wait 2", "Confirm", "wait 20");
        PointAtSouthWall(Design, 0);
        Run("wait 3");
        Run("MouseAction", "wait 3");
        Assert.Single(Design.Blueprint.GetEntrances());

        // The entrance scan paths the player to the door, which is picked as the entrance.
        Run("click EntryScan");
        StepUntil(() => UIManager.instance.AllowInput(), 600, "entrance scan done");
        Run("wait 2");
        Assert.Equal(Substate.DESIGN_ENTRY_SELECT, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Design>().Substate);
        Run("click Entrance(Clone)", "wait 2");
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Design>().SelectedEntrance);
        // The path is drawn from where the player stands (in a fresh game, away from the plot).
        if (Fresh)
            Assert.True(Design.EntryScan.LineRenderer.numPositions > 1);
        return Design;
    }

    [Fact]
    public void ConfirmingTheScanOpensTheDesign()
    {
        Brivenex.City.Design.Design Design = DesignAHouse();

        // Down to the foundation again: the storey stays.
        Run("ActionPrevious", "wait 60");
        Assert.Equal(0, Design.LevelIndex);
        Assert.Equal(Design.CurrentHeight, Player.Instance.CameraTarget.Point.y, 1);
        Assert.Equal(2, Design.Blueprint.Levels.Count);
        Run("click Exit", "wait 90");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.True(Design == null);
    }

    [Fact]
    public void SavedBlueprintIsPlacedWithTheLaser()
    {
        StartScan();
        Run("wait 30", "ScanConfirm", "wait 5");
        Brivenex.City.Design.Design Design = Brivenex.City.Design.Design.Instance;
        Vector3 Center = Design.transform.position + Design.GetCenter_World();
        Rewired.ReInput.HostSetController(Rewired.ControllerType.Mouse);
        DragOnPlot(Center + new Vector3(-1.4f, 0, -1.4f), Center + new Vector3(1.4f, 0, 1.4f));
        int Cost = Design.GetDesignCost();
        Run("click Save", "wait 3");
        Assert.Equal(InterfaceState.BLUEPRINTS_SAVE, UserInterface.Instance.InterfaceState);
        Run("click SaveBlueprint", "wait 3");
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        Assert.True(File.Exists("GameData/Blueprints/Blueprint/Blueprint.xml"));
        Run("click Exit", "wait 90");

        // The blueprint browser hands the pick to the equipment screen, which sets the laser up.
        Brivenex.UserInterface.Blueprint.Data Data = Assert.Single(Brivenex.Data.DataManager.GetBlueprintData());
        UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().OnSelectBlueprint(Data);
        Scanner Scanner = SetUp();
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.BLUEPRINT, Scanner.Constraints.ScanType);
        Run("wait 30", "ScanConfirm", "wait 5");
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        Assert.Equal(Cost, Brivenex.City.Design.Design.Instance.GetDesignCost());
    }

    /// <summary>
    /// The storey of a designed house has no roof until the roof type bar's pick: a mansard, its
    /// parapets switched on from its bar, and its height moved with the bar's slider.
    /// </summary>
    [Fact]
    public void MansardRoofWithParapetsIsPickedAndRaised()
    {
        Brivenex.City.Design.Design Design = DesignAHouse();
        Brivenex.City.Design.Level Storey = Design.Blueprint.Levels[1];
        Assert.Null(Storey.RoofData);
        Brivenex.UserInterface.Design Screen = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Design>();
        // The door's placing bar is still up: back to the decorate bar, back to the design bar.
        Run("click Back", "wait 20", "click Back", "wait 20", "click DesignRoof", "wait 20");
        Assert.Equal(Substate.DESIGN_ROOF_TYPE, Screen.Substate);
        Run("click Mansard", "wait 20");
        Assert.Equal(Substate.DESIGN_ROOF_MANSARD_INACTIVE_INACTIVE, Screen.Substate);
        Assert.Equal(Brivenex.City.Design.Roof.RoofType.MANSARD, Storey.RoofData.RoofType);
        int Plain = Storey.Roof.Mesh.vertexCount;
        Assert.True(Plain > 0);
        Run("click Parapets", "wait 20");
        Assert.Equal(Substate.DESIGN_ROOF_MANSARD_ACTIVE_INACTIVE, Screen.Substate);
        Assert.True(Storey.RoofData.UseParapets);
        Assert.True(Storey.Roof.Mesh.vertexCount > Plain);
        float Height = Storey.RoofData.RoofHeight;
        GameObject.Find("Height").GetComponent<UISlider>().HostClick(1f);
        Run("wait 2");
        Assert.True(Storey.RoofData.RoofHeight > Height);
        Assert.Equal(Storey.RoofData.RoofHeight, Storey.Roof.Mesh.bounds.max.y - Storey.Roof.Mesh.bounds.min.y, 1);
        // The roof's collider has the built shape: a ray down its middle hits it.
        Vector3 Middle = Storey.Roof.transform.TransformPoint(Storey.Roof.Mesh.bounds.center);
        Assert.Contains(Physics.RaycastAll(Middle + Vector3.up * 50, Vector3.down, 100, 1 << 25), Hit => Hit.collider == Storey.Roof.MeshCollider);
    }

    /// <summary>
    /// A window placed on the house's storey from the decorate bar, then picked out by the reticle
    /// hovering it and taken off with the bar's Remove: the storey and the cost lose it.
    /// </summary>
    [Fact]
    public void PlacedWindowIsRemovedFromTheDecorateBar()
    {
        Brivenex.City.Design.Design Design = DesignAHouse();
        int Cost = Design.GetDesignCost();
        // The door's placing bar is still up: back to the decorate bar.
        Run("click Back", "wait 20", "click Windows", "wait 2", "Confirm", "wait 20");
        PointAtSouthWall(Design, 1);
        Run("wait 3", "click Place", "wait 3");
        Assert.Equal(2, Design.Blueprint.Levels[1].Items.Count);
        Assert.True(Design.GetDesignCost() > Cost);
        GameObject Window = Design.Blueprint.Levels[1].Items[1].DesignItem;

        Run("click Back", "wait 20", "click Remove", "wait 60");
        Assert.Single(Design.Blueprint.Levels[1].Items);
        Assert.Equal(Cost, Design.GetDesignCost());
        Assert.True(Window == null);
    }

    /// <summary>
    /// The house's door, hovered by the reticle and taken off with the decorate bar's Remove: the
    /// storey and the cost lose it, and the design has no entrance left.
    /// </summary>
    [Fact]
    public void PlacedDoorIsRemovedFromTheDecorateBar()
    {
        Brivenex.City.Design.Design Design = DesignAHouse();
        int Cost = Design.GetDesignCost();
        Brivenex.Items.DesignData Door = Assert.Single(Design.Blueprint.Levels[1].Items);
        GameObject Placed = Door.DesignItem;
        PointAtSouthWall(Design, 0);

        // The door's placing bar is still up: back to the decorate bar.
        Run("wait 3", "click Back", "wait 20", "click Remove", "wait 60");
        Assert.Empty(Design.Blueprint.Levels[1].Items);
        Assert.Equal(Cost - Door.Value, Design.GetDesignCost());
        Assert.Empty(Design.Blueprint.GetEntrances());
        Assert.True(Placed == null);
    }
}
