using System.IO;
using Brivenex.Equipment;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

public class TerrainLoadTests : GameTest
{
    static float Ground(Vector3 At)
    {
        RaycastHit Hit;
        Assert.True(Physics.Raycast(new Vector3(At.x, At.y + 20, At.z), Vector3.down, out Hit, 60, 256));
        return Hit.point.y;
    }

    static void Equip(Player Player, string Action, EquipmentType Type)
    {
        Run(Action);
        StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(Type, Player.Equipment.EquipmentType);
        StepUntil(() => Player.AllowControl, 100, "control back");
    }

    [Fact]
    public void LoadingASaveFromThePauseMenuDropsALaterDig()
    {
        Player Player = NewGame();
        Equip(Player, "ActionPrevious", EquipmentType.AXE);
        Equip(Player, "ActionPrevious", EquipmentType.SHOVEL);
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
        Run("wait 2", "Menu", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);

        Brivenex.TerrainEngineExpanded.Modification Cursor = ((ShovelTool)Player.Equipment.Tool).Cursor;
        Run("wait 2");
        Vector3 At = Cursor.transform.position;
        float Before = Ground(At);
        Run("ActionMain");
        StepUntil(() => Ground(At) < Before - 0.5f, 300, "the ground at the cursor is lower");
        StepUntil(() => !Cursor.CubeModifier.IsFlushing(), 300, "the dig is flushed");

        Run("Menu", "wait 1", "click LoadMenu", "click LoadSave", "wait 2");
        Assert.Equal(InterfaceState.LOADING_SCREEN, UserInterface.Instance.InterfaceState);
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player back after the load");
        StepUntil(() => Player.Instance.Grounded, 400, "player grounded");
        Assert.InRange(Ground(At), Before - 0.05f, Before + 0.05f);
    }
}
