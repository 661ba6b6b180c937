/*
 * Drives a trailer that the player can summon, enter and leave. Spawn_Trailer records the new
 * placement with the city systems. DoSpawn_Trailer then moves the trailer, dissolves its exterior
 * in and places a terraformer under it over five seconds. Enter locks input, saving and the
 * camera, walks the player to the door with iTween, and plays the entry animation before SetState
 * puts the player at an interior station. Exit, also reached through SetState(State.NONE),
 * reverses this and releases the locks. The Complete flag is shared: Move clears it,
 * OnPathComplete sets it, DoEnter waits on it and Exit runs only while it is set.
 */
using Brivenex.Audio;
using Brivenex.Camera;
using Brivenex.Effects;
using Brivenex.Player;
using Brivenex.TerrainEngineExpanded;
using Brivenex.UserInterface;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.Trailer
{
    public enum Type
    {
        NONE,
        CONSTRUCTION
    }

    public class Trailer : MonoBehaviour
    {
        /// <summary>
        /// SetState writes this and uses it to pick the player position, overhead icon and visible
        /// container.
        /// </summary>
        public State State = State.NONE;
        /// <summary>
        /// Guards against overlapping spawns. Because it starts true, Spawn_Trailer does nothing
        /// until something clears it or DoSpawn_Trailer has run to the end once.
        /// </summary>
        public bool Spawning = true;

        public GameObject Body;
        public UnityEngine.Animator Animator_Door;
        public bool IsAnimating = false;

        public Transform CameraPosition_Exterior = null;
        public Transform CameraPosition_Interior = null;

        public Transform PointExterior_Exit = null;
        public Transform PointExterior_Entry = null;

        public string Animation_Entry;
        public float Duration_Entry = 0f;
        public string Animation_Exit;
        public float Duration_Exit = 0f;

        public Transform PointInterior_BuildTeam = null;
        public Transform PointInterior_Entry = null;
        public Transform PointInterior_Desk = null;
        public Transform PointInterior_Wardrobe = null;

        /// <summary>
        /// DoEnter hides Disable and shows Enable; DoExit restores both.
        /// </summary>
        public GameObject Disable;
        public GameObject Enable;

        public GameObject Body_Exterior;
        public GameObject Body_Interior;

        public GameObject Container_BuildTeam;
        public GameObject Container_Desk;
        public GameObject Container_Wardrobe;

        public GameObject Effect_SpawnIn;

        /// <summary>
        /// While false, Exit is ignored, which is the case until the walk in DoEnter reaches the
        /// door.
        /// </summary>
        private bool Complete = false;

        public void SetState(State state)
        {
            State = state;

            // All station containers are hidden first, so at most one is visible after the switch.
            Container_BuildTeam.SetActive(false);
            Container_Desk.SetActive(false);
            Container_Wardrobe.SetActive(false);

            switch (State)
            {
                case State.NONE:

                    // Leaving the stations removes the player's overhead icon, but Exit itself
                    // returns early unless Complete is set.
                    UserInterface.UserInterface.Instance.Overhead.Remove(Player.Player.Instance.transform);
                    Exit();

                    break;

                case State.BUILD_TEAM:

                    Player.Player.Instance.SetPosition(PointInterior_BuildTeam);
                    UserInterface.UserInterface.Instance.Overhead.Add(Player.Player.Instance.transform, new Vector3(0, 2.5f, 0), UserInterface.Overhead.IconType.PLAYER_ACTION, 5, Color.white);
                    Container_BuildTeam.SetActive(true);

                    break;

                case State.ENTRY:

                    Player.Player.Instance.SetPosition(PointInterior_Entry);
                    UserInterface.UserInterface.Instance.Overhead.Add(Player.Player.Instance.transform, new Vector3(0, 2.5f, 0), UserInterface.Overhead.IconType.PLAYER_ACTION, 6, Color.white);

                    break;

                case State.DESK:

                    Player.Player.Instance.SetPosition(PointInterior_Desk);
                    UserInterface.UserInterface.Instance.Overhead.Add(Player.Player.Instance.transform, new Vector3(0, 2.5f, 0), UserInterface.Overhead.IconType.PLAYER_ACTION, 7, Color.white);
                    Container_Desk.SetActive(true);

                    break;

                case State.WARDROBE:

                    Player.Player.Instance.SetPosition(PointInterior_Wardrobe);
                    UserInterface.UserInterface.Instance.Overhead.Add(Player.Player.Instance.transform, new Vector3(0, 2.5f, 0), UserInterface.Overhead.IconType.PLAYER_ACTION, 8, Color.white);
                    Container_Wardrobe.SetActive(true);

                    break;
            }

            // The camera turns to the player for every state, including NONE.
            GameCamera.Instance.LookAt(Player.Player.Instance.transform);
        }

        public void Enter()
        {
            // These locks are released in different places: input at the end of DoEnter, while
            // saving and the camera stay locked until DoExit finishes.
            UIManager.instance.LockInput();
            GameManager.Instance.BlockSave();
            GameCamera.Instance.LockCamera = true;
            UserInterface.UserInterface.Instance.SetState(InterfaceState.TRAILER, true);

            StartCoroutine(DoEnter());
        }

        private IEnumerator DoEnter()
        {
            IsAnimating = true;

            // Held equipment is cleared first, with a one-second pause before the walk; empty
            // hands skip the wait.
            if (Player.Player.Instance.Equipment.EquipmentType != Equipment.EquipmentType.EMPTY)
            {
                Player.Player.Instance.Equipment.Equip(Equipment.EquipmentType.EMPTY, -1);
                yield return new WaitForSeconds(1f);
            }

            Player.Player.Instance.BeginEntry_Trailer();
            Move(Player.Player.Instance.gameObject, PointExterior_Entry.position);

            // Polls once per frame until OnPathComplete reports that the iTween walk has finished.
            while (Complete == false)
                yield return null;

            GameCamera.Instance.SetPosition(CameraPosition_Interior);
            Disable.SetActive(false);
            Enable.SetActive(true);
            Player.Player.Instance.AnimateEntry_Trailer(PointExterior_Entry, PointInterior_Entry, Animation_Entry);
            Animator_Door.Play("ConstructionTrailer.EnterTrailer");
            StartCoroutine(PlayAudio_Entry());

            yield return new WaitForSeconds(Duration_Entry);

            Player.Player.Instance.InsideTarget(PointInterior_Entry);
            Player.Player.Instance.LockControl();
            Player.Player.Instance.SetPosition(PointInterior_Entry);
            // SetState(ENTRY) places the player at PointInterior_Entry again and points the camera
            // at the player.
            SetState(State.ENTRY);
            UIManager.instance.UnlockInput();

            IsAnimating = false;
        }

        private IEnumerator PlayAudio_Entry()
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Door_Open, transform);
            // The closing sound plays 0.5 s before the animation ends; for example, a
            // Duration_Entry of 3 plays it at 2.5 s.
            yield return new WaitForSeconds(Duration_Entry - 0.5f);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.TrailerDoor_Close, transform);
        }

        public void Exit()
        {
            // DoExit clears Complete immediately and sets it again only at its end, so a second
            // Exit while one is running is ignored.
            if (Complete == false)
                return;

            StartCoroutine(DoExit());
        }

        private IEnumerator DoExit()
        {
            IsAnimating = true;
            Complete = false;

            UIManager.instance.LockInput();
            GameCamera.Instance.SetPosition(CameraPosition_Exterior);
            GameCamera.Instance.SetRotation(180, 25);
            Disable.SetActive(true);
            Enable.SetActive(false);
            Player.Player.Instance.AnimateExit_Trailer(PointInterior_Entry, PointExterior_Exit, Animation_Exit);
            Animator_Door.Play("ConstructionTrailer.ExitTrailer");
            StartCoroutine(PlayAudio_Exit());

            yield return new WaitForSeconds(Duration_Exit);

            Player.Player.Instance.OutsideTarget();
            Player.Player.Instance.SetPosition(PointExterior_Exit);
            GameCamera.Instance.LockCamera = false;
            Player.Player.Instance.ForceUnlockControl();

            UserInterface.UserInterface.Instance.SetState(InterfaceState.EQUIPMENT, true);
            UserInterface.UserInterface.Instance.LoadMenu(InterfaceState.COMPASS);
            UserInterface.UserInterface.Instance.SetMenuSubstate(Substate.EMPTY);
            GameManager.Instance.AllowSave();
            // Complete is set only after input, camera, UI and saving are restored, so the next
            // Exit sees a finished state.
            Complete = true;
            UIManager.instance.UnlockInput();

            IsAnimating = false;
        }

        private IEnumerator PlayAudio_Exit()
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Door_Open, transform);
            yield return new WaitForSeconds(Duration_Exit - 0.5f);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.TrailerDoor_Close, transform);
        }

        public void Spawn_Trailer(Vector3 position, Quaternion rotation)
        {
            if (Spawning == true)
                return;

            // Placement and the job action are recorded immediately, while the visible trailer
            // only reappears after the five-second spawn.
            City.CityControl.Instance.Vehicles.set_TrailerData(position, rotation);
            City.CityControl.Instance.Jobs.JobAction(City.Jobs.Type.MISCELLANEOUS, City.Jobs.Component.SUMMON_TRAILER, 1);
            StartCoroutine(DoSpawn_Trailer(position, rotation));
        }

        public IEnumerator DoSpawn_Trailer(Vector3 position, Quaternion rotation)
        {
            Spawning = true;
            Body.SetActive(false);
            transform.position = position;
            transform.rotation = rotation;

            Body_Interior.SetActive(false);
            // The 5-second dissolve matches the wait below, after which the interior and the full
            // body are shown again.
            GameManager.Instance.Spawner.Spawn(SpawnDirection.IN, SpawnEffect.DISSOLVE, Body_Exterior, 5f, false);
            Terraform();

            yield return new WaitForSeconds(5f);

            Body_Interior.SetActive(true);
            Body.SetActive(true);

            Spawning = false;
        }

        private void Terraform()
        {
            // Snaps the yaw to a quarter-turn index from 0 to 3. For example, 95 degrees gives
            // round(1.06) = 1, and 350 degrees gives round(3.89) = 4, which % 4 wraps to 0.
            int rotation = Mathf.RoundToInt((transform.eulerAngles.y < 0 ? transform.eulerAngles.y + 360f : transform.eulerAngles.y) / 90) % 4;
            GameObject Bounds = Instantiate(Resources.Load("Tools/TerrainModification/Terraformer", typeof(GameObject)) as GameObject) as GameObject;
            TerrainEngineExpanded.Terraformer terraformer = Bounds.GetComponent<Terraformer>();
            Bounds.transform.position = new Vector3(transform.position.x, transform.position.y + 2f, transform.position.z);

            // Even quarter turns use 14, 4, 8, and odd ones swap the first and third values to
            // follow the 90-degree turn.
            if (rotation == 0)
            {
                terraformer.Initialize(transform.position, 14, 4, 8);
            }

            else
            if (rotation == 1)
            {
                terraformer.Initialize(transform.position, 8, 4, 14);
            }

            else
            if (rotation == 2)
            {
                terraformer.Initialize(transform.position, 14, 4, 8);
            }

            else
            if (rotation == 3)
            {
                terraformer.Initialize(transform.position, 8, 4, 14);
            }
        }

        private void Move(GameObject target, Vector3 position)
        {
            // Cleared before the tween starts, so DoEnter waits for this move instead of seeing a
            // flag left set by an earlier one.
            Complete = false;

            Hashtable objArgs = new Hashtable();
            objArgs.Add("position", position);
            objArgs.Add("orienttopath", true);
            // iTween uses speed instead of a fixed time, so the walk takes longer the farther the
            // player starts from the door.
            objArgs.Add("speed", 1f);
            objArgs.Add("axis", "y");
            // iTween sends the oncomplete message to this trailer's GameObject, which is how the
            // private OnPathComplete gets called.
            objArgs.Add("oncompletetarget", gameObject);
            objArgs.Add("oncomplete", "OnPathComplete");
            objArgs.Add("easetype", iTween.EaseType.easeInOutSine);

            iTween.MoveTo(target, objArgs);
        }

        private void OnPathComplete()
        {
            Complete = true;
        }
    }
}
