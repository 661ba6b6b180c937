using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivenex.BuildTeam;
using Brivenex.City;
using Brivenex.City.Infrastructure.Sidewalk;
using Brivenex.UserInterface;
using UnityEngine;
using Xunit;
using Construction = Brivenex.City.Construction.Construction;
using Player = Brivenex.Player.Player;
using SidewalkPiece = Brivenex.City.Infrastructure.Sidewalk.Piece;

[Collection("Engine")]
public class ConstructionTests : IDisposable
{
    readonly string Home = Directory.GetCurrentDirectory();
    readonly string Work = Path.Combine(Path.GetTempPath(), "ConstructionTests" + Guid.NewGuid().ToString("N"));

    public ConstructionTests()
    {
        Directory.CreateDirectory(Work);
        Directory.SetCurrentDirectory(Work);
        EngineHost.Reset();
        Scenes.Register();
    }

    static void Run(params string[] Lines)
    {
        foreach (string Line in Lines)
            Assert.True(Host.Command(Line));
    }

    static void StepUntil(Func<bool> Done, int Frames, string What)
    {
        for (int Frame = 0; Frame < Frames && !Done(); Frame++)
            EngineHost.Step(1);
        Assert.True(Done(), What);
    }

    static void NewGame()
    {
        Run("wait 2", "click NewGame", "wait 40", "click Confirm", "wait 2", "click Generate", "wait 1");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 900, "player spawned");
        StepUntil(() => Player.Instance.AllowControl && Player.Instance.Grounded, 400, "player grounded");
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

    public void Dispose()
    {
        EngineHost.Reset();
        Directory.SetCurrentDirectory(Home);
        try
        {
            Directory.Delete(Work, true);
        }
        catch (IOException)
        {
        }
    }
}
