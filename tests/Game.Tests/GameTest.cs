using System;
using System.IO;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

/// <summary>
/// Base of the tests that start the game as play does: each runs on a fresh engine with the
/// game's scenes registered, in its own temporary working folder (saves and settings go there).
/// </summary>
[Collection("Engine")]
public abstract class GameTest : IDisposable
{
    readonly string Home = Directory.GetCurrentDirectory();
    readonly string Work = Path.Combine(Path.GetTempPath(), "GameTest" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(Work);
        Directory.SetCurrentDirectory(Work);
        EngineHost.Reset();
        Scenes.Register();
    }

    protected static void Run(params string[] Lines)
    {
        foreach (string Line in Lines)
            Assert.True(Host.Command(Line));
    }

    /// <summary>
    /// The terrain collider (layer 8) straight down at (x, z).
    /// </summary>
    protected static bool Down(float x, float z, out RaycastHit Hit)
    {
        return Physics.Raycast(new Vector3(x + 0.01f, 500, z + 0.01f), Vector3.down, out Hit, 1000, 256);
    }

    /// <summary>
    /// Puts the player on the terrain at (x, z) and lets it land.
    /// </summary>
    protected static void StandAt(float x, float z)
    {
        RaycastHit Hit;
        Assert.True(Down(x, z, out Hit));
        Player.Instance.transform.position = Hit.point + Vector3.up * 0.5f;
        EngineHost.Step(30);
        StepUntil(() => Player.Instance.Grounded, 200, "the player lands");
    }

    protected static void StepUntil(Func<bool> Done, int Frames, string What)
    {
        for (int Frame = 0; Frame < Frames && !Done(); Frame++)
            EngineHost.Step(1);
        Assert.True(Done(), What);
    }

    /// <summary>
    /// A new game from the main menu until the player stands on the terrain in the Equipment state;
    /// Loading runs while the loading screen shows.
    /// </summary>
    protected static Player NewGame(Action Loading = null)
    {
        Run("wait 2", "click NewGame", "wait 40", "click Confirm", "wait 2", "click Generate", "wait 1");
        Assert.Equal(InterfaceState.LOADING_SCREEN, UserInterface.Instance.InterfaceState);
        Loading?.Invoke();
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 900, "player spawned");
        StepUntil(() => Player.Instance.AllowControl && Player.Instance.Grounded, 400, "player grounded");
        return Player.Instance;
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        Directory.SetCurrentDirectory(Home);
        try
        {
            Directory.Delete(Work, true);
        }
        catch (IOException)
        {
        }
    }
}
