/*
 * Runs the whole game through Host.Command lines (waits, clicks by name and the Menu action) and
 * checks the interface state, the active scene, the saved profile and the player after each step.
 * Each test starts from the fresh engine and temporary working folder that the GameTest base sets
 * up. NewGame brings the later tests to the Equipment state before they open the pause menu.
 */
using System;
using System.IO;
using System.Linq;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

public class GameTests : GameTest
{
    /// <summary>
    /// Start, main menu, new game, the town named on the keyboard, terrain settings, loading,
    /// until the player stands on the terrain in the Equipment state.
    /// </summary>
    [Fact]
    public void NewGameStandsThePlayerOnTheTerrain()
    {
        Run("wait 2");
        Assert.Equal(GameScene.Menu, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(InterfaceState.MAIN_MENU, UserInterface.Instance.InterfaceState);
        Run("click NewGame", "wait 40");
        Assert.Equal(InterfaceState.KEYBOARD, UserInterface.Instance.InterfaceState);
        Run("click Confirm", "wait 2");
        Assert.Equal(GameScene.Game, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("New Town", Brivenex.Data.DataManager.GameData.ProfileName);
        // The relative path resolves inside the test's temporary working folder, so confirming the
        // town writes its save there.
        Assert.True(File.Exists("GameData/ActiveData/GameData.xml"));
        Assert.Equal(InterfaceState.TERRAIN_SETTINGS, UserInterface.Instance.InterfaceState);
        Run("click Generate", "wait 1");
        Assert.Equal(InterfaceState.LOADING_SCREEN, UserInterface.Instance.InterfaceState);
        // The seed is "1" even though the test never enters one.
        Assert.Equal("1", Brivenex.Data.DataManager.GameData.Seed);
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 900, "player spawned");
        Player Player = Player.Instance;
        Assert.NotNull(Player.Body);
        StepUntil(() => Player.AllowControl && Player.Grounded, 400, "player grounded after the teleport");
        RaycastHit Hit;
        Vector3 Feet = Player.transform.position;
        // Casts from 2 above the feet, down at most 10 units, against mask 256 (layer 8, the
        // terrain collider). Feet between 0.1 below and 0.2 above the hit mean the player stands
        // on the surface.
        Assert.True(Physics.Raycast(Feet + Vector3.up * 2, Vector3.down, out Hit, 10, 256));
        Assert.InRange(Feet.y - Hit.point.y, -0.1f, 0.2f);
        Assert.Null(GameObject.Find("GroundAligners"));
    }

    [Fact]
    public void MenuActionOpensAndClosesThePauseMenu()
    {
        NewGame();
        Run("Menu", "wait 1");
        Assert.Equal(InterfaceState.PAUSE_MENU, UserInterface.Instance.InterfaceState);
        // Pausing stops time with a timeScale of 0. The second Menu restores 1 and removes the
        // object named PAUSE_MENU.
        Assert.Equal(0f, Time.timeScale);
        Run("Menu", "wait 1");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("PAUSE_MENU"));
    }

    /// <summary>
    /// The pause menu's tabs switch pages when clicked; the Jobs page's toggles sort its list by
    /// reward (a second click flips the direction) and by title.
    /// </summary>
    [Fact]
    public void PauseMenuTabsSwitchPagesAndTheJobsSort()
    {
        NewGame();
        Run("Menu", "wait 1", "click JobsTab", "wait 1");
        Brivenex.UserInterface.PauseMenu.PauseMenu Menu = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.PauseMenu.PauseMenu>();
        // MenuIndex 1 is the Jobs page, 2 the Map page and 0 the General page, as the later clicks
        // check.
        Assert.Equal(1, Menu.MenuIndex);
        var Jobs = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.PauseMenu.Jobs.Selection.Selection>();
        Assert.Equal(3, Jobs.Items.Count);
        Run("click SortReward", "wait 1");
        // The first SortReward orders the three jobs' funds ascending, and the scroll list's first
        // row is the same object as the first sorted item.
        Assert.Equal(new[] { 50, 100, 500 }, Jobs.Items.Select(I => I.Data.Reward_Funds));
        Assert.Equal(Jobs.Items[0].gameObject, Jobs.ScrollList.GetItem(0).gameObject);
        Assert.All(Jobs.Items, I => Assert.True(I != null, "the sorted rows stay"));
        Run("click SortReward", "wait 1");
        Assert.Equal(new[] { 500, 100, 50 }, Jobs.Items.Select(I => I.Data.Reward_Funds));
        Run("click SortTitle", "wait 1");
        string[] Titles = Jobs.Items.Select(I => I.text_Title.Content.text).ToArray();
        Assert.DoesNotContain("ERROR", Titles);
        Assert.Equal(Titles.OrderBy(T => T, StringComparer.CurrentCulture), Titles);
        // The title order differs from the descending reward order, so the sort key really
        // changed.
        Assert.NotEqual(new[] { 500, 100, 50 }, Jobs.Items.Select(I => I.Data.Reward_Funds));
        Run("click MapTab", "wait 1");
        Assert.Equal(2, Menu.MenuIndex);
        Assert.False(Jobs.gameObject.activeInHierarchy);
        Run("click GeneralTab", "wait 1");
        Assert.Equal(0, Menu.MenuIndex);
    }
}
