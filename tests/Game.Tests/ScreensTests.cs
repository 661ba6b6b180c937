using System.Linq;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;
using Scanner = Brivenex.Equipment.Scanner.Scanner;

/// <summary>
/// The screens and action bars as a player opens them: bar items by the interface actions or a
/// click, menus by the menu actions.
/// </summary>
public class ScreensTests : GameTest
{
    static Equipment Equipment => Object.FindObjectOfType<Equipment>();

    // Equips the laser with ActionNext and waits for its bar.
    static void EquipLaser()
    {
        NewGame();
        Run("ActionNext");
        StepUntil(() => Equipment.ActionBar.Current != null && Equipment.ActionBar.Current.Substate == Substate.TOOL_LASER && Equipment.Target != null, 200, "laser bar shown");
        Run("wait 30");
    }

    [Fact]
    public void LaserBarPicksTheScan()
    {
        EquipLaser();
        Assert.Equal("Road", Equipment.Target.name);
        Run("NavigateRight", "wait 1", "NavigateRight", "wait 2");
        Assert.Equal("Design", Equipment.Target.name);
        Run("ActionPrimary");
        Assert.Equal(Substate.TOOL_LASER_DESIGN, Equipment.Substate);
        StepUntil(() => Object.FindObjectOfType<Scanner>() != null, 120, "scanner set up");
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.DESIGN, Object.FindObjectOfType<Scanner>().Constraints.ScanType);

        // Cancelled, the laser comes down and its bar is back; a click picks the road scan.
        Run("wait 30", "ScanCancel");
        StepUntil(() => Object.FindObjectOfType<Scanner>() == null && Equipment.ActionBar.Current != null && !Equipment.ActionBar.IsDisplaying, 200, "laser taken down");
        Assert.Equal(Substate.TOOL_LASER, Equipment.Substate);
        Run("wait 10", "click Road");
        StepUntil(() => Object.FindObjectOfType<Scanner>() != null, 120, "road scanner set up");
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.ROAD, Object.FindObjectOfType<Scanner>().Constraints.ScanType);
    }

    [Fact]
    public void ItemMenuPickGoesToTheDecorateTool()
    {
        NewGame();
        Run("EquipDecorate");
        StepUntil(() => Equipment.Substate == Substate.TOOL_DECORATE && Equipment.Target != null && !Equipment.ActionBar.IsDisplaying, 200, "decorate bar shown");
        Run("click Foliage", "wait 2");
        Assert.Equal(InterfaceState.ITEM_MENU, UserInterface.Instance.InterfaceState);
        Brivenex.UserInterface.ItemMenu.ItemMenu Menu = Object.FindObjectOfType<Brivenex.UserInterface.ItemMenu.ItemMenu>();
        Assert.Equal(Brivenex.Data.DataManager.GetData(Brivenex.Items.ItemType.NATURE).Length, Menu.Selection.ScrollList.Count);
        Assert.Equal(100000, Menu.Preview.Data.Key);

        // Cancel gives the decorate bar back; a confirmed pick arms the tool with the item.
        Run("Cancel", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(Substate.TOOL_DECORATE, Equipment.Substate);
        Run("wait 20", "click Foliage", "wait 2", "Confirm", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(Substate.TOOL_DECORATE_ACTIVE, Equipment.Substate);
        Assert.Equal(100000, Brivenex.Data.DataManager.LatestItem.Key);
        Assert.Null(Object.FindObjectOfType<Brivenex.UserInterface.ItemMenu.ItemMenu>());
    }

    // From the laser bar's design scan into the design screen.
    static Brivenex.City.Design.Design OpenDesign()
    {
        EquipLaser();
        Run("click Design");
        StepUntil(() => Object.FindObjectOfType<Scanner>() != null, 120, "scanner set up");
        Run("wait 30", "ScanConfirm", "wait 5");
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        return Brivenex.City.Design.Design.Instance;
    }

    [Fact]
    public void DesignBarsPickItemsAndPaint()
    {
        Brivenex.City.Design.Design Design = OpenDesign();
        Brivenex.UserInterface.Design Screen = Object.FindObjectOfType<Brivenex.UserInterface.Design>();
        Run("wait 20", "click DesignDecorate", "wait 20", "click Windows", "wait 2");
        Assert.Equal(InterfaceState.ITEM_MENU, UserInterface.Instance.InterfaceState);
        Run("Confirm", "wait 2");
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        Assert.Equal(Substate.DESIGN_DECORATE_ACTIVE, Screen.Substate);
        Assert.Equal(600001, Design.Reticle.Item.Data.Key);

        // Back to the design bar, then paint with the second siding of the list.
        Run("wait 20", "click Back", "wait 20", "click Back", "wait 20", "click DesignPaint", "wait 20", "click Walls", "wait 2");
        Rewired.ReInput.HostPress("NavigateVertical", -1f);
        Run("wait 2", "Confirm", "wait 2");
        Assert.Equal(Substate.DESIGN_PAINT, Screen.Substate);
        Assert.Equal(1100002, Design.Materials.SelectedSiding.Key);
    }

    [Fact]
    public void BlueprintBrowserPlacesThePickWithTheLaser()
    {
        Brivenex.City.Design.Design Design = OpenDesign();
        Run("click Save", "wait 3", "click SaveBlueprint", "wait 3", "click Exit", "wait 90");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        StepUntil(() => Equipment.Substate == Substate.TOOL_LASER && Equipment.Target != null && !Equipment.ActionBar.IsDisplaying, 200, "laser bar back");
        Run("click Blueprint", "wait 2");
        Assert.Equal(InterfaceState.BLUEPRINTS, UserInterface.Instance.InterfaceState);
        Brivenex.UserInterface.Blueprint.Blueprint Browser = Object.FindObjectOfType<Brivenex.UserInterface.Blueprint.Blueprint>();
        Assert.Equal(1, Browser.Selection.ScrollList.Count);
        Assert.Equal("Blueprint", Browser.Preview.Data.Name);
        Run("click Value", "wait 1");
        Assert.Equal(Brivenex.UserInterface.Blueprint.Selection.SortState.ASCENDING_VALUE, Browser.Selection.SortState);

        Run("Confirm", "wait 2");
        Assert.Equal(Substate.TOOL_LASER_BLUEPRINT, Equipment.Substate);
        StepUntil(() => Object.FindObjectOfType<Scanner>() != null, 120, "scanner set up");
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.BLUEPRINT, Object.FindObjectOfType<Scanner>().Constraints.ScanType);
    }
}
