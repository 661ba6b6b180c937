/*
 * Drives a fresh game through input commands and checks the player's tools: stepping through them
 * with the next and previous actions, the axe felling a terrain tree, the jackhammer from empty
 * hands, the shovel digging and a save loaded after the dig, and the inventory wheel picking a
 * tool. Each test starts from NewGame with empty hands. A tool is checked only after the equip
 * animation has ended, and Equip also waits for control to come back, so the next command is not
 * sent while the player is still locked. Ground measures the terrain height under a point, so a
 * dig can be compared before and after.
 */
using System;
using System.IO;
using System.Linq;
using Brivenex.Equipment;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

public class ItemsTests : GameTest
{
    [Fact]
    public void NextActionSwitchesTools()
    {
        // A new game starts with empty hands, and the first ActionNext gives the laser; the HUD's
        // Equipment component follows with its TOOL_LASER substate.
        Player Player = NewGame();
        Assert.Equal(EquipmentType.EMPTY, Player.Equipment.EquipmentType);
        Run("ActionNext");
        StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(EquipmentType.LASER, Player.Equipment.EquipmentType);
        Assert.Equal("1_Tool_Laser(Clone)", Player.Equipment.Tool.name);
        Assert.Equal(Substate.TOOL_LASER, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().Substate);
        // Each further ActionNext is expected to bring the next tool of this list, checked by the
        // name of its instantiated clone.
        foreach (string Tool in new[] { "2_Tool_Pickaxe", "3_Tool_Decorate" })
        {
            Run("ActionNext");
            StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
            Assert.Equal(Tool + "(Clone)", Player.Equipment.Tool.name);
        }
        // After the switches have settled, exactly one Equipment component is left under the
        // attachment node, so the earlier tools' instances are gone by then.
        Run("wait 40");
        Assert.Single(Player.Equipment.AttachmentNode.GetComponentsInChildren<Brivenex.Equipment.Equipment>());
        // ActionPrevious from the decorate tool steps back one, to the pickaxe, as the HUD
        // substate shows.
        Run("ActionPrevious");
        StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(Substate.TOOL_PICKAXE, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().Substate);
    }

    /// <summary>
    /// Sends one equip action, waits for the animation, checks the resulting type, then waits up to
    /// 100 steps for AllowControl so the caller's next input reaches a player that takes it.
    /// </summary>
    static void Equip(Player Player, string Action, EquipmentType Type)
    {
        Run(Action);
        StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(Type, Player.Equipment.EquipmentType);
        StepUntil(() => Player.AllowControl, 100, "control back");
    }

    [Fact]
    public void AxeFellsATreeTheTerrainSpawned()
    {
        Player Player = NewGame();
        // From empty hands ActionPrevious goes to the axe, while ActionNext goes to the laser.
        Equip(Player, "ActionPrevious", EquipmentType.AXE);
        // The spawned tree nearest the player; the player steps to stand 1.5 before it, as seen
        // along the camera.
        GameObject Tree = UnityEngine.Object.FindObjectsOfType<Brivenex.Items.City>().Where(C => C.Key == 100000).Select(C => C.gameObject)
            .OrderBy(G => Vector3.Distance(G.transform.position, Player.transform.position)).First();
        // The camera's forward is flattened to the ground plane, so the 1.5 offset is horizontal;
        // e.g. a forward of (0, -0.5, 0.866) becomes (0, 0, 1) and the player stands 1.5 back
        // along z from the tree.
        Vector3 Forward = Brivenex.Camera.GameCamera.Instance.transform.forward;
        Forward = new Vector3(Forward.x, 0, Forward.z).normalized;
        // The extra 0.5 up starts the player just above the ground, and the next line waits for it
        // to settle.
        Player.transform.position = Tree.transform.position - Forward * 1.5f + Vector3.up * 0.5f;
        StepUntil(() => Player.Grounded, 200, "player grounded before the tree");
        Brivenex.Items.ItemControl Control = Brivenex.City.CityControl.Instance.ItemControl;
        StepUntil(() => Control.Target == Tree.GetComponent<Brivenex.Items.City>(), 30, "the aimed tree is selected");
        // Once the tree is the target, an object named "Duplicate_" plus the tree's name exists in
        // the scene.
        Assert.NotNull(GameObject.Find("Duplicate_" + Tree.name));
        // The container and its spawn record are read before the swing, because afterwards the
        // tree is inactive and its spawn is the cell checked in the data.
        IGameObjectsScriptsContainer Spawned = Tree.GetComponent<Brivenex.Items.TerrainItem>().Container;
        TerrainEngine.GameObjectClientDatas.ClientGameObjectSpawn Spawn = Spawned.Spawn;
        Run("ActionMain");
        // The swing locks control at once.
        Assert.False(Player.AllowControl);
        // At 24 steps into the swing the tree still stands, and 12 steps later it is gone, so the
        // fell happens inside that window.
        Run("wait 24");
        Assert.True(Tree.activeInHierarchy);
        Run("wait 12");
        // Felled through the TerrainItem: the tree goes back to the terrain's pool and its spawn is
        // cleared from the data.
        Assert.False(Tree.activeInHierarchy);
        // The terrain data holds 0 at the spawn's coordinates once the tree is felled.
        Assert.Equal(0, Spawned.Data.GetByte(Spawn.x, Spawn.y, Spawn.z));
        StepUntil(() => Player.AllowControl, 100, "control back after the swing");
        Assert.Null(Control.Target);
    }

    [Fact]
    public void JackhammerRunsItsStagesFromEmptyHands()
    {
        Player Player = NewGame();
        // ActionLeft from empty hands locks control and brings out the jackhammer without a
        // separate equip step.
        Run("ActionLeft");
        Assert.False(Player.AllowControl);
        StepUntil(() => Player.Equipment.Tool != null && Player.Equipment.Tool.Type == EquipmentType.JACKHAMMER, 60, "jackhammer in hand");
        StepUntil(() => GameObject.Find("JackhammerDust(Clone)") != null, 60, "dust where the jackhammer hits");
        Assert.Contains(DarkTonic.MasterAudio.MasterAudio.Playing, Sound => Sound.Group == "Jackhammer");
        StepUntil(() => Player.AllowControl, 200, "control back");
        // When control returns the hand is empty again and no sound of the Jackhammer group is
        // still playing.
        Assert.Equal(EquipmentType.EMPTY, Player.Equipment.Tool.Type);
        Assert.DoesNotContain(DarkTonic.MasterAudio.MasterAudio.Playing, Sound => Sound.Group == "Jackhammer");
    }

    /// <summary>
    /// Casts straight down from 20 above the point for up to 60, so it finds ground from 20 above
    /// to 40 below; mask 256 is layer 8 only, and the assertion fails the test if nothing is hit.
    /// </summary>
    static float Ground(Vector3 At)
    {
        RaycastHit Hit;
        Assert.True(Physics.Raycast(new Vector3(At.x, At.y + 20, At.z), Vector3.down, out Hit, 60, 256));
        return Hit.point.y;
    }

    /// <summary>
    /// The shovel digs at its cursor; a game saved before the dig and loaded from the pause
    /// menu's Load page in the same process has the ground back (no terrain data of the dug game
    /// reaches the loaded one).
    /// </summary>
    [Fact]
    public void ShovelDigsTheTerrainAtItsCursorAndASaveLoadedAfterHasNoDig()
    {
        Player Player = NewGame();
        // Two ActionPrevious steps go from empty hands to the axe and then to the shovel.
        Equip(Player, "ActionPrevious", EquipmentType.AXE);
        Equip(Player, "ActionPrevious", EquipmentType.SHOVEL);
        // With the shovel the camera target sits 4 above the player, compared to one decimal
        // place.
        Assert.Equal(Player.transform.position.y + 4f, Player.CameraTarget.Point.y, 1);
        // The save is made before the dig, and the second Menu closes the pause menu, so the saved
        // ground is undug.
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
        Run("wait 2", "Menu", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);

        // The cursor is read after two steps so it has moved into place, and its position is fixed
        // in At for all later height checks.
        Brivenex.TerrainEngineExpanded.Modification Cursor = ((ShovelTool)Player.Equipment.Tool).Cursor;
        Run("wait 2");
        Vector3 At = Cursor.transform.position;
        Assert.True(Cursor.HasMoved);
        float Before = Ground(At);
        Run("ActionMain");
        // The dig must lower the ground at At by more than 0.5.
        StepUntil(() => Ground(At) < Before - 0.5f, 300, "the ground at the cursor is lower");
        // The load starts only after the cube modifier has no flush pending.
        StepUntil(() => !Cursor.CubeModifier.IsFlushing(), 300, "the dig is flushed");

        Run("Menu", "wait 1", "click LoadMenu", "click LoadSave", "wait 2");
        Assert.Equal(InterfaceState.LOADING_SCREEN, UserInterface.Instance.InterfaceState);
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player back after the load");
        StepUntil(() => Player.Instance.Grounded, 400, "player grounded");
        // After the load the ground at At is back within 0.05 of its height before the dig.
        Assert.InRange(Ground(At), Before - 0.05f, Before + 0.05f);
    }

    /// <summary>
    /// The camera turned to look down puts the shovel's cursor at the player's feet: the cursor is
    /// invalid there and does not dig; turned back up, the cursor moves off the player and digs.
    /// </summary>
    [Fact]
    public void ShovelDoesNotDigWhereThePlayerStands()
    {
        Player Player = NewGame();
        Equip(Player, "ActionPrevious", EquipmentType.AXE);
        Equip(Player, "ActionPrevious", EquipmentType.SHOVEL);
        Brivenex.TerrainEngineExpanded.Modification Cursor = ((ShovelTool)Player.Equipment.Tool).Cursor;
        // A negative LookVertical pitches the camera down until 80 degrees or more, and the axis
        // is released before the cursor check.
        Rewired.ReInput.HostSetAxis("LookVertical", -1f);
        StepUntil(() => Brivenex.Camera.GameCamera.Instance.Pitch >= 80f, 120, "the camera looks down");
        Rewired.ReInput.HostSetAxis("LookVertical", 0f);
        StepUntil(() => !Cursor.ValidPosition, 60, "the cursor at the player's feet is invalid");
        Vector3 At = Cursor.transform.position;
        float Before = Ground(At);
        // Sixty steps after ActionMain nothing is flushing and the ground is unchanged, so the
        // invalid cursor dug nothing.
        Run("ActionMain", "wait 60");
        Assert.False(Cursor.CubeModifier.IsFlushing());
        Assert.InRange(Ground(At), Before - 0.05f, Before + 0.05f);

        // The opposite axis brings the pitch back to 20 or less, which moves the cursor off the
        // player.
        Rewired.ReInput.HostSetAxis("LookVertical", 1f);
        StepUntil(() => Brivenex.Camera.GameCamera.Instance.Pitch <= 20f, 120, "the camera looks ahead");
        Rewired.ReInput.HostSetAxis("LookVertical", 0f);
        StepUntil(() => Cursor.ValidPosition, 60, "the cursor off the player is valid");
        Run("wait 2");
        At = Cursor.transform.position;
        Before = Ground(At);
        Run("ActionMain");
        StepUntil(() => Ground(At) < Before - 0.5f, 300, "the ground at the cursor is lower");
    }

    [Fact]
    public void InventoryWheelEquipsTheAimedTool()
    {
        Player Player = NewGame();
        // With the mouse as controller, the pointer sits 100 right of the screen centre and 100
        // below it, since screen y grows upward.
        Rewired.ReInput.HostSetController(Rewired.ControllerType.Mouse);
        Input.HostSetMousePosition(new Vector3(Screen.width / 2 + 100, Screen.height / 2 - 100, 0));
        // Holding ActionMain opens the wheel, which pauses the game with a time scale of 0.
        Rewired.ReInput.HostSetAxis("ActionMain", 1f);
        Run("wait 2");
        Assert.Equal(InterfaceState.INVENTORY, UserInterface.Instance.InterfaceState);
        Assert.Equal(0f, Time.timeScale);
        Run("wait 20");
        Brivenex.UserInterface.Inventory Wheel = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Inventory>();
        // The aimed direction selects the hammer, and its toggle shows state 1.
        Assert.Equal(EquipmentType.HAMMER, Wheel.EquipmentType);
        Assert.Equal(1, Wheel.Toggle_Hammer.StateNum);
        // Releasing ActionMain closes the wheel, restores the time scale to 1 and equips the aimed
        // hammer.
        Rewired.ReInput.HostSetAxis("ActionMain", 0f);
        Run("wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(1f, Time.timeScale);
        StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal("4_Tool_Hammer(Clone)", Player.Equipment.Tool.name);
    }
}
