/*
 * Drives the game the way a player would and checks which screen it lands on. Run feeds it action
 * names, "click" targets and "wait" frame counts, and StepUntil polls a condition for a bounded
 * number of frames, failing with the given message. The tests read the current screen from
 * UserInterface.Instance.InterfaceState and the tool state from Equipment.Substate. EquipLaser and
 * OpenDesign chain together, so design-screen tests begin from the laser bar. Type and Typed drive
 * the on-screen keyboard and are also called from SteamTests.
 */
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
    /// <summary>
    /// Looked up again on every access rather than cached, so after a new game replaces the scene's
    /// objects it finds the current Equipment.
    /// </summary>
    static Equipment Equipment => Object.FindObjectOfType<Equipment>();

    // Equips the laser with ActionNext and waits for its bar.
    static void EquipLaser(bool Start = true)
    {
        // Passing false lets a test that has already generated its own town reuse it, as
        // OpenDesign(false) does in the keyboard test.
        if (Start)
            NewGame();
        Run("ActionNext");
        // All three conditions must hold: a bar is current, it belongs to the laser, and it has a
        // highlighted target. The bound is 200 frames.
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
        // Confirming with Design highlighted switches the substate at once, but the Scanner object
        // only appears some frames later, hence the StepUntil.
        Run("ActionPrimary");
        Assert.Equal(Substate.TOOL_LASER_DESIGN, Equipment.Substate);
        StepUntil(() => Object.FindObjectOfType<Scanner>() != null, 120, "scanner set up");
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.DESIGN, Object.FindObjectOfType<Scanner>().Constraints.ScanType);

        // Cancelled, the laser comes down and its bar is back; a click picks the road scan.
        Run("wait 30", "ScanCancel");
        // Waits until the scanner is gone and the bar is current and no longer displaying. Other
        // tests wait for the same "not displaying" condition before clicking bar items.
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
        // The Foliage menu lists one row per NATURE item from DataManager, and its preview opens
        // on the item with key 100000.
        Assert.Equal(Brivenex.Data.DataManager.GetData(Brivenex.Items.ItemType.NATURE).Length, Menu.Selection.ScrollList.Count);
        Assert.Equal(100000, Menu.Preview.Data.Key);

        // Cancel gives the decorate bar back; a confirmed pick arms the tool with the item.
        Run("Cancel", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(Substate.TOOL_DECORATE, Equipment.Substate);
        // After Cancel the bar is clicked again. Confirm takes the previewed item, so LatestItem
        // carries the same key the preview showed above.
        Run("wait 20", "click Foliage", "wait 2", "Confirm", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(Substate.TOOL_DECORATE_ACTIVE, Equipment.Substate);
        Assert.Equal(100000, Brivenex.Data.DataManager.LatestItem.Key);
        // Null, not just hidden: the confirmed pick removes the menu object from the scene.
        Assert.Null(Object.FindObjectOfType<Brivenex.UserInterface.ItemMenu.ItemMenu>());
    }

    // From the laser bar's design scan into the design screen.
    static Brivenex.City.Design.Design OpenDesign(bool Start = true)
    {
        // Starts from the laser bar, clicks its Design item, and confirms the scan once the
        // Scanner exists. The result is the DESIGN screen and its singleton Design.
        EquipLaser(Start);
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
        // DesignDecorate opens the decorate bar and Windows its item menu. Confirm takes the
        // preview's item, so the reticle holds key 600001 in DESIGN_DECORATE_ACTIVE.
        Run("wait 20", "click DesignDecorate", "wait 20", "click Windows", "wait 2");
        Assert.Equal(InterfaceState.ITEM_MENU, UserInterface.Instance.InterfaceState);
        Run("Confirm", "wait 2");
        Assert.Equal(InterfaceState.DESIGN, UserInterface.Instance.InterfaceState);
        Assert.Equal(Substate.DESIGN_DECORATE_ACTIVE, Screen.Substate);
        Assert.Equal(600001, Design.Reticle.Item.Data.Key);

        // Back to the design bar, then paint with the second siding of the list.
        Run("wait 20", "click Back", "wait 20", "click Back", "wait 20", "click DesignPaint", "wait 20", "click Walls", "wait 2");
        // A negative vertical axis press moves the Walls menu's selection one row down before
        // Confirm.
        Rewired.ReInput.HostPress("NavigateVertical", -1f);
        Run("wait 2", "Confirm", "wait 2");
        Assert.Equal(Substate.DESIGN_PAINT, Screen.Substate);
        Assert.Equal(1100002, Design.Materials.SelectedSiding.Key);
    }

    [Fact]
    public void BlueprintBrowserPlacesThePickWithTheLaser()
    {
        Brivenex.City.Design.Design Design = OpenDesign();
        // Saves the design as a blueprint and exits. The 90 frames let the laser bar come back
        // before it is clicked.
        Run("click Save", "wait 3", "click SaveBlueprint", "wait 3", "click Exit", "wait 90");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        StepUntil(() => Equipment.Substate == Substate.TOOL_LASER && Equipment.Target != null && !Equipment.ActionBar.IsDisplaying, 200, "laser bar back");
        Run("click Blueprint", "wait 2");
        Assert.Equal(InterfaceState.BLUEPRINTS, UserInterface.Instance.InterfaceState);
        Brivenex.UserInterface.Blueprint.Blueprint Browser = Object.FindObjectOfType<Brivenex.UserInterface.Blueprint.Blueprint>();
        // In a fresh game only the blueprint just saved is listed, so the list has exactly one
        // row.
        Assert.Equal(1, Browser.Selection.ScrollList.Count);
        Assert.Equal("Blueprint", Browser.Preview.Data.Name);
        Run("click Value", "wait 1");
        Assert.Equal(Brivenex.UserInterface.Blueprint.Selection.SortState.ASCENDING_VALUE, Browser.Selection.SortState);

        // With the single row selected, Confirm puts the laser into its blueprint substate and
        // sets up a BLUEPRINT scanner.
        Run("Confirm", "wait 2");
        Assert.Equal(Substate.TOOL_LASER_BLUEPRINT, Equipment.Substate);
        StepUntil(() => Object.FindObjectOfType<Scanner>() != null, 120, "scanner set up");
        Assert.Equal(Brivenex.Equipment.Scanner.ScanType.BLUEPRINT, Object.FindObjectOfType<Scanner>().Constraints.ScanType);
    }

    [Fact]
    public void TrailerScreenOpensTheBuildTeamAndTheWardrobe()
    {
        Player Player = NewGame();
        Run("EquipTrailer");
        StepUntil(() => Equipment.Substate == Substate.TOOL_TRAILER && Equipment.Target != null && !Equipment.ActionBar.IsDisplaying, 200, "trailer bar shown");
        // Before any trailer has been summoned, the bar's Teleport item cannot be selected.
        Assert.False(Object.FindObjectOfType<Brivenex.UserInterface.TrailerCheck>().listItem_Teleport.Selectable());
        Run("click Summon");
        // The trailer counts as arrived once it exists and has stopped spawning. The bound is 400
        // frames.
        StepUntil(() => Brivenex.City.CityControl.Instance.Vehicles.Trailer != null && !Brivenex.City.CityControl.Instance.Vehicles.Trailer.Spawning, 400, "trailer arrived");
        Brivenex.Trailer.Trailer Trailer = Brivenex.City.CityControl.Instance.Vehicles.Trailer;
        // The bar is shown again, so the teleport item checks for the trailer anew.
        Run("EquipEmpty");
        StepUntil(() => Equipment.Substate == Substate.EMPTY && !Equipment.ActionBar.IsDisplaying, 200, "tool put away");
        Run("EquipTrailer");
        StepUntil(() => Equipment.Substate == Substate.TOOL_TRAILER && !Equipment.ActionBar.IsDisplaying, 200, "trailer bar again");
        Run("click Teleport");
        // Teleport leaves the player at the door, with control back and an interaction point set;
        // ActionActive then goes in.
        StepUntil(() => Player.AllowControl && Player.InteractionPoint != null, 400, "at the trailer's door");
        Run("ActionActive");
        StepUntil(() => Trailer.State == Brivenex.Trailer.State.ENTRY && !Trailer.IsAnimating, 400, "inside the trailer");

        // The build team: its builders, one customised through the wardrobe, then back.
        Run("click BuildTeam", "wait 2");
        Assert.Equal(InterfaceState.BUILDTEAM, UserInterface.Instance.InterfaceState);
        Assert.Equal(Brivenex.Trailer.State.BUILD_TEAM, Trailer.State);
        Brivenex.UserInterface.BuildTeam.BuildTeam Team = Object.FindObjectOfType<Brivenex.UserInterface.BuildTeam.BuildTeam>();
        // One row per builder in the construction build team's data.
        Assert.Equal(Brivenex.City.CityControl.Instance.Construction.BuildTeam.GetData().Count(), Team.Selection.ScrollList.Count);
        Run("click Customize", "wait 2");
        Assert.Equal(InterfaceState.WARDROBE, UserInterface.Instance.InterfaceState);
        // Customize opens the wardrobe over the build team and hides the team's menu container.
        // Confirm brings it back with a preview object and the first builder's character sheet.
        Assert.False(Team.MenuContainer.activeSelf);
        Run("Confirm", "wait 2");
        Assert.Equal(InterfaceState.BUILDTEAM, UserInterface.Instance.InterfaceState);
        Assert.True(Team.MenuContainer.activeSelf);
        Assert.NotNull(Team.Preview.PreviewObject);
        Assert.NotNull(Team.Selection.Items[0].Data.CharacterSheet);
        // Cancel leaves the build team for the trailer screen, and the trailer returns to its
        // ENTRY state.
        Run("Cancel", "wait 2");
        Assert.Equal(InterfaceState.TRAILER, UserInterface.Instance.InterfaceState);
        Assert.Equal(Brivenex.Trailer.State.ENTRY, Trailer.State);

        // The wardrobe's pieces, named and priced so that its sorts show: the Value toggle sorts by
        // price, Alphabetical by name, and a filter tab shows one kind.
        Brivenex.Customization.Container Pieces = Brivenex.Customization.CharacterSpawner.Instance.Container;
        (Pieces.Hats[0].Name, Pieces.Hats[0].Cost, Pieces.Heads[0].Name, Pieces.Heads[0].Cost) = ("Cap", 30, "Bob", 10);
        (Pieces.Clothes[0].Name, Pieces.Clothes[0].Cost, Pieces.Belts[0].Name, Pieces.Belts[0].Cost) = ("Apron", 20, "Dark belt", 40);
        // The wardrobe redresses the player; then out of the trailer.
        Run("click Wardrobe", "wait 2");
        Assert.Equal(InterfaceState.WARDROBE, UserInterface.Instance.InterfaceState);
        Brivenex.UserInterface.Wardrobe.Selection.Selection Rows = Object.FindObjectOfType<Brivenex.UserInterface.Wardrobe.Wardrobe>().Selection;
        Run("click Value", "wait 1");
        // Value sorts ascending by price. Dropping zero values leaves only the four pieces priced
        // above: Bob 10, Apron 20, Cap 30, Dark belt 40. Any other positive price would break the
        // sequence.
        Assert.Equal(new[] { 10, 20, 30, 40 }, Rows.Items.Select(I => I.Data.Value).Where(V => V > 0));
        Run("click Alphabetical", "wait 1");
        // Null names become "" so they can be compared. The rows must already equal their own copy
        // sorted under the current culture.
        string[] Names = Rows.Items.Select(I => I.Data.Name ?? "").ToArray();
        Assert.Equal(Names.OrderBy(N => N, System.StringComparer.CurrentCulture), Names);
        Run("click Heads", "wait 1");
        Assert.Equal(Pieces.Heads.Count, Rows.ScrollList.Count);
        // Checks the rows the scroll list holds on the Heads tab, not the Items list.
        Assert.Contains(Enumerable.Range(0, Rows.ScrollList.Count), i => Rows.ScrollList.GetItem(i).GetComponent<Brivenex.UserInterface.Wardrobe.Selection.Item>().Data.Name == "Bob");
        Assert.Equal(Brivenex.Trailer.State.WARDROBE, Trailer.State);
        // The Transform is kept from before Confirm. Redressing replaces the body, and Unity's
        // overloaded == makes a destroyed object compare equal to null, which Assert.Null would
        // not see.
        Transform Body = Player.Body;
        Run("Confirm", "wait 2");
        Assert.Equal(InterfaceState.TRAILER, UserInterface.Instance.InterfaceState);
        Assert.True(Body == null);
        Run("click Leave");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT && Player.AllowControl, 400, "out of the trailer");
    }

    [Fact]
    public void OptionsOpenFromTheMainMenuAndThePauseMenu()
    {
        // No NewGame yet: the test starts on the main menu.
        Run("wait 2", "click Options", "wait 2");
        Assert.Equal(InterfaceState.OPTIONS, UserInterface.Instance.InterfaceState);
        Run("Cancel", "wait 2");
        Assert.Equal(InterfaceState.MAIN_MENU, UserInterface.Instance.InterfaceState);

        // In play the minimap hears the options close: its zoom goes back.
        NewGame();
        Brivenex.UserInterface.Minimap.Minimap Map = Object.FindObjectOfType<Brivenex.UserInterface.Minimap.Minimap>();
        Run("click ZoomIn", "wait 1");
        // ZoomIn moves the scale off 25. Closing the options from the pause menu puts it back to
        // 25.
        Assert.NotEqual(25, Map.Scale);
        Run("Menu", "wait 2", "click Options", "wait 2");
        Assert.Equal(InterfaceState.OPTIONS, UserInterface.Instance.InterfaceState);
        Run("Cancel", "wait 2");
        Assert.Equal(InterfaceState.PAUSE_MENU, UserInterface.Instance.InterfaceState);
        Assert.Equal(25, Map.Scale);
    }

    /// <summary>
    /// An options row of each kind: on the Video page a selection stepped left, a toggle and a
    /// slider; the General page's minimap toggle, which the minimap shows when the options close;
    /// the Audio page's music slider, heard at once; filtering past the last page stays on it.
    /// After a restart the options show what was chosen, and Reset gives the camera values back.
    /// </summary>
    [Fact]
    public void OptionsRowsOfEachKindAreKeptAfterARestart()
    {
        // A fresh process reads the settings of its working folder.
        Brivenex.Data.DataManager.Initialized = false;
        // Cleared so that DataManager loads the game settings again.
        NewGame();
        Brivenex.UserInterface.Minimap.Minimap Map = Object.FindObjectOfType<Brivenex.UserInterface.Minimap.Minimap>();
        Assert.True(Map.SimpleContainer.activeSelf);
        Run("Menu", "wait 2", "click Options", "wait 2");
        Brivenex.Data.GameSettings Settings = Brivenex.Data.DataManager.GameSettings;
        Assert.Equal(Brivenex.Effects.Water.WaterQuality.HIGH, Settings.water_WaterQuality);
        Run("click selection_WaterQuality");
        // A negative horizontal press steps the focused water-quality selection left. The restart
        // later reads it back as MEDIUM.
        Rewired.ReInput.HostPress("NavigateHorizontal", -1f);
        Run("wait 2", "click toggle_Bloom", "wait 1");
        // HostClick at 0.5 moves the bloom intensity slider. Its resulting value is kept to
        // compare after the restart.
        Object.FindObjectsOfType<UISlider>().Single(S => S.name == "slider_Camera_Bloom_Intensity").HostClick(0.5f);
        float Intensity = Settings.Bloom_Intensity;
        // FilterPrevious goes from Video to the General page. Two FilterNext then reach Audio.
        Run("FilterPrevious", "wait 1", "click toggle_SimpleMinimap", "wait 1");
        Run("FilterNext", "wait 1", "FilterNext", "wait 1");
        Object.FindObjectsOfType<UISlider>().Single(S => S.name == "slider_Audio_MusicVolume").HostClick(0.3f);
        // The music slider sets MasterAudio's playlist volume at once, compared to three decimals.
        Assert.Equal(0.3f, DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume, 3);
        // One more FilterNext past the last page leaves the page on AUDIO.
        Run("FilterNext", "wait 1");
        Assert.Equal(Brivenex.UserInterface.Options.Type.AUDIO, Object.FindObjectOfType<Brivenex.UserInterface.Options.Options>().Page);
        Run("Cancel", "wait 2");
        Assert.True(Map.ComplexContainer.activeSelf);
        Assert.False(Map.SimpleContainer.activeSelf);

        // Resets the engine, clears DataManager and registers the scenes again, so the options
        // below are read from what was saved.
        EngineHost.Reset();
        Brivenex.Data.DataManager.Initialized = false;
        Scenes.Register();
        Run("wait 2", "click Options", "wait 2");
        Settings = Brivenex.Data.DataManager.GameSettings;
        Brivenex.UserInterface.Options.Video.Video Video = Object.FindObjectOfType<Brivenex.UserInterface.Options.Video.Video>();
        Assert.Equal("MEDIUM", Video.selection_WaterQuality.text_Details.Text);
        Assert.Equal("OFF", Video.toggle_Bloom.text_Details.Text);
        Assert.Equal(Intensity, Settings.Bloom_Intensity);
        // Shows the slider click changed the value, so Reset restoring 0.2 below is a real change.
        Assert.NotEqual(0.2f, Intensity);
        Assert.False(Settings.SimpleMinimap);
        Assert.Equal(0.3f, Settings.audio_MusicVolume, 3);
        Run("click Reset", "wait 1");
        Assert.Equal("ON", Video.toggle_Bloom.text_Details.Text);
        Assert.Equal(0.2f, Settings.Bloom_Intensity);
        Run("Cancel", "wait 2");
        // Leaves DataManager uninitialized, as at the test's start, so the next game loads the
        // settings again.
        Brivenex.Data.DataManager.Initialized = false;
    }

    // Types on the keyboard screen by clicking its keys, a capital after Shift.
    internal static void Type(string Text)
    {
        // Each capital gets its own Shift click, since the shift is one-shot. A space clicks
        // "Space" and any other character clicks its lowercase form. For example "My  " gives
        // Shift, m, y, Space, Space, and "42" clicks 4 then 2.
        foreach (char C in Text)
        {
            if (char.IsUpper(C))
                Run("click Shift");
            Run("click " + (C == ' ' ? "Space" : char.ToLowerInvariant(C).ToString()));
        }
    }

    /// <summary>
    /// The text currently in the keyboard screen's field.
    /// </summary>
    static string Typed => Object.FindObjectOfType<Brivenex.UserInterface.VirtualKeyboard.VirtualKeyboard>()._textField.Content;

    [Fact]
    public void KeyboardTypesTheTownAndTheBlueprintNames()
    {
        Run("wait 2", "click NewGame", "wait 40");
        // The caret starts at the front: a capital, a one-shot shift, a space taken back.
        Assert.Equal("New Town", Typed);
        // The caret starts at the front, so "My  " makes "My  New Town". Backspace then removes
        // one of the two spaces, giving "My New Town".
        Type("My  ");
        Run("click Backspace");
        Assert.Equal("My New Town", Typed);
        Run("click Confirm", "wait 2");
        Assert.Equal("My New Town", Brivenex.Data.DataManager.GameData.ProfileName);
        Run("click Generate", "wait 1");
        // Generating the town can take up to 900 frames before the equipment screen shows.
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 900, "player spawned");
        StepUntil(() => Player.Instance.AllowControl && Player.Instance.Grounded, 400, "player grounded");

        // A blueprint's name and comment.
        Brivenex.City.Design.Design Design = OpenDesign(false);
        Run("click Save", "wait 3", "click EditName", "wait 40");
        Assert.Equal(InterfaceState.KEYBOARD, UserInterface.Instance.InterfaceState);
        // The blueprint's name field also opens as "New Town" with the caret at the front, so "Hut
        // " gives "Hut New Town".
        Type("Hut ");
        Run("click Confirm", "wait 40");
        Assert.Equal(InterfaceState.BLUEPRINTS_SAVE, UserInterface.Instance.InterfaceState);
        Assert.Equal("Hut New Town", Design.Blueprint.Name);
        // The comment goes with an upload: its button shows once Upload is on.
        Run("click UploadOn", "wait 1", "click CommentInput", "wait 40");
        // The typed "x" is taken back before "Ok " goes in front of the comment's starting text.
        Type("x");
        Run("click Backspace");
        Type("Ok ");
        Run("click Confirm", "wait 40");
        Assert.Equal("Hut New Town", Design.Blueprint.Name);
        Assert.Equal("Ok New Town", Object.FindObjectOfType<Brivenex.UserInterface.BlueprintSave>().WorkshopComment.Content.Text);
    }

    /// <summary>
    /// The new game's seed typed on the keyboard screen (the caret moved past the field's text,
    /// which is taken back) seeds the terrain the game generates.
    /// </summary>
    [Fact]
    public void TypedSeedSeedsTheTerrain()
    {
        Run("wait 2", "click NewGame", "wait 40", "click Confirm", "wait 2", "click EditSeed", "wait 40");
        Assert.Equal(InterfaceState.KEYBOARD, UserInterface.Instance.InterfaceState);
        // The string is read once when the loop starts, so it runs once per character of the
        // starting text. Each FilterNext moves the caret right one character and Backspace deletes
        // that character, leaving the field empty before "42".
        foreach (char C in Typed)
            Run("FilterNext", "wait 1", "click Backspace");
        Type("42");
        Run("click Confirm", "wait 40");
        Assert.Equal(InterfaceState.TERRAIN_SETTINGS, UserInterface.Instance.InterfaceState);
        Run("click Generate", "wait 1");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 900, "player spawned");
        StepUntil(() => Player.Instance.AllowControl && Player.Instance.Grounded, 400, "player grounded");
        TerrainEngine.TerrainInformation Terrain = Brivenex.TerrainEngineExpanded.Manager.Instance.TerrainManager.Informations;
        // The typed seed reaches both the terrain manager's information and the saved game data.
        Assert.Equal("42", Terrain.Seed);
        Assert.Equal("42", Brivenex.Data.DataManager.GameData.Seed);
    }

    [Fact]
    public void DesignIsCommittedToASiteThroughTheDesignScreen()
    {
        Brivenex.City.Design.Design Design = OpenDesign();
        // Funds are taken before any design work, so the final check can subtract only the
        // design's cost.
        int Funds = Brivenex.City.CityControl.Instance.Wallet.Funds;
        // The drags below need the mouse as the active controller.
        Rewired.ReInput.HostSetController(Rewired.ControllerType.Mouse);
        Camera Camera = Brivenex.Camera.GameCamera.Instance.Camera;
        Vector3 Center = Design.transform.position + Design.GetCenter_World();
        Run("wait 120");
        ScannerTests.DragOnPlot(Center + new Vector3(-1.4f, 0, -1.4f), Center + new Vector3(1.4f, 0, 1.4f));
        Run("ActionNext", "wait 3");
        // After ActionNext the same square drag draws on the storey checked as Levels[1].
        ScannerTests.DragOnPlot(Center + new Vector3(-1.4f, 0, -1.4f), Center + new Vector3(1.4f, 0, 1.4f));
        Assert.True(Design.Blueprint.Levels[1].GetVertexCount(true) > 0, "walls on the storey");

        // A door from the item menu, placed on the south wall with the bar's place item.
        Run("click DesignDecorate", "wait 20", "click Doors", "wait 2", "Confirm", "wait 20");
        RaycastHit Wall;
        // Casts from ten units south at height 1.5 toward +z, hitting only layer 27, to find a
        // point on the south wall for the cursor.
        Assert.True(Physics.Raycast(Center + new Vector3(0, 1.5f, -10), Vector3.forward, out Wall, 20, 1 << 27));
        Input.HostSetMousePosition(Camera.WorldToScreenPoint(Wall.point));
        Run("wait 3", "click Place", "wait 3");
        Assert.Single(Design.Blueprint.GetEntrances());

        // The storey's roof, once its style is picked, gets its material from the item menu.
        Run("wait 20", "click Back", "wait 20", "click Back", "wait 20", "click DesignRoof", "wait 20", "click Hipped", "wait 20", "click Roofing", "wait 2", "Confirm", "wait 2");
        Brivenex.UserInterface.Design Screen = Object.FindObjectOfType<Brivenex.UserInterface.Design>();
        Assert.Equal(Substate.DESIGN_ROOF_HIPPED_INACTIVE, Screen.Substate);
        Assert.Equal(1200001, Design.Blueprint.Levels[1].RoofData.PrimaryMaterial.Key);

        // The entrance scan and pick, then Complete.
        Run("click EntryScan");
        // The entrance scan can take up to 600 frames; it is done once UIManager accepts input
        // again.
        StepUntil(() => UIManager.instance.AllowInput(), 600, "entrance scan done");
        Run("wait 2", "click Entrance(Clone)", "wait 2");
        // Read before Complete, which takes this cost from the wallet.
        int Cost = Design.GetDesignCost();
        Run("click Complete", "wait 2");
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        Assert.Equal(Funds - Cost, Brivenex.City.CityControl.Instance.Wallet.Funds);
        // Completing leaves exactly one construction site, and it has at least one section.
        Brivenex.City.Construction.SiteData Site = Assert.Single(Brivenex.City.CityControl.Instance.Construction.ConstructionSiteData);
        Assert.True(Site.SectionCount > 0);
    }

    [Fact]
    public void PauseMenuReturnsToTheMainMenuAndANewGameStarts()
    {
        Player First = NewGame();
        Run("Menu", "wait 2", "click MainMenu");
        // UserInterface.Instance is checked for null because it can be missing while the main menu
        // loads.
        StepUntil(() => UserInterface.Instance != null && UserInterface.Instance.InterfaceState == InterfaceState.MAIN_MENU, 300, "main menu");
        // Unity's == reports the destroyed first player as null.
        Assert.True(First == null);
        // Returning to the main menu leaves the time scale at normal speed.
        Assert.Equal(1f, Time.timeScale);
        Player Second = NewGame();
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);
        // Player.Instance now refers to the second game's player, and the laser still equips in
        // that game.
        Assert.Same(Second, Player.Instance);
        Run("ActionNext");
        StepUntil(() => Equipment.ActionBar.Current != null && Equipment.ActionBar.Current.Substate == Substate.TOOL_LASER, 200, "laser equipped in the new game");
    }
}
