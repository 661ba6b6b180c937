using System.Collections.Generic;
using Brivenex.Audio;
using Brivenex.TerrainEngineExpanded;
using UnityEngine;

/// <summary>
/// The characters' sounds and the player's terrain events: the sound receiver (CharacterAudio,
/// played from a foot bone) on the body template the player is dressed from and on the NPC
/// template the builders are dressed from, and TerrainEvents on the player, which keeps its
/// current voxel up to date (the ground's sound, swimming in water).
/// </summary>
public static class SceneAudio
{
    public static void Build(List<GameObject> Roots)
    {
        foreach (GameObject Root in Roots)
            if (Root.name == "GameManager")
                Root.transform.Find("Player").gameObject.AddComponent<TerrainEvents>().Events = new TerrainEvent[0];
            else if (Root.name == "CharacterSpawner")
                foreach (string Body in new[] { "Buildanaut", "NPC" })
                {
                    Transform Template = Root.transform.Find(Body);
                    GameObject Foot = new GameObject("Bip01 L Foot");
                    Foot.transform.SetParent(Template.Find("Bip01"), false);
                    CharacterAudio Audio = Template.gameObject.AddComponent<CharacterAudio>();
                    Audio.Player = Body == "Buildanaut";
                    Audio.footstep = Foot.transform;
                }
    }
}
