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

    /// <summary>
    /// The city's figures earn their achievements: a hundred residents (twenty houses of five)
    /// as they move in, their HAPPY mood, funds of twice the start and the start's funds spent
    /// when the game takes its stats for a save; the roads-placed stat reaching 1000.
    /// </summary>
    [Fact]
    public void CityFiguresEarnTheirAchievements()
    {
        NewGame();
        SteamUserStats.ResetAllStats(true);
        Brivenex.City.Structure.StructureControl City = Brivenex.City.CityControl.Instance.StructureControl;
        for (int Key = 0; Key < 20; Key++)
        {
            Brivenex.City.Structure.Data House = new Brivenex.City.Structure.Data { Key = 9000 + Key, StructureType = Brivenex.City.Structure.StructureType.HOUSE, Area = 2500 };
            City.List_HOUSE.Add(House);
            Assert.False(Achieved("THEYREMULTIPLYING"));
            House.CreateResidents();
        }
        Assert.True(Achieved("THEYREMULTIPLYING"));
        foreach (Brivenex.Pedestrian.Data Resident in City.List_HOUSE.SelectMany(H => H.Residents))
            Resident.Personality.UpdateHappiness(15);
        Brivenex.City.Wallet Wallet = Brivenex.City.CityControl.Instance.Wallet;
        Wallet.AdjustWallet(-500000);
        Wallet.AdjustWallet(1000000 - Wallet.Funds);
        Assert.False(Achieved("HAPPYCAMPERS") || Achieved("BIGSPENDER") || Achieved("MONEYBAGS"));
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
        Assert.True(Achieved("HAPPYCAMPERS") && Achieved("BIGSPENDER") && Achieved("MONEYBAGS"));

        SteamManager.Instance.update_Roads_Placed(998);
        Assert.False(Achieved("ITSALONGROAD"));
        SteamManager.Instance.update_Roads_Placed(2);
        Assert.True(Achieved("ITSALONGROAD"));
    }

    static bool Achieved(string Name)
    {
        return SteamUserStats.GetAchievement("ACHIEVEMENT_" + Name, out bool Done) && Done;
    }
}
