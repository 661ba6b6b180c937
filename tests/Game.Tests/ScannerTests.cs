using System;
using System.IO;
using Brivenex.Player;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;
using Scanner = Brivenex.Equipment.Scanner.Scanner;

public class ScannerTests : GameTest
{
    // The animation clips' events, which the host plays in place of the animator.
    static void Clip(params AnimatorBehaviour[] Events)
    {
        foreach (AnimatorBehaviour Event in Events)
            Player.Instance.Animator.AnimationEvent(Event);
        Run("wait 2");
    }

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

    // Equips the laser (ActionNext), picks the scan and sets the laser up.
    static Scanner StartScan(Substate Scan = Substate.TOOL_LASER_DESIGN)
    {
        NewGame();
        Run("ActionNext", "wait 1");
        Clip(AnimatorBehaviour.EquipTool, AnimatorBehaviour.CompleteEquip);
        Assert.Equal(Brivenex.Equipment.EquipmentType.LASER, Player.Instance.Equipment.EquipmentType);
        UserInterface.Instance.SetMenuSubstate(Scan);
        UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().UseLaser(true);
        Clip(AnimatorBehaviour.SetUpLaser);
        Scanner Scanner = UnityEngine.Object.FindObjectOfType<Scanner>();
        Assert.NotNull(Scanner);
        return Scanner;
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
        Clip(AnimatorBehaviour.TakeDownLaser);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Scanner>());
        Assert.Null(GameObject.Find("Scanner"));
    }

    [Fact]
    public void RoadScanLaysARoad()
    {
        Scanner Scanner = StartScan(Substate.TOOL_LASER_ROAD);
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.ROAD, Scanner.Constraints.ScanType);
        Run("StepVertical", "wait 2", "StepVertical", "wait 2");
        Assert.Equal(3, Scanner.Container.GetComponentsInChildren<Brivenex.Equipment.Scanner.Section>().Length);
        Run("wait 5", "ScanConfirm", "wait 5");
        Assert.NotEmpty(Brivenex.City.Infrastructure.Road.Road.Instance.SectionData);
    }

    [Fact]
    public void ConfirmingTheScanOpensTheDesign()
    {
        Scanner Scanner = StartScan();
        Run("wait 30", "ScanConfirm", "wait 5");
        Brivenex.City.Design.Design Design = Brivenex.City.Design.Design.Instance;
        Assert.NotNull(Design);
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        Assert.Single(Design.Blueprint.Levels);
        int Empty = Design.GetDesignCost();

        // Drag the foundation across the plot with the mouse.
        Rewired.ReInput.HostSetController(Rewired.ControllerType.Mouse);
        Camera Camera = Brivenex.Camera.GameCamera.Instance.Camera;
        Vector3 Center = Design.transform.position + Design.GetCenter_World();
        Run("wait 120");
        Drag(Camera.WorldToScreenPoint(Center + new Vector3(-1.4f, 0, -1.4f)), Camera.WorldToScreenPoint(Center + new Vector3(1.4f, 0, 1.4f)));
        Assert.True(Design.GetDesignCost() > Empty, "cost " + Design.GetDesignCost() + " after " + Empty);
        Assert.True(Design.Blueprint.Levels[0].GetVertexCount(true) > 0, "foundation floor");

        // The entrance scan finds no doors yet and gives the input back.
        Run("click EntryScan", "wait 2");
        Assert.NotNull(Design.GetComponentInChildren<Brivenex.City.Design.EntryScan>());
        Assert.True(UIManager.instance.AllowInput());

        // A storey up on the foundation, then leave the design.
        Run("ActionNext", "wait 3");
        Assert.Equal(2, Design.Blueprint.Levels.Count);
        UserInterface.Instance.SetMenuSubstate(Substate.DESIGN_DESIGN);
        Assert.Equal(Brivenex.City.Design.Reticle.State.WALLS, Design.Reticle.State);
        Drag(Camera.WorldToScreenPoint(Center + new Vector3(-1.4f, 3, -1.4f)), Camera.WorldToScreenPoint(Center + new Vector3(1.4f, 3, 1.4f)));
        Assert.True(Design.Blueprint.Levels[1].GetVertexCount(true) > 0, "walls on the storey");
        Assert.NotNull(Design.Blueprint.Levels[1].Roof);

        // A door from the item menu goes on the storey's south wall.
        UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Design>().OnSelectItem(Brivenex.Data.DataManager.GetData(500001));
        RaycastHit Wall;
        Assert.True(Physics.Raycast(Center + new Vector3(0, 1.5f, -10), Vector3.forward, out Wall, 20, 1 << 27));
        Input.HostSetMousePosition(Camera.WorldToScreenPoint(Wall.point));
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
        Assert.True(Design.EntryScan.LineRenderer.numPositions > 1);

        // Down to the foundation again: the storey stays.
        Run("ActionPrevious", "wait 3");
        Assert.Equal(0, Design.LevelIndex);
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
        Camera Camera = Brivenex.Camera.GameCamera.Instance.Camera;
        Rewired.ReInput.HostSetController(Rewired.ControllerType.Mouse);
        Drag(Camera.WorldToScreenPoint(Center + new Vector3(-1.4f, 0, -1.4f)), Camera.WorldToScreenPoint(Center + new Vector3(1.4f, 0, 1.4f)));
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
        Clip(AnimatorBehaviour.SetUpLaser);
        Scanner Scanner = UnityEngine.Object.FindObjectOfType<Scanner>();
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.BLUEPRINT, Scanner.Constraints.ScanType);
        Run("wait 30", "ScanConfirm", "wait 5");
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        Assert.Equal(Cost, Brivenex.City.Design.Design.Instance.GetDesignCost());
    }
}
