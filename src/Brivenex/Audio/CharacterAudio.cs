/*
 * Plays a character's action, jump, landing and footstep sounds through MasterAudio, using group
 * names from AudioData. Sounds are placed at this component's transform or at the separate
 * footstep transform. When Player is set, it also triggers controller vibration on tool hits and
 * calls TakeStep after each footstep. It keeps GroundType current from static Player surface
 * events, subscribed in OnEnable and removed in OnDisable. Without the Player flag, GroundType
 * keeps whatever value the component was given.
 */
using Brivenex.Player;
using DarkTonic.MasterAudio;
using UnityEngine;
using static Brivenex.Player.Player;

namespace Brivenex.Audio
{
    public class CharacterAudio : MonoBehaviour
    {
        /// <summary>
        /// Player gates event subscription, vibration and TakeStep, and blocks the jackhammer loop,
        /// which only non-player instances play.
        /// </summary>
        public bool Player;
        public Transform footstep;

        /// <summary>
        /// Only player instances overwrite this, through CheckTerrain or SetFootstepPavement.
        /// </summary>
        public GroundTypes GroundType = GroundTypes.Pavement;

        /// <summary>
        /// The events are static, so each enabled player instance adds its own handlers. Player
        /// should not change while enabled, because OnDisable reads it again to decide whether to
        /// remove them.
        /// </summary>
        private void OnEnable()
        {
            if (Player)
            {
                Brivenex.Player.Player.OnTerrain += CheckTerrain;
                // Road pieces, intersections, sidewalks and unknown surfaces all resolve to
                // pavement. Only terrain needs a lookup.
                Brivenex.Player.Player.OnRoadPiece += SetFootstepPavement;
                Brivenex.Player.Player.OnRoadIntersection += SetFootstepPavement;
                Brivenex.Player.Player.OnSidewalk += SetFootstepPavement;
                Brivenex.Player.Player.OnUnknown += SetFootstepPavement;
            }
        }

        private void OnDisable()
        {
            if (Player)
            {
                Brivenex.Player.Player.OnTerrain -= CheckTerrain;
                Brivenex.Player.Player.OnRoadPiece -= SetFootstepPavement;
                Brivenex.Player.Player.OnRoadIntersection -= SetFootstepPavement;
                Brivenex.Player.Player.OnSidewalk -= SetFootstepPavement;
                Brivenex.Player.Player.OnUnknown -= SetFootstepPavement;
            }
        }

        public void BagReach()
        {
            // Plays once at the transform's current position without tracking the sound
            // afterwards.
            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.BagReach, transform, 1f, null, 0, null);
        }

        public void HammerHit()
        {
            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.Hammer_Wood, transform, 1f, null, 0, null);
            if (Player)
            {
                // The two Vibrate values differ per tool: hammer 0.75/0.25, pickaxe and axe 1/0.5,
                // shovel 0.5/0.25.
                InputControl.Instance.Vibrate(0.75f, 0.25f);
            }
        }

        public void PickaxeHit()
        {
            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.Pickaxe_Hit, transform, 1f, null, 0, null);
            if (Player)
            {
                InputControl.Instance.Vibrate(1f, 0.5f);
            }
        }

        public void AxeHit()
        {
            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.Axe_Wood, transform, 1f, null, 0, null);
            if (Player)
            {
                InputControl.Instance.Vibrate(1f, 0.5f);
            }
        }

        /// <summary>
        /// The loop follows the transform so it moves with the character until the OFF method stops
        /// it.
        /// </summary>
        public void ToggleJackhammerSound_ON()
        {
            if (!Player)
            {
                MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Jackhammer, transform, 1f, null, 0, null);
            }
        }
        public void ToggleJackhammerSound_OFF()
        {
            if (!Player)
            {
                // This stops every sound MasterAudio ties to this transform, not only the
                // jackhammer group.
                MasterAudio.StopAllSoundsOfTransform(transform);
            }
        }

        public void ShovelDig()
        {
            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.Shovel_Dig, transform, 1f, null, 0, null);
            if (Player)
            {
                InputControl.Instance.Vibrate(0.5f, 0.25f);
            }
        }

        public void Jump()
        {
            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.Jump, footstep, 1f, null, 0, null);
        }

        public void Land(int value)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.Land, footstep, 1f, null, 0, null);
        }

        /// <summary>
        /// The integer overload behaves exactly like Footstep(), and its value has no effect on the
        /// sound.
        /// </summary>
        public void Footstep(int value)
        {
            Footstep();
        }

        public void Footstep()
        {
            string footsoundtotal = string.Empty;

            // The default case falls back to pavement, so footsoundtotal never stays empty when it
            // is played.
            switch (GroundType)
            {
                case GroundTypes.Dirt:
                    footsoundtotal = AudioData.Footstep_Dirt;
                    break;
                case GroundTypes.Grass:
                    footsoundtotal = AudioData.Footstep_Grass;
                    break;
                case GroundTypes.Gravel:
                    footsoundtotal = AudioData.Footstep_Gravel;
                    break;
                case GroundTypes.Pavement:
                    footsoundtotal = AudioData.Footstep_Pavement;
                    break;
                case GroundTypes.Snow:
                    footsoundtotal = AudioData.Footstep_Snow;
                    break;
                case GroundTypes.Stone:
                    footsoundtotal = AudioData.Footstep_Stone;
                    break;
                case GroundTypes.Wood:
                    footsoundtotal = AudioData.Footstep_Wood;
                    break;
                default:
                    footsoundtotal = AudioData.Footstep_Pavement;
                    break;
            }
            MasterAudio.PlaySound3DAtTransformAndForget(footsoundtotal, footstep, 1f, null, 0, null);
            if (Player)
            {
                // TakeStep runs once per footstep sound, after the sound is started.
                Brivenex.Player.Player.Instance.TakeStep();
            }
        }

        /// <summary>
        /// Maps the player terrain object's CurrentVoxelType, not anything on this component, to a
        /// GroundType for the next Footstep. For example, voxel type 9 sets Gravel, so the next
        /// step plays Footstep_Gravel. Types outside 0 to 18 fall to Pavement, the same as 0.
        /// </summary>
        void CheckTerrain()
        {
            switch (Brivenex.Player.Player.Instance.TerrainObject.CurrentVoxelType)
            {
                case 0:
                    GroundType = GroundTypes.Pavement;
                    break;
                case 1:
                    GroundType = GroundTypes.Grass;
                    break;
                case 2:
                    GroundType = GroundTypes.Grass;
                    break;
                case 3:
                    GroundType = GroundTypes.Grass;
                    break;
                case 4:
                    GroundType = GroundTypes.Snow;
                    break;
                case 5:
                    GroundType = GroundTypes.Dirt;
                    break;
                case 6:
                    GroundType = GroundTypes.Dirt;
                    break;
                case 7:
                    GroundType = GroundTypes.Stone;
                    break;
                case 8:
                    GroundType = GroundTypes.Stone;
                    break;
                case 9:
                    GroundType = GroundTypes.Gravel;
                    break;
                case 10:
                    GroundType = GroundTypes.Gravel;
                    break;
                case 11:
                    GroundType = GroundTypes.Grass;
                    break;
                case 12:
                    GroundType = GroundTypes.Grass;
                    break;
                case 13:
                    GroundType = GroundTypes.Stone;
                    break;
                case 14:
                    GroundType = GroundTypes.Grass;
                    break;
                case 15:
                    GroundType = GroundTypes.Stone;
                    break;
                case 16:
                    GroundType = GroundTypes.Stone;
                    break;
                case 17:
                    GroundType = GroundTypes.Grass;
                    break;
                case 18:
                    GroundType = GroundTypes.Grass;
                    break;
                default:
                    GroundType = GroundTypes.Pavement;
                    break;
            }
        }

        /// <summary>
        /// Shared handler for every non-terrain surface event.
        /// </summary>
        void SetFootstepPavement()
        {
            GroundType = GroundTypes.Pavement;
        }
    }
}
