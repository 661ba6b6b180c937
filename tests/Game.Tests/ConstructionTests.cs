using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivenex.BuildTeam;
using Brivenex.City;
using Brivenex.City.Construction;
using Brivenex.City.Infrastructure.Sidewalk;
using Brivenex.City.Structure;
using Brivenex.Environment;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Construction = Brivenex.City.Construction.Construction;
using Data = Brivenex.BuildTeam.Data;
using Design = Brivenex.City.Design.Design;
using Player = Brivenex.Player.Player;
using SidewalkPiece = Brivenex.City.Infrastructure.Sidewalk.Piece;

public class ConstructionTests : GameTest
{
    /// <summary>
    /// Sidewalk placed as the scanner's confirm places it: each piece queues a frame, the crew
    /// (sidewalk, infrastructure, buildanaut builders) spawns, flies to the frames, works them in
    /// timed steps, the pieces are built and paid, and the builders leave when nothing is left.
    /// </summary>
    [Fact]
    public void BuildTeamBuildsQueuedSidewalkFrames()
    {
        NewGame();
        Construction Construction = CityControl.Instance.Construction;
        Sidewalk Sidewalk = Sidewalk.Instance;
        int Funds = CityControl.Instance.Wallet.Funds;
        Vector3 At = Player.Instance.transform.position + new Vector3(6, 0, 0);
        Sidewalk.Place(new[] { At, At + new Vector3(0, 0, 2), At + new Vector3(0, 0, 4) }, 1);
        List<SidewalkPiece> Pieces = Sidewalk.SectionData.SelectMany(S => S.Pieces).ToList();
        Assert.Equal(3, Pieces.Count);
        Assert.All(Pieces, P => Assert.False(P.Constructed));
        Assert.Empty(Construction.SidewalkFrames);
        BuildTeam Team = Construction.BuildTeam;
        Data[] Crew = { Team.SidewalkBuilders[0], Team.InfrastructureBuilders[0], Team.BuildanautBuilders[0] };
        Assert.All(Crew, D => Assert.True(D.IsActive && D.Section != null && D.Section.SidewalkFrameData != null));
        Assert.False(Team.StructureBuilders[0].IsActive);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Buildanaut>().Length);
        Assert.Equal(Funds, CityControl.Instance.Wallet.Funds);
        StepUntil(() => Construction.Actions.Count == 3, 300, "builders reached the frames and work");
        Assert.All(Pieces, P => Assert.False(P.Constructed));
        StepUntil(() => Pieces.All(P => P.Constructed), 600, "timed steps built the pieces");
        Assert.True(CityControl.Instance.Wallet.Funds < Funds);
        StepUntil(() => UnityEngine.Object.FindObjectsOfType<Buildanaut>().Length == 0, 600, "builders leave");
        Assert.All(Crew, D => Assert.False(D.IsActive));
        Assert.Empty(Construction.Actions);
    }

    /// <summary>
    /// A house designed with the laser and the design screen (ScannerTests.DesignAHouse), completed
    /// with the screen's Complete: the cost is charged, a site is queued with its plan, the
    /// structure crew builds every section in timed steps, the finished building is registered and
    /// drawn, and the site and crew are gone.
    /// </summary>
    [Fact]
    public void DesignedStructureIsBuiltByTheCrew()
    {
        Design Design = ScannerTests.DesignAHouse();
        int Funds = CityControl.Instance.Wallet.Funds;
        int Cost = Design.UpdateDesignCost();
        Assert.True(Cost > 0);
        Run("click Complete", "wait 2");
        Assert.Equal(Funds - Cost, CityControl.Instance.Wallet.Funds);
        Assert.Equal(InterfaceState.EQUIPMENT, UserInterface.Instance.InterfaceState);

        Construction Construction = CityControl.Instance.Construction;
        SiteData Site = Assert.Single(Construction.ConstructionSiteData);
        Assert.True(Site.SectionCount > 10);
        Assert.Equal(0, Site.SectionsCompleted);
        Assert.NotNull(Construction.ConstructionSiteContainer.Find("ConstructionSite-(" + Site.Key + ")"));
        BuildTeam Team = Construction.BuildTeam;
        Assert.All(Team.StructureBuilders, D => Assert.True(D.IsActive));
        Assert.True(Team.BuildanautBuilders[0].IsActive);
        Assert.False(Team.SidewalkBuilders[0].IsActive);
        StructureControl Structures = CityControl.Instance.StructureControl;
        Assert.Empty(Structures.List_HOUSE);
        Brivenex.City.Jobs.Data Job = CityControl.Instance.Jobs.GetJobsData().Single(J => J.Key == 2);
        Assert.False(Job.IsComplete());

        // Builders work at a set pace; the clock runs four times as fast to keep the test short.
        Time.timeScale = 4;
        StepUntil(() => Site.SectionsCompleted > 0, 300, "first timed step done");
        Assert.Equal(1, Construction.ConstructionSiteContainer.childCount);
        StepUntil(() => Construction.ConstructionSiteData.Count == 0, 6000, "every section built " + Site.SectionsCompleted + "/" + Site.SectionCount);
        Time.timeScale = 1;
        Assert.Equal(Site.SectionCount, Site.SectionsCompleted);
        Brivenex.City.Structure.Data House = Assert.Single(Structures.List_HOUSE);
        Assert.Equal(Cost, House.Value);
        Assert.True(Job.IsComplete());
        Assert.Equal(Funds - Cost + Job.Reward_Funds, CityControl.Instance.Wallet.Funds);
        Assert.NotNull(House.Structure);
        Assert.Equal(Structures.Container, House.Structure.transform.parent);
        Assert.Contains(House.Structure.GetComponentsInChildren<Brivenex.Mesh.Mesh>(), M => M.gameObject.layer == 22);
        StepUntil(() => UnityEngine.Object.FindObjectsOfType<Buildanaut>().Length == 0, 600, "crew leaves");
        Assert.Equal(0, Construction.ConstructionSiteContainer.childCount);
        Assert.True(Design.Instance == null);

        // Daily revenue: the clock (as a save would hold it) one second before midnight.
        WeatherSystem Clock = CityControl.Instance.WeatherSystem;
        Clock.HourCounter = 23;
        Clock.MinuteCounter = 59;
        Clock.Seconds = 0;
        EngineHost.Step(2);
        Assert.False(Structures.RevenueCollected);
        Funds = CityControl.Instance.Wallet.Funds;
        StepUntil(() => Clock.HourCounter == 0, 120, "midnight");
        EngineHost.Step(1);
        Assert.True(Structures.RevenueCollected);
        Assert.Equal(Mathf.RoundToInt(Cost * 0.05f), House.Revenue);
        Assert.True(House.Revenue > 0);
        Assert.Equal(Funds + House.GetDailyRevenue(), CityControl.Instance.Wallet.Funds);
    }

    /// <summary>
    /// A house designed with the laser and the design screen and built, demolished with the
    /// hammer: half its value is refunded, it counts as demolished and its building is gone.
    /// </summary>
    [Fact]
    public void TheHammerDemolishesABuiltHouse()
    {
        ScannerTests.DesignAHouse();
        Run("click Complete", "wait 2");
        StructureControl Structures = CityControl.Instance.StructureControl;
        Time.timeScale = 4;
        StepUntil(() => Structures.List_HOUSE.Count == 1, 6000, "house built");
        Time.timeScale = 1;
        Brivenex.City.Structure.Data House = Structures.List_HOUSE[0];
        Brivenex.City.Structure.Structure Building = House.Structure;
        int Funds = CityControl.Instance.Wallet.Funds;
        DemolishWithHammer(Building);
        Assert.Empty(Structures.List_HOUSE);
        Assert.Equal(1, Structures.stats_DemolishedCount);
        Assert.Equal(Funds + Mathf.RoundToInt(House.Value / 2), CityControl.Instance.Wallet.Funds);
        Run("wait 2");
        Assert.True(Building == null);
    }

    /// <summary>
    /// Demolishes the building as a player does: the hammer taken out with ActionNext, the
    /// player stood 1.5 before the building's wall as seen along the camera until the hammer
    /// highlights it, then the TOOL_HAMMER bar's Demolish (ActionRight) and the swing's delay.
    /// Callable from any GameTest, e.g.
    /// <c>ConstructionTests.DemolishWithHammer(House.Structure)</c>.
    /// </summary>
    internal static void DemolishWithHammer(Brivenex.City.Structure.Structure Building)
    {
        Collider[] Walls = Building.GetComponentsInChildren<Collider>().Where(C => C.gameObject.layer == 22).ToArray();
        Bounds Box = Walls[0].bounds;
        foreach (Collider Wall in Walls)
            Box.Encapsulate(Wall.bounds);
        Vector3 At = Box.center;
        Player Player = Player.Instance;
        for (int Press = 0; Press < 10 && Player.Equipment.EquipmentType != Brivenex.Equipment.EquipmentType.HAMMER; Press++)
        {
            Run("ActionNext");
            StepUntil(() => !Player.Equipment.Animating, 300, "equip animation completes");
        }
        Assert.Equal(Substate.TOOL_HAMMER, UnityEngine.Object.FindObjectOfType<Brivenex.UserInterface.Equipment>().Substate);
        StepUntil(() => Player.AllowControl, 100, "control back");
        Vector3 Forward = Brivenex.Camera.GameCamera.Instance.transform.forward;
        Forward = new Vector3(Forward.x, 0, Forward.z).normalized;
        RaycastHit Ground, Hit;
        Assert.True(Down(At.x, At.z, out Ground));
        Assert.True(Physics.Raycast(new Vector3(At.x, Ground.point.y + 1.5f, At.z) - Forward * 30, Forward, out Hit, 40, 1 << 22), "the building's wall");
        Vector3 Stand = Hit.point - Forward * 1.5f;
        Assert.True(Down(Stand.x, Stand.z, out Ground));
        Player.transform.position = Ground.point + Vector3.up * 0.5f;
        StepUntil(() => Player.Grounded, 200, "player grounded before the building");
        StructureControl Structures = CityControl.Instance.StructureControl;
        StepUntil(() => Structures.Target == Building, 30, "the aimed building is highlighted");
        Assert.NotNull(GameObject.Find("Duplicate_" + Building.name));
        Run("ActionRight");
        StepUntil(() => Building == null || Building.Destroying, 120, "the swing demolishes the building");
    }

    /// <summary>
    /// A road scan lengthened to eleven pieces and confirmed: the crew builds them, the tenth
    /// completes the rank-0 road job and the rank rises to 1 once, tracking the rank-1 jobs; the
    /// crew builds the last piece and a save from the pause menu completes.
    /// </summary>
    [Fact]
    public void TenRoadPiecesRaiseTheRankOnce()
    {
        ScannerTests.StartScan(Substate.TOOL_LASER_ROAD);
        for (int i = 0; i < 10; i++)
            Run("StepVertical", "wait 2");
        Run("wait 30", "ScanConfirm", "wait 5");
        var Section = Assert.Single(Brivenex.City.Infrastructure.Road.Road.Instance.SectionData);
        Assert.Equal(11, Section.Pieces.Count);
        Brivenex.City.Jobs.Jobs Jobs = CityControl.Instance.Jobs;
        Time.timeScale = 4;
        StepUntil(() => Section.Pieces.Count(P => P.Constructed) >= 10, 12000, "ten pieces built");
        Assert.Equal(1, Jobs.Rank);
        Assert.Equal(new[] { 4 }, Jobs.GetTrackedJobs().Where(J => J.Required).Select(J => J.Key));
        StepUntil(() => Section.Pieces.All(P => P.Constructed), 3000, "the crew builds the last piece");
        Time.timeScale = 1;
        Assert.Equal(1, Jobs.Rank);
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
    }
}
