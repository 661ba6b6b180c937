/*
 * Integration tests that drive the running game through scripted commands and frame waits to check
 * saving and loading. They cover a pause-menu save that is loaded back, overwritten and deleted,
 * and a quick save that is blocked, then allowed, then quick loaded. They also cover the pause
 * menu's tabs, a main-menu load after an engine reset, and stepping the video quality settings.
 * Every test but the video one starts from NewGame and works on save folders under
 * GameData/SaveData.
 */
using System;
using System.IO;
using Brivenex.City;
using Brivenex.Data;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

public class SaveTests : GameTest
{
    static InterfaceState State => UserInterface.Instance.InterfaceState;

    /// <summary>
    /// Moves the player by By, lets 60 frames pass, then waits up to 200 frames for it to be
    /// grounded; the place returned is where it settled, which can differ from start plus By since
    /// a raised offset falls back down.
    /// </summary>
    static Vector3 StepAside(Vector3 By)
    {
        Player.Instance.transform.position += By;
        Run("wait 60");
        StepUntil(() => Player.Instance.Grounded, 200, "player grounded after a step aside");
        return Player.Instance.transform.position;
    }

    [Fact]
    public void GameSavedFromThePauseMenuLoadsBackFromItsLoadPage()
    {
        NewGame();
        CityControl.Instance.Wallet.SetWallet(123456);
        Run("Menu", "wait 1");
        Assert.Equal(InterfaceState.PAUSE_MENU, State);
        Assert.True(GameObject.Find("AllowSave").activeSelf);
        Assert.Equal("New Town", GameObject.Find("Profile").GetComponent<SpriteText>().Text);
        Run("click SaveMenu", "click NewSave");
        // The "New Town" profile is saved into the folder NewTown, without the space, as the load
        // preview's FileName also shows.
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved into SaveData/NewTown");
        Run("wait 2");
        // The pause menu holds time at 0; after the load below it is back to 1.
        Assert.Equal(0f, Time.timeScale);
        Run("click LoadMenu");
        Assert.Equal("NewTown", UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.PauseMenu.General.Load.Load>().Preview.Data.FileName);
        // Funds are set to 1 before loading so that reading 123456 afterwards proves the load
        // restored them.
        CityControl.Instance.Wallet.SetWallet(1);
        Run("click LoadSave", "wait 2");
        Assert.Equal(InterfaceState.LOADING_SCREEN, State);
        Assert.False(DataManager.GameData.NewGame);
        Assert.Equal("New Town", DataManager.GameData.ProfileName);
        // A load can take many frames, hence the 1800-frame limit.
        StepUntil(() => State == InterfaceState.EQUIPMENT, 1800, "player back after the load");
        Assert.Equal(123456, CityControl.Instance.Wallet.Funds);
        Assert.Equal(1f, Time.timeScale);
        // The bytes from before the overwrite are kept so that saving funds of 777 must change the
        // file; the single-folder check shows the overwrite reused NewTown rather than adding a
        // folder.
        byte[] Before = File.ReadAllBytes("GameData/SaveData/NewTown/GameData.dat");
        CityControl.Instance.Wallet.SetWallet(777);
        Run("Menu", "wait 1", "click SaveMenu", "click OverwriteSave", "wait 3");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "overwritten");
        Assert.Single(Directory.GetDirectories("GameData/SaveData"));
        Assert.NotEqual(Before, File.ReadAllBytes("GameData/SaveData/NewTown/GameData.dat"));
        Run("click DeleteSave");
        // Deleting removes the whole save folder, not just its data file.
        Assert.False(Directory.Exists("GameData/SaveData/NewTown"));
    }

    [Fact]
    public void QuickLoadRestoresThePlayersPlaceAndFundsFromTheQuickSave()
    {
        NewGame();
        CityControl.Instance.Wallet.SetWallet(123456);
        Vector3 Place = StepAside(new Vector3(3, 2, 2));
        // While saving is blocked, QuickSave writes nothing even after 150 frames; once allowed,
        // it writes the QuickSave folder.
        Brivenex.GameManager.Instance.BlockSave();
        Run("QuickSave", "wait 150");
        Assert.False(Directory.Exists("GameData/SaveData/QuickSave"));
        Brivenex.GameManager.Instance.AllowSave();
        Run("QuickSave");
        StepUntil(() => File.Exists("GameData/SaveData/QuickSave/GameData.dat"), 60, "quick saved");
        Run("wait 2");
        Assert.Equal(1f, Time.timeScale);
        CityControl.Instance.Wallet.SetWallet(1);
        // Stepping the opposite way leaves the player more than 2 units from the saved place, so
        // its return to within 0.2 after the quick load is meaningful.
        Assert.True(Vector3.Distance(Place, StepAside(new Vector3(-3, 2, -2))) > 2);
        Run("QuickLoad");
        StepUntil(() => CityControl.Instance.Wallet.Funds == 123456, 60, "funds restored");
        Assert.InRange(Vector3.Distance(Place, Player.Instance.transform.position), 0f, 0.2f);
        // After 640 more frames the player must still be near the loaded place, within 0.3.
        Run("wait 640");
        Assert.InRange(Vector3.Distance(Place, Player.Instance.transform.position), 0f, 0.3f);
        // Blocking and then allowing saves leaves SaveLock back at 0.
        Assert.Equal(0, Brivenex.GameManager.Instance.SaveLock);
        Run("QuickSave");
        // A second quick save goes beside the first, into "QuickSave 1", rather than over it.
        StepUntil(() => File.Exists("GameData/SaveData/QuickSave 1/GameData.dat"), 60, "second quick save beside the first");
    }

    [Fact]
    public void PauseMenuTabsShowTheJobsAndTheMapAroundThePlayer()
    {
        NewGame();
        Run("Menu", "wait 1");
        // FilterNext steps from the General tab to Jobs, whose preview shows the first listed job.
        Run("FilterNext", "wait 1");
        Assert.False(GameObject.Find("General") != null);
        Brivenex.UserInterface.PauseMenu.Jobs.Jobs Jobs = GameObject.Find("Jobs").GetComponent<Brivenex.UserInterface.PauseMenu.Jobs.Jobs>();
        Assert.NotEmpty(Jobs.Selection.Items);
        Assert.NotNull(Jobs.Preview.Data);
        Assert.Equal(Jobs.Selection.Items[0].Data, Jobs.Preview.Data);
        Run("FilterNext", "wait 1");
        Brivenex.UserInterface.PauseMenu.Map.Map Map = GameObject.Find("Map").GetComponent<Brivenex.UserInterface.PauseMenu.Map.Map>();
        Assert.Null(GameObject.Find("Jobs"));
        // The map preview is 100 pixels wide, is the material's main texture, and has differing
        // pixels, so something was drawn into it.
        Assert.Equal(100, Map.PreviewTexture.width);
        Assert.Same(Map.PreviewTexture, Map.Material.GetTexture("_MainTex"));
        Assert.NotEqual(Map.PreviewTexture.GetPixel(0, 0), Map.PreviewTexture.GetPixel(50, 50));
        // Two steps back, past Map and Jobs, return to General.
        Run("FilterPrevious", "wait 1", "FilterPrevious", "wait 1");
        Assert.NotNull(GameObject.Find("General"));
    }

    [Fact]
    public void MainMenuLoadScreenLoadsTheGameSavedBeforeARestart()
    {
        NewGame();
        CityControl.Instance.Wallet.SetWallet(654321);
        CityControl.Instance.Jobs.Rank = 1;
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
        // Resetting the engine and registering the scenes again stands for a restart; the save on
        // disk stays, so the main menu's load page lists it.
        EngineHost.Reset();
        Scenes.Register();
        Run("wait 2", "click LoadGame", "wait 1");
        Assert.Equal(InterfaceState.LOAD_MENU, State);
        Assert.Equal("New Town", GameObject.Find("Preview/Name").GetComponent<SpriteText>().Text);
        Assert.Equal("NewTown (" + DataManager.GameData.Date + ") @ " + DataManager.GameData.Time, GameObject.Find("Row(Clone)").GetComponent<SpriteText>().Text);
        Run("click LoadSave", "wait 2");
        Assert.Equal(InterfaceState.LOADING_SCREEN, State);
        StepUntil(() => State == InterfaceState.EQUIPMENT, 1800, "player in the loaded game");
        Assert.Equal(654321, CityControl.Instance.Wallet.Funds);
        Assert.Equal("New Town", DataManager.GameData.ProfileName);
        // The jobs page lists the loaded game's jobs at its saved rank.
        Run("Menu", "wait 1", "click JobsTab", "wait 1");
        Assert.Equal(1, CityControl.Instance.Jobs.Rank);
    }

    [Fact]
    public void VideoOptionsShowTheSettingsAndStepTheQualityPreset()
    {
        // The settings outlive the test (DataManager keeps them for the process): back to the
        // start values however the test ends.
        try
        {
            Run("wait 2");
            UserInterface.Instance.SetState(InterfaceState.OPTIONS, true);
            Run("wait 1");
            Brivenex.UserInterface.Options.Video.Video Video = GameObject.Find("Video").GetComponent<Brivenex.UserInterface.Options.Video.Video>();
            GameSettings Settings = DataManager.GameSettings;
            // Adding an enum to "" gives its name, so the rows show the setting names.
            Assert.Equal("" + Settings.quality_Quality, Video.selection_Quality.text_Details.Text);
            Assert.Equal("" + Settings.quality_TextureQuality, Video.selection_TextureQuality.text_Details.Text);
            Assert.Same(Video.selection_Quality, Video.Target);
            Settings.quality_TextureQuality = Quality_TextureQuality.FULL_RESOLUTION;
            // Pressing down moves the focus from the quality row to the texture row; pressing left
            // then steps FULL_RESOLUTION down to HALF_RESOLUTION, and changing one setting turns
            // the preset to CUSTOM.
            Rewired.ReInput.HostPress(BrivenexActions.NavigateVertical, -1f);
            Run("wait 1");
            Assert.Same(Video.selection_TextureQuality, Video.Target);
            Rewired.ReInput.HostPress(BrivenexActions.NavigateHorizontal, -1f);
            Run("wait 1");
            Assert.Equal(Quality_TextureQuality.HALF_RESOLUTION, Settings.quality_TextureQuality);
            Assert.Equal("HALF_RESOLUTION", Video.selection_TextureQuality.text_Details.Text);
            Assert.Equal(Quality.CUSTOM, Settings.quality_Quality);
        }
        finally
        {
            DataManager.GameSettings = new GameSettings();
            DataManager.GameSettings.Initialize();
        }
    }
}
