using System.IO;
using System.Linq;
using Brivenex.Steam;
using Brivenex.UserInterface;
using Steamworks;
using UnityEngine;
using Xunit;

public class SteamTests : GameTest
{
    /// <summary>
    /// The Steam link starts with the menu and stays into the game. A design's blueprint goes up
    /// from the save screen the Save button opens (a name and a comment typed on the keyboard,
    /// Upload toggle, Upload) into the workshop folder with its title, comment and files; after a
    /// restart the subscribed item is installed and listed among the blueprints.
    /// </summary>
    [Fact]
    public void BlueprintUploadedFromTheSaveScreenIsListedAfterARestart()
    {
        Run("wait 2");
        SteamManager Steam = SteamManager.Instance;
        Assert.NotNull(Steam);
        NewGame();
        Assert.Same(Steam, SteamManager.Instance);
        ScannerTests.DesignAHouse(false);
        Run("click Save", "wait 3", "click EditName", "wait 40");
        ScreensTests.Type("Cabin ");
        Run("click Confirm", "wait 40");
        Assert.Null(GameObject.Find("Upload"));
        Run("click UploadOn", "wait 1", "click CommentInput", "wait 40");
        Assert.Equal(InterfaceState.KEYBOARD, UserInterface.Instance.InterfaceState);
        ScreensTests.Type("Two rooms ");
        Run("click Confirm", "wait 40");
        Assert.Equal("Two rooms New Town", GameObject.Find("BLUEPRINTS_SAVE/Comment").GetComponent<SpriteText>().Text);
        Run("click Upload");
        StepUntil(() => File.Exists("SteamWorkshop/1/content/Blueprint.xml"), 60, "uploaded into the workshop folder");
        string Item = File.ReadAllText("SteamWorkshop/1/item.json");
        Assert.Contains("\"Title\":\"Cabin New Town\"", Item);
        Assert.Contains("\"Description\":\"Two rooms New Town\"", Item);

        EngineHost.Reset();
        Scenes.Register();
        Run("wait 3");
        Assert.True(File.Exists("GameData/Workshop/1/Blueprint.xml"));
        Assert.Equal(2, Brivenex.Data.DataManager.GetBlueprintData().Count(D => D.Name == "Cabin New Town"));
    }
}
