using System;
using System.IO;
using Brivenex.Equipment;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

[Collection("Engine")]
public class ItemsTests : IDisposable
{
    readonly string Home = Directory.GetCurrentDirectory();
    readonly string Work = Path.Combine(Path.GetTempPath(), "ItemsTests" + Guid.NewGuid().ToString("N"));

    public ItemsTests()
    {
        Directory.CreateDirectory(Work);
        Directory.SetCurrentDirectory(Work);
        EngineHost.Reset();
        Scenes.Register();
    }

    static void Run(params string[] Lines)
    {
        foreach (string Line in Lines)
            Assert.True(Host.Command(Line));
    }

    static void StepUntil(Func<bool> Done, int Frames, string What)
    {
        for (int Frame = 0; Frame < Frames && !Done(); Frame++)
            EngineHost.Step(1);
        Assert.True(Done(), What);
    }

    static Player NewGame()
    {
        Run("wait 2", "click NewGame", "wait 40", "click Confirm", "wait 2", "click Generate", "wait 1");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 900, "player spawned");
        StepUntil(() => Player.Instance.AllowControl && Player.Instance.Grounded, 400, "player grounded");
        return Player.Instance;
    }

    [Fact]
    public void NextActionSwitchesTools()
    {
        Player Player = NewGame();
        Assert.Equal(EquipmentType.EMPTY, Player.Equipment.EquipmentType);
        Run("ActionNext");
        StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(EquipmentType.LASER, Player.Equipment.EquipmentType);
        Assert.Equal("1_Tool_Laser(Clone)", Player.Equipment.Tool.name);
        Assert.Equal(Substate.TOOL_LASER, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().Substate);
        foreach (string Tool in new[] { "2_Tool_Pickaxe", "3_Tool_Decorate" })
        {
            Run("ActionNext");
            StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
            Assert.Equal(Tool + "(Clone)", Player.Equipment.Tool.name);
        }
        Run("wait 40");
        Assert.Single(Player.Equipment.AttachmentNode.GetComponentsInChildren<Brivenex.Equipment.Equipment>());
        Run("ActionPrevious");
        StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(Substate.TOOL_PICKAXE, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().Substate);
    }

    public void Dispose()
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
