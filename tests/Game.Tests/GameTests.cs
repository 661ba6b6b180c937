using System;
using System.IO;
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
        Assert.True(File.Exists("GameData/ActiveData/GameData.xml"));
        Assert.Equal(InterfaceState.TERRAIN_SETTINGS, UserInterface.Instance.InterfaceState);
        Run("click Generate", "wait 1");
        Assert.Equal(InterfaceState.LOADING_SCREEN, UserInterface.Instance.InterfaceState);
        Assert.Equal("1", Brivenex.Data.DataManager.GameData.Seed);
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 900, "player spawned");
        Player Player = Player.Instance;
        Assert.NotNull(Player.Body);
        StepUntil(() => Player.AllowControl && Player.Grounded, 400, "player grounded after the teleport");
        RaycastHit Hit;
        Vector3 Feet = Player.transform.position;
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
        Assert.Equal(0f, Time.timeScale);
        Run("Menu", "wait 1");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("PAUSE_MENU"));
    }
}
