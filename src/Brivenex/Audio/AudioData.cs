/*
 * Holds the MasterAudio sound group names the game plays, one string per group, each marked with
 * MasterAudio's SoundGroup attribute. CharacterAudio passes these fields to MasterAudio play
 * calls, so the string value is what MasterAudio looks up, while the field name is what callers
 * write. Because they are static fields rather than constants, the current value is read at each
 * call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Brivenex.Audio
{
    public static class AudioData
    {
        #region SFX

            #region Footsteps, jump, land
            /// <summary>
            /// CharacterAudio.Footstep picks one Footstep_* group from its GroundType, and any
            /// GroundType without a matching case falls back to Footstep_Pavement.
            /// </summary>
            [SoundGroup]
            public static string Jump = "Jump";
            [SoundGroup]
            public static string Land = "Land";
            [SoundGroup]
            public static string Footstep_Dirt = "Footstep_Dirt";
            [SoundGroup]
            public static string Footstep_Grass = "Footstep_Grass";
            [SoundGroup]
            public static string Footstep_Gravel = "Footstep_Gravel";
            [SoundGroup]
            public static string Footstep_Pavement = "Footstep_Pavement";
            [SoundGroup]
            public static string Footstep_Snow = "Footstep_Snow";
            [SoundGroup]
            public static string Footstep_Stone = "Footstep_Stone";
            [SoundGroup]
            public static string Footstep_Wood = "Footstep_Wood";
            #endregion

            #region Tools
            /// <summary>
            /// Field name and group name differ here: BagReach plays the "ToolPouch" group.
            /// Renaming a group in MasterAudio means changing only the string, not the callers.
            /// </summary>
            [SoundGroup]
            public static string BagReach = "ToolPouch";
            [SoundGroup]
            public static string Hammer_Wood = "Hammer_Wood";
            [SoundGroup]
            public static string Pickaxe_Hit = "Pickaxe";
            [SoundGroup]
            public static string Axe_Wood = "Axe_Wood";
            [SoundGroup]
            public static string Shovel_Dig = "Shovel_Dig";
            /// <summary>
            /// Unlike the other tool sounds, this group is played following the transform and is
            /// stopped explicitly by CharacterAudio.ToggleJackhammerSound_OFF.
            /// </summary>
            [SoundGroup]
            public static string Jackhammer = "Jackhammer_Loop";
            [SoundGroup]
            public static string Jetpack_Loop = "Jetpack_Loop";
            [SoundGroup]
            public static string Jetpack_TakeOff = "Jetpack";
            #endregion

            #region UI
            [SoundGroup]
            public static string UIButton_Down = "UIButton_Down";
            [SoundGroup]
            public static string UIButton_Over = "UIButton_Over";
            [SoundGroup]
            public static string UIButton_Up = "UIButton_Up";
            [SoundGroup]
            public static string Notification = "Notification";
            [SoundGroup]
            public static string Success = "Success";
            [SoundGroup]
            public static string Deny = "Deny";
            #endregion

            #region World
            [SoundGroup]
            public static string Car_Horn = "Car_Horn";
            [SoundGroup]
            public static string Car_Idle = "Car_Idle";
            [SoundGroup]
            public static string RoadSidewalk_Placement = "RoadSidewalk_Placement";
            [SoundGroup]
            public static string Door_Open = "Door_Open";
            [SoundGroup]
            public static string Door_Close = "Door_Close";
            #endregion


            #region Unused
            [SoundGroup]
            public static string TrailerDoor_Close = "TrailerDoor_Close";
            #endregion

        #endregion
    }
}
