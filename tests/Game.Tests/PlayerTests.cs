/*
 * Checks the player in a new game: walking on motion axes, the loading screen until the player
 * stands, the minimap and its zoom, the wardrobe redressing the player, the trailer summoned,
 * reached, entered and left, and climbing a wall. StartClimbing builds a wall as a box collider on
 * layer 29 in front of the player, walks into it and presses the action button; the climbing tests
 * read MotionState, which is 2 while clinging and 0 once off the wall. FindDeep looks for a named
 * transform below a root, inactive ones included.
 */
using System;
using System.IO;
using Brivenex.Customization;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

public class PlayerTests : GameTest
{
    [Fact]
    public void MotionAxesWalkThePlayerOverTheTerrain()
    {
        Player Player = NewGame();
        Vector3 Start = Player.transform.position;
        // The distance counter is read before moving, so the check at the end shows it grew from
        // this walk.
        double Travelled = Player.DistanceTravelled;
        Rewired.ReInput.HostSetAxis("MovementZ", 1f);
        Run("wait 60");
        Rewired.ReInput.HostSetAxis("MovementZ", 0f);
        // The 30 steps after the axis is released let the player come to rest before the grounded
        // check.
        Run("wait 30");
        Vector3 Moved = Player.transform.position - Start;
        // Only the horizontal part of the move is checked, between 1 and 20, so terrain slope does
        // not count.
        Assert.InRange(new Vector2(Moved.x, Moved.z).magnitude, 1f, 20f);
        Assert.True(Player.Grounded);
        Assert.True(Player.DistanceTravelled > Travelled);
    }

    [Fact]
    public void LoadingScreenShowsATipAndASpinningPreviewUntilThePlayerStands()
    {
        // The checks inside the callback find the loading screen, which no longer exists once
        // NewGame has returned.
        NewGame(() =>
        {
            GameObject Screen = GameObject.Find("LOADING_SCREEN");
            Assert.StartsWith("Tip:", Screen.transform.Find("Tips").GetComponent<SpriteText>().Text);
            Transform Rotator = Screen.transform.Find("Rotator");
            // The preview holds one child on layer 5, and its rotator turns over 10 steps.
            Assert.Equal(1, Rotator.childCount);
            Assert.Equal(5, Rotator.GetChild(0).gameObject.layer);
            Quaternion Before = Rotator.localRotation;
            Run("wait 10");
            Assert.NotEqual(Before, Rotator.localRotation);
            // The UI camera is off while loading and back on after it.
            Assert.False(UserInterface.Instance.UICamera.gameObject.activeSelf);
        });
        Assert.Null(GameObject.Find("LOADING_SCREEN"));
        Assert.True(UserInterface.Instance.UICamera.gameObject.activeSelf);
    }

    [Fact]
    public void MinimapDrawsTheBiomesAroundThePlayerAndZooms()
    {
        NewGame();
        Run("wait 2");
        var Map = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Minimap.Minimap>();
        Assert.Equal("", Map.ErrorMessage);
        Texture2D Texture = Map.PreviewTexture;
        Assert.Same(Texture, Map.RawImage.texture);
        // The preview texture is 100 pixels wide; its centre pixel (50, 50) differs from the
        // corner pixel, so more than one biome colour is drawn.
        Assert.Equal(100, Texture.width);
        Color Centre = Texture.GetPixel(50, 50);
        Assert.NotEqual(Centre, Texture.GetPixel(0, 0));
        Run("click ZoomIn", "wait 1");
        // After ZoomIn the scale is 20 and UpdateDistance is scale times 100 over 63, about
        // 31.746.
        Assert.Equal(20f, Map.Scale);
        Assert.Equal(20f * 100 / 63f, Map.UpdateDistance, 3);
        Run("click ZoomOut", "click ZoomOut", "wait 1");
        // Two ZoomOut clicks from 20 give 30.
        Assert.Equal(30f, Map.Scale);
    }

    [Fact]
    public void WardrobeListsTheClothesAndRedressesThePlayer()
    {
        Player Player = NewGame();
        Player.Wardrobe(true);
        UserInterface.Instance.SetState(InterfaceState.WARDROBE, false);
        Run("wait 2");
        var Selection = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Wardrobe.Selection.Selection>();
        // The list has one row for each entry of the character spawner's data.
        Assert.Equal(CharacterSpawner.Instance.GetData().Length, Selection.ScrollList.Count);
        // Overalls must not be the first row, so at least one press is needed; each
        // NavigateVertical press at -1 is expected to move the selection down one row.
        int Overalls = Selection.Items.FindIndex(Row => Row.Data.Name == "Overalls");
        Assert.True(Overalls > 0);
        for (int Step = 0; Step < Overalls; Step++)
        {
            Rewired.ReInput.HostPress("NavigateVertical", -1f);
            Run("wait 2");
        }
        Assert.Equal(Overalls, Selection.ListIndex);
        // Before the choice is confirmed, the data manager's sheet already has Body 1.
        Assert.Equal(1, Brivenex.Data.DataManager.CharacterSheet.Body);
        Transform Preview = GameObject.Find("WARDROBE").transform.Find("Preview/Rotator");
        // The wardrobe preview's model is on layer 30.
        Assert.Equal(30, Preview.GetChild(0).gameObject.layer);
        Transform OldBody = Player.Body;
        Run("Confirm", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Null(GameObject.Find("WARDROBE"));
        // Assert.True with == is used because Unity's overloaded equality reports a destroyed
        // object as null, while the C# reference itself is not null.
        Assert.True(OldBody == null);
        Assert.Equal(1, Player.CharacterSheet.Body);
        // Once confirmed, the new body holds an Overalls part and no Clothes part.
        Assert.NotNull(FindDeep(Player.Body, "Overalls"));
        Assert.Null(FindDeep(Player.Body, "Clothes"));
    }

    [Fact]
    public void TrailerIsSummonedReachedByTeleportEnteredAtItsDoorAndLeft()
    {
        Player Player = NewGame();
        var Hud = UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>();
        Hud.Summon_Trailer();
        StepUntil(() => Brivenex.City.CityControl.Instance.Vehicles.Trailer != null, 5, "trailer created");
        Brivenex.Trailer.Trailer Trailer = Brivenex.City.CityControl.Instance.Vehicles.Trailer;
        // The trailer's body stays hidden while it spawns and appears when it arrives, 8 to 12
        // away horizontally.
        Assert.False(Trailer.Body.activeSelf);
        StepUntil(() => !Trailer.Spawning, 400, "trailer arrived");
        Assert.True(Trailer.Body.activeSelf);
        Vector3 Ahead = Trailer.transform.position - Player.transform.position;
        Assert.InRange(new Vector2(Ahead.x, Ahead.z).magnitude, 8f, 12f);

        // Teleporting locks control until the player arrives within 4 of the exterior entry point.
        Hud.TeleportTo_Trailer();
        Run("wait 2");
        Assert.False(Player.AllowControl);
        StepUntil(() => Player.AllowControl, 300, "teleport done");
        Assert.InRange(Vector3.Distance(Player.transform.position, Trailer.PointExterior_Entry.position), 0f, 4f);
        StepUntil(() => Player.InteractionPoint != null, 60, "door interaction point in reach");

        // ActionActive at the door puts the player inside, parented to the interior entry point,
        // with no control, and saving is blocked.
        Run("ActionActive");
        StepUntil(() => Trailer.State == Brivenex.Trailer.State.ENTRY, 400, "inside the trailer");
        Assert.Equal(InterfaceState.TRAILER, UserInterface.Instance.InterfaceState);
        Assert.Same(Trailer.PointInterior_Entry, Player.transform.parent);
        Assert.Same(Player.transform, Player.Body.parent);
        Assert.False(Player.AllowControl);
        Assert.False(Brivenex.GameManager.Instance.CanSave());

        // Leaving is done by setting the trailer state to NONE directly, which gives back control,
        // the character controller and saving.
        Trailer.SetState(Brivenex.Trailer.State.NONE);
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT && Player.AllowControl, 300, "out of the trailer");
        Assert.InRange(Vector3.Distance(Player.transform.position, Trailer.PointExterior_Exit.position), 0f, 0.5f);
        Assert.True(Player.CharacterController.enabled);
        Assert.Same(Player.transform, Player.Body.parent);
        Assert.True(Brivenex.GameManager.Instance.CanSave());
    }

    [Fact]
    public void ActionAgainstAWallClimbsItAndOverTheLedge()
    {
        // For a 2.2 wall StartClimbing puts the collider's centre 0.6 above the feet with a half
        // height of 1.6, so its top is 2.2 above the feet.
        Player Player = StartClimbing(2.2f);
        float Top = Player.transform.position.y - 0.1f + 2.2f;
        StepUntil(() => Player.transform.position.y > Top - 0.3f && Player.MotionState == 0, 300, "climbed over the ledge");
        Rewired.ReInput.HostSetAxis("MovementZ", 0f);
        Run("wait 60");
        Assert.InRange(Player.transform.position.y, Top - 0.1f, Top + 0.2f);
        Assert.True(Player.Grounded);
    }

    [Fact]
    public void ActionWhileClimbingJumpsOffTheWall()
    {
        Player Player = StartClimbing(6f);
        Run("wait 20");
        Rewired.ReInput.HostSetAxis("MovementZ", 0f);
        Run("wait 10");
        Vector3 OnWall = Player.transform.position;
        // With the stick let go the player hangs still on the wall.
        Run("wait 30");
        // MotionState 2 and a height within 0.05 of OnWall show the player clinging and not
        // sliding.
        Assert.Equal(2, Player.MotionState);
        Assert.InRange(Player.transform.position.y, OnWall.y - 0.05f, OnWall.y + 0.05f);
        // The action button while clinging drops MotionState to 0 and lets the player fall to the
        // ground, more than 0.5 below.
        Run("ActionActive", "wait 2");
        Assert.Equal(0, Player.MotionState);
        Assert.False(Player.Grounded);
        StepUntil(() => Player.Grounded, 200, "landed");
        Assert.True(Player.transform.position.y < OnWall.y - 0.5f);
    }

    /// <summary>
    /// A wall of the given height on the structure layer right in front of the player, walked
    /// into, then the action button: the player clings to it.
    /// </summary>
    static Player StartClimbing(float Height)
    {
        // The wall is centred 1.6 ahead and is 2 deep, so its near face is 0.6 ahead; for Height 6
        // the centre is 2.5 above the feet and the box, 7 tall, reaches from 1 below the feet to 6
        // above them.
        Player Player = NewGame();
        Vector3 Forward = Player.transform.forward;
        Vector3 Feet = Player.transform.position;
        GameObject Wall = new GameObject("Wall");
        Wall.layer = 29;
        Wall.transform.position = Feet + Forward * 1.6f + Vector3.up * (Height - 1f) / 2f;
        Wall.transform.rotation = Quaternion.LookRotation(Forward);
        Wall.AddComponent<BoxCollider>().size = new Vector3(4f, Height + 1f, 2f);
        Rewired.ReInput.HostSetAxis("MovementZ", 1f);
        Run("wait 40");
        // The controller must report a side collision before the action is pressed; otherwise
        // there is no wall to cling to.
        Assert.True((Player.CharacterController.collisionFlags & CollisionFlags.Sides) != 0);
        Run("ActionActive");
        Assert.Equal(2, Player.MotionState);
        return Player;
    }

    /// <summary>
    /// GetComponentsInChildren with true includes inactive objects and the root itself; the first
    /// transform with a matching name is returned, or null if there is none.
    /// </summary>
    static Transform FindDeep(Transform Root, string Name)
    {
        foreach (Transform Child in Root.GetComponentsInChildren<Transform>(true))
            if (Child.name == Name)
                return Child;
        return null;
    }
}
