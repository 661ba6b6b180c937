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
}
