using System.IO;
using System.Linq;
using Brivenex.City;
using Brivenex.City.Construction;
using Brivenex.City.Structure;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Construction = Brivenex.City.Construction.Construction;
using Player = Brivenex.Player.Player;

public class LoadTests : GameTest
{
    /// <summary>
    /// A house designed with the laser and the design screen, committed with its Complete button.
    /// </summary>
    static void Designed()
    {
        ScannerTests.DesignAHouse(false);
        Run("click Complete", "wait 2");
    }

    /// <summary>
    /// A house built and a second site queued, the player walked away and the game saved; after a
    /// restart the main menu's Load gives back the player where it stood (stats and character
    /// sheet too), the site with its object and the house with its building.
    /// </summary>
    [Fact]
    public void MainMenuLoadAfterARestartGivesBackThePlayerTheSiteAndTheBuildings()
    {
        Player Player = NewGame();
        Construction Construction = CityControl.Instance.Construction;
        StructureControl Structures = CityControl.Instance.StructureControl;
        Steamworks.SteamUserStats.GetStat("House_Count", out int Houses);
        Designed();
        Time.timeScale = 4;
        StepUntil(() => Structures.List_HOUSE.Count == 1, 6000, "house built");
        Time.timeScale = 1;
        // The first house reaches the Steam stand-in: its count and "mi casa".
        Steamworks.SteamUserStats.GetStat("House_Count", out int Now);
        Assert.Equal(Houses + 1, Now);
        Assert.True(Steamworks.SteamUserStats.GetAchievement("ACHIEVEMENT_MICASA", out bool MiCasa) && MiCasa);
        // Toward the middle of the terrain loaded around the scene's start, where a loaded game's
        // ground is ready within the second the restored player waits for it.
        Vector3 Inward = new Vector3(-Mathf.Sign(Player.transform.position.x), 0, -Mathf.Sign(Player.transform.position.z));
        // Beside the house, whose plot lies ahead of where the player stood.
        Player.transform.position += new Vector3(14 * Inward.x, 2, 0);
        StepUntil(() => Player.Grounded, 200, "player grounded beside the second plot");
        Designed();
        SiteData Site = Assert.Single(Construction.ConstructionSiteData);
        Player.transform.position += new Vector3(0, 2, 10 * Inward.z);
        Run("wait 60");
        StepUntil(() => Player.Grounded, 200, "player grounded away from the site");
        Player.StepsTaken = 42;
        Vector3 Place = Player.transform.position;
        Player.CharacterSheet.Name = "Ada";
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");

        EngineHost.Reset();
        Scenes.Register();
        Run("wait 2", "click LoadGame", "wait 1", "click LoadSave");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player in the loaded game");
        Player = Player.Instance;
        StepUntil(() => Player.Body != null, 1200, "the Initializer dressed the restored player");
        Assert.InRange(Vector3.Distance(Place, Player.transform.position), 0f, 0.3f);
        Assert.True(Player.enabled);
        Assert.Equal(42, Player.StepsTaken);
        Assert.Equal("Ada", Player.CharacterSheet.Name);
        Assert.False(Brivenex.Camera.GameCamera.Instance.LockCamera);
        Construction = CityControl.Instance.Construction;
        Assert.Equal(Site.Key, Assert.Single(Construction.ConstructionSiteData).Key);
        Assert.NotNull(Construction.ConstructionSiteContainer.Find("ConstructionSite-(" + Site.Key + ")"));
        Brivenex.City.Structure.Data House = Assert.Single(CityControl.Instance.StructureControl.List_HOUSE);
        Assert.NotNull(House.Structure);
        Assert.Equal(CityControl.Instance.StructureControl.Container, House.Structure.transform.parent);
    }

    /// <summary>
    /// A game saved and loaded from the main menu after a restart: the restored player's body
    /// plays its clips, so ActionNext equips the laser as in a new game.
    /// </summary>
    [Fact]
    public void ALoadedGamesPlayerEquipsItsTools()
    {
        NewGame();
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");

        EngineHost.Reset();
        Scenes.Register();
        Run("wait 2", "click LoadGame", "wait 1", "click LoadSave");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player in the loaded game");
        Run("ActionNext");
        StepUntil(() => !Player.Instance.Equipment.Animating, 300, "equip animation completes");
        Assert.Equal(Brivenex.Equipment.EquipmentType.LASER, Player.Instance.Equipment.EquipmentType);
    }
}
