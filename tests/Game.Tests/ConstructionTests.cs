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
    /// A design opened on a plot beside the player as the scanner's confirm opens it, one block
    /// walled as the reticle's drag walls it.
    /// </summary>
    internal static Design OpenDesign(out Vector3 At)
    {
        At = Player.Instance.transform.position + new Vector3(8, 0, 0);
        Vector3[,] Grid = new Vector3[9, 9];
        for (int X = 0; X < 9; X++)
            for (int Z = 0; Z < 9; Z++)
                Grid[X, Z] = new Vector3(X - 4, 0, Z - 4);
        GameObject Go = new GameObject("Design");
        Go.transform.position = At + Vector3.up * 0.5f;
        Design Design = Go.AddComponent<Design>();
        Design.Initialize(0, Grid);
        EngineHost.Step(1);
        Design.GetLevel().ModifyVertices_Straight(-0.5f, 0.5f, -0.5f, 0.5f, false);
        Design.UpdateRequired = true;
        EngineHost.Step(1);
        Assert.Equal(2.25f, Design.GetLevel().GetArea());
        return Design;
    }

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
    /// A one-block design opened on a plot as the scanner's confirm opens it, walled as the
    /// reticle's drag walls it, and completed as the design screen completes it: the cost is
    /// charged, a site is queued with its plan, the structure crew builds every section in timed
    /// steps, the finished building is registered and drawn, and the site and crew are gone.
    /// </summary>
    [Fact]
    public void DesignedStructureIsBuiltByTheCrew()
    {
        NewGame();
        Vector3 At;
        Design Design = OpenDesign(out At);
        int Funds = CityControl.Instance.Wallet.Funds;
        int Cost = Design.UpdateDesignCost();
        Assert.True(Cost > 0);
        Design.EntrySelection();
        Design.Complete(new[] { At + new Vector3(0, 0, -3), At + new Vector3(0, 0, -1) });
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
        StepUntil(() => Construction.ConstructionSiteData.Count == 0, 1200, "every section built");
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
}
