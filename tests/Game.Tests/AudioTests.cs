using System.Collections.Generic;
using Brivenex.Audio;
using Brivenex.Customization;
using DarkTonic.MasterAudio;
using TerrainEngine;
using UnityEngine;
using Xunit;
using Player = Brivenex.Player.Player;

public class AudioTests : GameTest
{
    // Steps on grass, and on a slope's short hops (unknown ground, pavement's sound).
    static int Footsteps() => MasterAudio.TimesPlayed.GetValueOrDefault("Footstep_Grass") + MasterAudio.TimesPlayed.GetValueOrDefault("Footstep_Pavement");

    /// <summary>
    /// The player walks west on the generated grass (the terrain's trees are solid, and one stands
    /// in the way north of the spawn): each stride of the body's clips plays a grass
    /// footstep at the foot and counts a step (in the Steam stats too); the builders' template plays sounds without counting.
    /// </summary>
    [Fact]
    public void WalkingPlaysGrassFootstepsAndCountsTheSteps()
    {
        Player Player = NewGame();
        CharacterAudio Audio = Player.Body.GetComponent<CharacterAudio>();
        Assert.True(Audio.Player);
        Assert.False(CharacterSpawner.Instance.NPC_Container.GetComponent<CharacterAudio>().Player);
        Assert.Equal(1, Player.TerrainObject.CurrentVoxelType);
        long Steps = Player.StepsTaken;
        int Played = Footsteps();
        Steamworks.SteamUserStats.GetStat("StepsTaken", out int Counted);
        Rewired.ReInput.HostSetAxis("MovementX", -1f);
        Run("wait 90");
        Rewired.ReInput.HostSetAxis("MovementX", 0f);
        Run("wait 10");
        Assert.Equal(GroundTypes.Grass, Audio.GroundType);
        Assert.InRange(Player.StepsTaken - Steps, 2, 10);
        Assert.Equal(Player.StepsTaken - Steps, Footsteps() - Played);
        Steamworks.SteamUserStats.GetStat("StepsTaken", out int Now);
        Assert.Equal(Player.StepsTaken - Steps, Now - Counted);
        Assert.Contains(MasterAudio.Playing, S => S.Group == "Footstep_Grass" && S.Source == Audio.footstep);
    }

    /// <summary>
    /// Water (the palette's FLUID type) filled in where the player stands, as a terrain edit writes
    /// it: the player's current voxel turns to water and it swims.
    /// </summary>
    [Fact]
    public void PlayerSwimsInWaterFilledWhereItStands()
    {
        Player Player = NewGame();
        TerrainManager Manager = TerrainManager.Instance;
        byte Water = Manager.Palette.GetVoxelId("Water");
        Assert.Equal(VoxelTypes.FLUID, Manager.Palette.GetType(Water));
        TerrainBlock Block = Manager.GetBlockFromWorldPosition(Player.transform.position);
        BoxOperator Box = new BoxOperator();
        Box.InitPosition(Block, Block.GetVoxelFromWorldPosition(Player.transform.position, false) - new VectorI3(1, 1, 1));
        Box.Init(Water, 1f, VoxelModificationType.SET_TYPE_SET_VOLUME, false);
        Box.SizeX = Box.SizeY = Box.SizeZ = 2;
        Manager.ModificationInterface.AddOperator(Box);
        Manager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
        StepUntil(() => Player.Swimming, 300, "the player swims");
        Assert.Equal(Water, Player.TerrainObject.CurrentVoxelType);
    }
}
