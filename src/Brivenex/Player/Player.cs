/*
 * Drives the single player character. Awake keeps one static Instance, and FixedUpdate runs a
 * small motion-state machine that moves the CharacterController by MoveDirection. Input, Jump and
 * SetRotation are called from outside and write MoveDirection and RotationValue between physics
 * ticks. A nestable lock counter gates almost all control, and the trailer entry/exit, teleport
 * and climb-over coroutines hold that lock while they reparent or move the root transform and the
 * separate Body. Each unlocked state-0 tick also casts rays below and ahead, then raises static
 * events naming the surface underfoot and the tool an aimed item needs. Spawn rebuilds Body from a
 * CharacterSheet and rewires the tool, carry and camera nodes.
 */
using UnityEngine;
using DG.Tweening;

using System;
using Rewired;
using System.Collections;
using Brivenex.Steam;
using System.Collections.Generic;

using Brivenex.UserInterface;
using Brivenex.UserInterface.Wardrobe;

using Brivenex.Data;

using Brivenex.Camera;
using Brivenex.City;
using Brivenex.Effects;
using Brivenex.Equipment;

using Brivenex.Customization;

using Brivenex.City.Structure;

using Brivenex.Player.Interaction;

using Brivenex.Items;

namespace Brivenex.Player
{
    /// <summary>
    /// Unity adds a CharacterController, Rigidbody and Equipment when this script is attached, so
    /// the GetComponent fallbacks below can find them.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(Equipment))]
    public class Player : MonoBehaviour
    {
        /// <summary>
        /// Spawned character model, kept as a child of the player. RotateBody turns it on its own,
        /// Spawn replaces it, and the trailer methods detach it.
        /// </summary>
        [DoNotSerialize]
        public Transform Body;

        [SerializeField] public CharacterController CharacterController;
        [SerializeField] public Rigidbody Rigidbody;

        [DoNotSerialize] private Animator m_Animator;
        /// <summary>
        /// Created on first access; Spawn later binds it to the Unity Animator found on the spawned
        /// Body through Initialize.
        /// </summary>
        [DoNotSerialize] public Animator Animator { get { return m_Animator ?? (m_Animator = new Animator()); } }

        [SerializeField] public Equipment m_Equipment;
        /// <summary>
        /// Uses the serialized reference if set, otherwise looks up and caches the required
        /// Equipment component on first access.
        /// </summary>
        [DoNotSerialize] public Equipment Equipment { get { return m_Equipment ?? (m_Equipment = gameObject.GetComponent(typeof(Equipment)) as Equipment); } }

        [SerializeField] public Target CameraTarget;
        
        /// <summary>
        /// 0 is walking or swimming, and 2 is wall climbing. In FixedUpdate, states 1 and 3 only
        /// push values to the animator. TryClimb, ClingToWall, Jump and the climb-over coroutine
        /// write it.
        /// </summary>
        [SerializeField] public byte MotionState;
        /// <summary>
        /// Velocity in world units per second. Move and Climb multiply it by fixedDeltaTime. Its y
        /// part persists between calls, so gravity, jumps and floating accumulate in it.
        /// </summary>
        [SerializeField] public Vector3 MoveDirection;

        /// <summary>
        /// Accumulates in thousandths of the distance moved; see UpdateDistanceTravelled.
        /// </summary>
        [SerializeField] public double DistanceTravelled;
        [SerializeField] public Vector3 PreviousPosition = Vector3.zero;

        [SerializeField] public long StepsTaken;

        [SerializeField] public float MovementSpeedMagnitude;
        [SerializeField] public float MovementSpeed;

        /// <summary>
        /// Target depth below the fluid surface height distY that Float steers toward while
        /// swimming.
        /// </summary>
        [SerializeField] public float OffsetFromSurf = 0.5f;
        
        /// <summary>
        /// While climbing, true pushes the player into the wall (local z +1) and false pushes away
        /// (z -1); ClingToWall sets it.
        /// </summary>
        [SerializeField] public bool ClingState = false;
        /// <summary>
        /// Target yaw in degrees. SetRotation smooths it, and Rotate applies it each physics tick.
        /// </summary>
        [SerializeField] public float RotationValue = 0;
        [SerializeField] public bool Swimming;

        [SerializeField] public bool Grounded;
        /// <summary>
        /// Copied from Physics.gravity.y in Initialize. Before that it is 0, so airborne
        /// MoveDirection.y does not fall.
        /// </summary>
        [SerializeField] public float Gravity;
        /// <summary>
        /// Seconds since leaving the ground, reset in Update while grounded. Jump and ScanBelow
        /// allow a 0.05 s grace after walking off an edge.
        /// </summary>
        [SerializeField] public float AirTime;
        [SerializeField] public float IdleTime;

        [SerializeField] public float RotationSpeed = 10;
        [SerializeField] public float WalkSpeed = 3;
        [SerializeField] public float RunSpeed = 6;

        [SerializeField] private TerrainObject m_TerrainObject;
        public TerrainObject TerrainObject { get { return m_TerrainObject ?? (m_TerrainObject = gameObject.GetComponent(typeof(TerrainObject)) as TerrainObject); } }

        [SerializeField] public CharacterSheet CharacterSheet;

        [DoNotSerialize] public InteractionPoint InteractionPoint;

        /// <summary>
        /// Set while Spawn is subscribed to Wardrobe.OnSelectClothing. It stops double subscription
        /// and makes Spawn ignore null sheets.
        /// </summary>
        private bool ListeningForCustomization;

        public static Player Instance { get; private set; }
        // called first
        void Awake() 
        {
            // The first Player to wake becomes Instance. Any later one destroys its whole
            // GameObject, so only one player object survives.
            if (Instance == null) {
                Instance = this;
            }
            else if (this != Instance) {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Must be called before the player can move: it builds the Body from the serialized sheet,
        /// then reads gravity.
        /// </summary>
        public void Initialize()
        {
            Spawn(CharacterSheet);
            Gravity = UnityEngine.Physics.gravity.y;
        }

        /// <summary>
        /// Starts SetGrounded with fromLoad true, which after a second snaps the player to the
        /// ground and restores the compass and equipment menus.
        /// </summary>
        private void OnDeserialized()
        {
            StartCoroutine(SetGrounded(transform.position, true));
        }

        // Update is called once per frame
        void Update()
        {
            if (!Swimming)
            {
                // Idle bookkeeping only runs while walking on land (state 0, not swimming).
                if (MotionState == 0)
                {
                    if (Grounded)
                    {
                        AirTime = 0;
                        // MovementSpeedMagnitude is the squared horizontal speed computed in
                        // FixedUpdate, so 0.05 means about 0.22 units per second (the square root
                        // of 0.05).
                        if (MovementSpeedMagnitude < 0.05f)
                        {
                            IdleTime += Time.deltaTime;
                            // After more than 20 s of near stillness the idle animation plays
                            // once, unless the laser is equipped. The timer then restarts, so it
                            // can repeat every 20 s.
                            if (IdleTime > 20f)
                            {
                                if (Equipment.EquipmentType != EquipmentType.LASER)
                                {
                                    Animator.PlayIdle();
                                }
                                IdleTime = 0;
                            }
                        }
                        else
                        {
                            IdleTime = 0;
                        }
                    }
                    else
                    {
                        IdleTime = 0;
                        AirTime += Time.deltaTime;
                    }
                }
            }
        }

        void FixedUpdate()
        {
            // Never trips through the lazy getter, which creates the wrapper on demand.
            if (Animator == null)
                return;

            // While any lock is held, no motion method runs and the animator is held in a
            // grounded, stationary pose.
            if (AllowControl)
            {
                // In state 0 the animator first gets the previous tick's speed and grounding.
                // Float then adjusts MoveDirection.y before Move applies it, and Scan runs last on
                // the updated Grounded.
                switch (MotionState)
                {
                    case 0:

                        Animator.SetMotionState(0);

                        // Vertical motion is dropped before squaring, e.g. a velocity of (3, -5,
                        // 4) gives 9 + 16 = 25.
                        MovementSpeedMagnitude = new Vector3(CharacterController.velocity.x, 0, CharacterController.velocity.z).sqrMagnitude;
                        Animator.SetMovementSpeed(MovementSpeedMagnitude);

                        Animator.SetGrounded(Grounded);
                        Animator.SetAirTime(AirTime);

                        if (Swimming)
                        {
                            Float();
                        }

                        Move();

                        Rotate();

                        Scan();

                        break;
                    case 1:

                        Animator.SetMotionState(1);

                        break;
                    case 2:

                        Animator.SetMotionState(2);
                        Climb();

                        break;
                    case 3:

                        // State 3 only re-sends the last computed speed without moving the player.
                        Animator.SetMovementSpeed(MovementSpeedMagnitude);

                        break;
                    default:
                        break;
                }
            }
            else
            {
                MovementSpeedMagnitude = 0;

                Animator.SetMovementSpeed(0);

                Animator.SetGrounded(true);
                Animator.SetAirTime(0);
            }

            // Runs even while locked, so teleports, tweens and reparenting moves are all counted
            // as travelled distance.
            UpdateDistanceTravelled();
        }

        /// <summary>
        /// Static events, raised from ScanBelow and ScanForItems during unlocked state-0 ticks.
        /// Subscribers are not tied to this instance.
        /// </summary>
        public static event PlayerEvent OnRoadPiece;
        public static event PlayerEvent OnRoadIntersection;
        public static event PlayerEvent OnSidewalk;
        public static event PlayerEvent OnTerrain;
        public static event PlayerEvent OnUnknown;
        public static event PlayerEvent OnHammer;
        public static event PlayerEvent OnPickaxe;
        public static event PlayerEvent OnAxe;
        public static event PlayerEvent OnStructure;

        public static event PlayerEvent OnNothing;

        public delegate void PlayerEvent();
        
        /// <summary>
        /// Nesting counter clamped to 0..10. Unlocking at 0 stays 0, and eleven LockControl calls
        /// leave it at 10, so ten UnlockControl calls free control again.
        /// </summary>
        [SerializeField] private int m_Lock;
        public int Lock
        {
            get { return m_Lock; }
            private set { m_Lock = Mathf.Clamp(value, 0, 10); }
        }

        public bool AllowControl
        {
            get { return Lock <= 0; }
        }

        public void LockControl()
        {
            Debug.Log("<color=yellow>LockControl</color>: " + Lock + " -> " + (Lock + 1));

            Lock += 1;
        }

        public void UnlockControl()
        {
            Debug.Log("<color=lime>UnlockControl</color>: " + Lock + " -> " + (Lock - 1));

            Lock -= 1;
        }

        /// <summary>
        /// Drops every outstanding lock at once, including locks taken by other callers, and tells
        /// UIManager about it.
        /// </summary>
        public void ForceUnlockControl()
        {
            Debug.Log("<color=orange>ForceUnlockControl</color>: " + Lock);

            Lock = 0;
            UIManager.instance.ForcedUnlock();
        }

        /// <summary>
        /// Routes stick input to walking in state 0 or climbing in state 2; other states ignore it.
        /// </summary>
        public void Input(float directionZ, float directionX, bool sprint)
        {
            if (AllowControl)
            {
                if (MotionState == 0)
                {
                    Move(directionZ, directionX, sprint);
                }
                else if (MotionState == 2)
                {
                    Climb(directionZ, directionX);
                }
            }
            else
            {
                // Make sure the player doesn't slide away when moving menu selector around during the Equipment menu.
                if (UserInterface.UserInterface.Instance.InterfaceState != InterfaceState.EQUIPMENT)
                {
                    // Zeroing MovementSpeed also stops air steering, which reuses the speed chosen
                    // on the ground.
                    MovementSpeed = 0;
                }
            }
        }

        public void SetRotation(float value)
        {
            if (AllowControl)
            {
                // LerpAngle takes the short way across 360. With RotationSpeed 10 and a 0.02 s
                // frame, each call covers 20 % of the remaining angle.
                RotationValue = Mathf.LerpAngle(RotationValue, value, RotationSpeed * Time.deltaTime);
            }
        }
		
        /// <summary>
        /// Applies one physics step of MoveDirection. Grounded is true only if that step hit
        /// something below.
        /// </summary>
        private void Move()
        {
			if (AllowControl && CharacterController.enabled)
            {
				Grounded = ((CharacterController.Move(MoveDirection * Time.fixedDeltaTime) & CollisionFlags.Below) != 0);
            }
			else
            {
				// With the controller disabled (trailer sequences) or control locked, the player
				// is treated as grounded.
				Grounded = true;
			}
		}

        private void Move(float directionZ, float directionX, bool sprint)
        {
            if (directionX != 0 || directionZ != 0)
            {
                // Scales diagonal input by about 1/sqrt(2), so input (1, 1) moves at about the
                // same speed as (1, 0) instead of 1.41 times faster.
                float diag = ((directionX != 0) && (directionZ != 0)) ? 0.7071f : 1;

                if (Grounded)
                {
                    if (sprint)
                    {
                        MovementSpeed = RunSpeed;
                    }
                    else
                    {
                        MovementSpeed = WalkSpeed;
                    }

                    // The -0.75 local y becomes -0.75 * speed once scaled, e.g. -2.25 when walking
                    // at 3. For an upright transform this presses the controller down so the Below
                    // flag stays set on slopes and steps.
                    MoveDirection = new Vector3(directionX * diag, -0.75f, directionZ * diag);
                    MoveDirection = transform.TransformDirection(MoveDirection) * MovementSpeed;
                }
                else
                {
                    // In the air, sprint is not re-read: horizontal speed keeps the last
                    // MovementSpeed chosen on the ground.
                    MoveDirection.x = directionX * MovementSpeed * diag;
                    MoveDirection.z = directionZ * MovementSpeed * diag;
                    MoveDirection = transform.TransformDirection(MoveDirection);
                }
            }
            else
            {
                MoveDirection.x = 0;
                MoveDirection.z = 0;
            }

            if (Swimming)
            {
                Animator.SetMovementVertical(Mathf.Abs(directionZ));
                Animator.SetMovementHorizontal(directionX);
            }
            else if (!Grounded)
            {
                // Gravity is integrated here, so it advances once per Input call in state 0. The
                // fall rate is clamped to ±10; with gravity -9.81 and a 0.02 s frame, y drops
                // about 0.196 per call.
                MoveDirection.y = Mathf.Clamp(MoveDirection.y + Gravity * Time.deltaTime, -10f, 10f);
            }
            else
            {
                // On the ground y eases toward 0 by one unit per second.
                MoveDirection.y = Mathf.MoveTowards(MoveDirection.y, 0, Time.deltaTime);
            }

            RotateBody(directionZ, directionX);
        }

        /// <summary>
        /// Moves by the climbing velocity set in Climb(directionZ, directionX), then ClingToWall
        /// checks whether the wall, ledge or floor changes the state.
        /// </summary>
        private void Climb()
        {
            if (AllowControl)
            {
                CharacterController.Move(MoveDirection * Time.fixedDeltaTime);

                ClingToWall();
            }
        }

        private void Climb(float directionZ, float directionX)
        {
            if (directionX != 0 || directionZ != 0)
            {
                MoveDirection.x = directionX * WalkSpeed;
                // Up/down input maps to local y, so pushing forward climbs up the wall.
                MoveDirection.y = directionZ * WalkSpeed;
                MoveDirection.z = ((ClingState) ? 1 : -1) * WalkSpeed;

                MoveDirection = transform.TransformDirection(MoveDirection);
            }
            else
            {
                MoveDirection.x = 0;
                MoveDirection.y = 0;
                MoveDirection.z = 0;
            }
			
			Animator.SetMovementVertical(directionZ);
			Animator.SetMovementHorizontal(directionX);

            // Zero input eases the Body back to identity so it faces the wall.
            RotateBody(0, 0);
        }
		
        /// <summary>
        /// World height of the fluid surface, taken in OnCurrentVoxelChange on entering fluid and
        /// reset to 0 on leaving.
        /// </summary>
        [SerializeField] private float distY = 0;
        private void ClingToWall()
        {
            // All climb probes use the same layer mask. This one starts 0.7 above the feet.
            Vector3 pos = transform.position + (Vector3.up * 0.7f);

            if (!Physics.Raycast(pos, transform.forward, 1.5f, 536871168))
            {
                // No wall within 1.5 ahead at chest height: stop climbing and fall back to
                // walking.
                MotionState = 0;
            }
            else
            {
                bool cHit = (CharacterController.collisionFlags & CollisionFlags.Below) != 0;
                bool uHit = (CharacterController.collisionFlags & CollisionFlags.Above) != 0;

                // Touching a floor or ceiling sets ClingState false, so Climb pushes away from the
                // wall.
                if (cHit || uHit)
                {
                    ClingState = false;
                }
                else
                {
                    ClingState = true;
                }

                // Nothing ahead at head height and no ceiling contact means the top of the wall
                // has been reached, so ClimbToPoint looks for a landing spot.
                if (!uHit && !Physics.Raycast(transform.position + Vector3.up, transform.forward, 1f, 536871168))
                {
                    ClimbToPoint();
                }
                else if (cHit && Physics.Raycast(transform.position + Vector3.up, Vector3.down, 1.5f, 536871168))
                {
                    // Standing on ground with ground within 1.5 below ends the climb.
                    MotionState = 0;
                }
            }
        }

        /// <summary>
        /// Picks a landing point over the ledge and starts the climb-over. It silently aborts if
        /// the spot is blocked.
        /// </summary>
        private void ClimbToPoint()
        {
            RaycastHit hit;
            Vector3 point = transform.position + Vector3.up;

            if (Physics.Raycast(point, transform.forward, out hit, 1f, 536871168))
            {
                // A wall closer than 0.5 leaves no room to step over, so no climb-over starts.
                if (Vector3.Distance(point, hit.point) < 0.5f)
                {
                    return;
                }

                point = hit.point;
            }
            else
            {
                // Nothing ahead within 1: probe from one unit in front of head height.
                point = point + transform.forward;
            }

            // The landing surface must lie within 3 units below the probe point.
            if (Physics.Raycast(point, Vector3.down, out hit, 3f, 536871168))
            {
                // Check for ceiling
                if (Physics.Raycast(hit.point, Vector3.up, 1.45f, 536871168))
                {
                    // At least 1.45 units of headroom above the landing point is needed.
                    return;
                }

                RaycastHit cHit;

                // Check for low hanging structure
                if (Physics.SphereCast(hit.point + (Vector3.up * 0.25f), 0.45f, Vector3.up, out cHit, 0.95f, 536871168))
                {
                    return;
                }

                Animator.CrossFade("Climbing.ClimbOver", 0.1f, 0);
                
                StartCoroutine(ClimbAlongPath(hit.point));
            }
        }

        /// <summary>
        /// Moves the player onto the ledge in two linear tweens. The first rises in place to
        /// halfway between the current and landing heights, e.g. from y 10 toward a landing at 12
        /// it goes to 11. The second slides onto the point.
        /// </summary>
        private IEnumerator ClimbAlongPath(Vector3 point)
        {
            MotionState = 0;

            // The camera target is detached, parked at the landing point and hidden for the
            // duration, then re-parented with a zero local pose at the end.
            CameraTarget.transform.parent = null;

            CameraTarget.transform.position = point;
            CameraTarget.gameObject.SetActive(false);

            Hashtable iTweenHash = new Hashtable();

            iTweenHash.Add("position", new Vector3(transform.position.x, (point.y + transform.position.y) * 0.5f, transform.position.z));
            iTweenHash.Add("time", 0.3f);
            iTweenHash.Add("easetype", iTween.EaseType.linear);

            iTween.MoveTo(gameObject, iTweenHash);

            // Each wait is 0.05 s longer than its tween (0.3/0.35 and 0.5/0.55), so the next step
            // starts after the tween has finished.
            yield return new WaitForSeconds(0.35f);

            iTweenHash.Clear();

            iTweenHash.Add("position", new Vector3(point.x, point.y, point.z));
            iTweenHash.Add("time", 0.5f);
            iTweenHash.Add("easetype", iTween.EaseType.linear);

            iTween.MoveTo(gameObject, iTweenHash);

            yield return new WaitForSeconds(0.55f);
            
            MotionState = 0;

            CameraTarget.transform.parent = transform;

            CameraTarget.transform.localRotation = Quaternion.identity;
            CameraTarget.transform.localPosition = Vector3.zero;

            CameraTarget.gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns true only when it switches into climbing: side contact, no ceiling contact, and
        /// a wall within 0.75 at chest height. Every failed check also forces state 0, which leaves
        /// states 1 and 3.
        /// </summary>
        public bool TryClimb()
        {
            if (MotionState == 2)
            {
                return false;
            }
            
            if ((CharacterController.collisionFlags & CollisionFlags.Sides) != 0 && (CharacterController.collisionFlags & CollisionFlags.Above) == 0)
            {
                if (!Physics.Raycast(transform.position + (Vector3.up * 0.7f), transform.forward, 0.75f, 536871168))
                {
                    MotionState = 0;
                    return false;
                }

                MotionState = 2;
                return true;
            }
            
            MotionState = 0;
            return false;
        }

        private void Rotate()
        {
            if (AllowControl)
            {
                // Slerps the whole root toward yaw RotationValue, while RotateBody only turns the
                // child model.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(transform.up * RotationValue), RotationSpeed * Time.fixedDeltaTime);
            }
        }

        /// <summary>
        /// Turns only the Body locally toward the input direction, with a 0.05 dead zone per axis.
        /// For example, input (dx 1, dz 0) targets 90° to the right; no input eases back to facing
        /// forward.
        /// </summary>
        private void RotateBody(float directionZ, float directionX)
        {
            if (Body == null)
                return;

            if ((directionZ > 0.05f || directionZ < -0.05f) || (directionX > 0.05f || directionX < -0.05f))
            {
                Vector3 input = new Vector3(directionX, 0f, directionZ);

                Body.localRotation = Quaternion.Lerp(Body.localRotation, Quaternion.LookRotation(input, Vector3.up), RotationSpeed * Time.deltaTime);
            }
            else
            {
                Body.localRotation = Quaternion.Lerp(Body.localRotation, Quaternion.identity, RotationSpeed * Time.deltaTime);
            }
        }

        /// <summary>
        /// Starting a jump only plays the Jump.Jump state. The upward velocity comes from
        /// PerformJump, which this method does not call.
        /// </summary>
        public void Jump()
        {
            if (AllowControl)
            {
                if (MotionState == 0)
                {
                    // Allows jumping within 0.05 s of walking off an edge, and not while already
                    // rising at 3 or more.
                    if (Grounded || AirTime < 0.05f)
                    {
                        if (MoveDirection.y < 3f)
                        {
                            Animator.CrossFade("Jump.Jump", 0.1f, 0);
                        }
                    }
                }
                else if (MotionState == 2)
                {
                    // Jumping while climbing lets go and pushes the player 5 units per second away
                    // from the wall.
                    MotionState = 0;

                    Grounded = false;
                    MoveDirection = new Vector3(0, 0, -5f);
                    MoveDirection = transform.TransformDirection(MoveDirection);
                }
            }
        }

        /// <summary>
        /// Sets the launch speed to 5 and restarts AirTime; Jump's y &lt; 3 check then blocks
        /// another jump while rising fast.
        /// </summary>
        public void PerformJump()
        {
            MoveDirection.y = 5f;
            AirTime = 0;
        }

        /// <summary>
        /// Only sets the flag; unlike OnCurrentVoxelChange it leaves distY and the animator
        /// swimming state unchanged.
        /// </summary>
        public void SwimState(bool state)
        {
            Swimming = state;
        }

        private void Float()
        {
            // Distance from the stored surface height. For example, surface 10 and y 9.2 give 0.8,
            // which is more than the 0.5 offset, so the player rises.
            float measuredDistance = Mathf.Abs(distY - transform.position.y);

            if (measuredDistance != OffsetFromSurf)
            {
                if (measuredDistance > OffsetFromSurf)// the measured distance is bigger than the offset from the surface so he's deeper. needs to float up.
                {
                    MoveDirection.y = Mathf.Clamp(MoveDirection.y + Time.deltaTime, -2f, 1f);
                }
                else if (measuredDistance < OffsetFromSurf && !Grounded)// the measured distance is smaller than the offset from the surfce and he doesn't touch the ground. he needs to sink a little.
                {
                    MoveDirection.y = Mathf.Clamp(MoveDirection.y - 2 * Time.deltaTime, -2f, 1f);
                }

                // the sqr magnitude of the velcity is bigger than 6.
                if (Rigidbody.velocity.sqrMagnitude > 6f)
                {
                    // Speeds above about 2.45 (the square root of 6) are pulled toward unit length
                    // at a rate of 4 per second.
                    Rigidbody.velocity = Vector3.Lerp(Rigidbody.velocity, Rigidbody.velocity.normalized, Time.deltaTime * 4f);
                }
            }
        }

        /// <summary>
        /// PreviousPosition starts at the origin, so the first tick counts the distance from there
        /// to the spawn point. A move of 3 units adds 0.003, locally and to the Steam stat.
        /// </summary>
        private void UpdateDistanceTravelled()
        {
            if (PreviousPosition != transform.position)
            {
                float distance = Mathf.Abs(Vector3.Distance(PreviousPosition, transform.position)) / 1000f;
                DistanceTravelled = DistanceTravelled + distance;

                if (SteamManager.Instance != null)
                {
                    SteamManager.Instance.update_DistanceTraveled(distance);
                }

                PreviousPosition = transform.position;
            }
        }

        /// <summary>
        /// Counts one step locally and, when a SteamManager exists, in the Steam stat.
        /// </summary>
        public void TakeStep()
        {
            StepsTaken += 1;

            if (SteamManager.Instance != null)
            {
                SteamManager.Instance.update_StepsTaken(1);
            }
        }

        public void ResetCameraTarget()
        {
            CameraTarget.transform.localPosition = Vector3.zero;
            CameraTarget.transform.localRotation = Quaternion.identity;
        }

        public void SetCameraTarget(bool state)
        {
            CameraTarget.gameObject.SetActive(state);
        }

        public void PositionCameraTarget(Vector3 position, Quaternion rotation)
        {
            CameraTarget.transform.position = position;
            CameraTarget.transform.rotation = rotation;
        }

        /// <summary>
        /// Only looks at direct children of Body for Bip01 and returns null if there is none; Spawn
        /// searches every descendant instead.
        /// </summary>
        public Transform GetCameraTarget()
        {
            if (Body != null)
            {
                foreach (Transform child in Body)
                {
                    if (child.name == "Bip01")
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The coroutine receives false, so the tool is only shrunk, not destroyed.
        /// </summary>
        public void EquipmentHide(bool destroy)
        {
            if (Equipment.Tool != null)
            {
                StartCoroutine(AnimateEquipmentHide(false));
            }
        }

        private IEnumerator AnimateEquipmentHide(bool destroy)
        {
            // The object is captured before yielding, so a later tool change does not retarget
            // this animation.
            GameObject _object = Equipment.Tool.gameObject;

            yield return null;

            Hashtable iTweenHash = new Hashtable();

            iTweenHash.Add("scale", Vector3.zero);
            iTweenHash.Add("time", 0.45f);
            iTweenHash.Add("easetype", iTween.EaseType.easeOutBack);

            iTween.ScaleTo(_object, iTweenHash);

            yield return new WaitForSeconds(0.5f);

            // The extra null check covers the tool being destroyed elsewhere during the 0.5 s
            // wait.
            if (destroy && _object != null)
            {
                Destroy(_object);
            }
        }

        public void EquipmentDisplay()
        {
            if (Equipment.Tool != null)
            {
                StartCoroutine(AnimateEquipmentDisplay());
            }
        }

        private IEnumerator AnimateEquipmentDisplay()
        {
            // Activates the tool at zero scale first so the easeOutBack grow starts from nothing,
            // one frame later.
            Equipment.Tool.gameObject.SetActive(true);
            Equipment.Tool.transform.localScale = Vector3.zero;

            yield return null;

            Hashtable iTweenHash = new Hashtable();

            iTweenHash.Add("scale", Vector3.one);
            iTweenHash.Add("time", 0.45f);
            iTweenHash.Add("easetype", iTween.EaseType.easeOutBack);

            iTween.ScaleTo(Equipment.Tool.gameObject, iTweenHash);
        }

        public void UseHammer()
        {
            if (AllowControl)
            {
                // Each Use method cross-fades on layer 0 over 0.1 s into the tool's start state.
                // Looping is switched off so the action plays once.
                Animator.CrossFade("Buildanaut.Equipment.Hammer.Start", 0.1f, 0);
                Animator.SetLoopAnimation(false);
            }
        }

        public void UseHammer_Structure()
        {
            if (AllowControl)
            {
                Animator.CrossFade("Buildanaut.Equipment.Hammer.Start", 0.1f, 0);
                Animator.SetLoopAnimation(false);
            }
        }

        public void UseAxe()
        {
            if (AllowControl)
            {
                Animator.CrossFade("Buildanaut.Equipment.Axe.Start", 0.1f, 0);
                Animator.SetLoopAnimation(false);
            }
        }

        public void UsePickaxe()
        {
            if (AllowControl)
            {
                Animator.CrossFade("Buildanaut.Equipment.Pickaxe.Start", 0.1f, 0);
                Animator.SetLoopAnimation(false);
            }
        }

        /// <summary>
        /// True starts a looping laser animation only when unlocked; false stops the loop even
        /// while locked.
        /// </summary>
        public void UseLaser(bool state)
        {
            if (state)
            {
                if (AllowControl)
                {
                    Animator.CrossFade("Buildanaut.Equipment.LaserLevel.Start", 0.1f, 0);
                    Animator.SetLoopAnimation(true);
                }
            }
            else
            {
                Animator.SetLoopAnimation(false);
            }
        }

        public void UseJackhammer()
        {
            if (AllowControl)
            {
                // With no tool held it equips directly; otherwise it first plays the
                // hide-current-tool state.
                if (Equipment.EquipmentType == EquipmentType.EMPTY)
                {
                    Animator.CrossFade("Buildanaut.Equipment.Jackhammer.FromEmpty.Equip", 0.1f, 0);
                }
                else
                {
                    Animator.CrossFade("Buildanaut.Equipment.Jackhammer.FromTool.HideCurrent", 0.1f, 0);
                }
            }
        }

        /// <summary>
        /// The surface scan runs every tick; items are only scanned while a hammer, axe or pickaxe
        /// is held.
        /// </summary>
        private void Scan()
        {
            ScanBelow();

            if (Equipment.Tool != null)
            {
                if (Equipment.Tool.Type == EquipmentType.HAMMER || Equipment.Tool.Type == EquipmentType.AXE || Equipment.Tool.Type == EquipmentType.PICKAXE)
                {
                    ScanForItems();
                }
            }
        }

        private void ScanBelow()
        {
            // Once airborne past the 0.05 s grace, the surface is reported as unknown without
            // casting.
            if (!Grounded && AirTime >= 0.05f)
            {
                if (OnUnknown != null)
                {
                    OnUnknown.Invoke();
                }

                return;
            }

            int layer = 0;

            RaycastHit hit;
            // Casts from one unit up for 1.1 units, so it reaches 0.1 below the feet on any layer.
            // With no hit, layer stays 0 and falls to the default case.
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 1.1f))
            {
                layer = hit.collider.gameObject.layer;
            }

            switch (layer)
            {
                default:
                    if (OnUnknown != null)
                    {
                        OnUnknown.Invoke();
                    }
                    break;
                case 8:
                    if (OnTerrain != null)
                    {
                        OnTerrain.Invoke();
                    }
                    break;
                case 17:
                    if (OnRoadPiece != null)
                    {
                        OnRoadPiece.Invoke();
                    }
                    break;
                case 18:
                    if (OnRoadIntersection != null)
                    {
                        OnRoadIntersection.Invoke();
                    }
                    break;
                case 19:
                    if (OnSidewalk != null)
                    {
                        OnSidewalk.Invoke();
                    }
                    break;
                // Layers 19 and 20 both report a sidewalk.
                case 20:
                    if (OnSidewalk != null)
                    {
                        OnSidewalk.Invoke();
                    }
                    break;
            }
        }

        private void ScanForItems()
        {
            RaycastHit hit;
            // A 0.3-radius sphere is cast from one unit up along the camera's forward for 2.5
            // units, so items are picked by where the camera looks, not by where the body faces.
            if (Physics.SphereCast(transform.position + Vector3.up, 0.3f, Brivenex.Camera.GameCamera.Instance.transform.forward, out hit, 2.5f, 4202496))
            {
                // Layer 22 holds structure meshes and layer 13 items. A hit on any other layer
                // raises no event for that tick.
                if (hit.collider.gameObject.layer == 22)
                {
                    StructureMesh structureMesh = hit.collider.gameObject.GetComponent(typeof(StructureMesh)) as StructureMesh;

                    if (structureMesh != null && structureMesh.Structure != null)
                    {
                        if (OnStructure != null)
                        {
                            OnStructure.Invoke();
                        }

                        // Structures only highlight as usable when the hammer is held.
                        structureMesh.Select((Equipment.Tool.Type == EquipmentType.HAMMER) ? true : false);
                    }
                    else
                    {
                        if (OnNothing != null)
                        {
                            OnNothing.Invoke();
                        }
                    }
                }
                else if (hit.collider.gameObject.layer == 13)
                {
                    Item item = hit.collider.gameObject.GetComponent(typeof(Item)) as Item;

                    if (item != null)
                    {
                        Brivenex.Items.Data data = DataManager.GetData(item.GetKey());

                        if (data != null)
                        {
                            // Removal 1, 2 and 3 map to the hammer, axe and pickaxe. The matching
                            // event tells listeners which tool is needed, and Select(true) only
                            // when that tool is held.
                            if (data.Removal == 1)
                            {
                                if (OnHammer != null)
                                {
                                    OnHammer.Invoke();
                                }

                                item.Select((Equipment.Tool.Type == EquipmentType.HAMMER) ? true : false);
                            }
                            else if (data.Removal == 2)
                            {
                                if (OnAxe != null)
                                {
                                    OnAxe.Invoke();
                                }

                                item.Select((Equipment.Tool.Type == EquipmentType.AXE) ? true : false);
                            }
                            else if (data.Removal == 3)
                            {
                                if (OnPickaxe != null)
                                {
                                    OnPickaxe.Invoke();
                                }

                                item.Select((Equipment.Tool.Type == EquipmentType.PICKAXE) ? true : false);
                            }
                            else
                            {
                                if (OnNothing != null)
                                {
                                    OnNothing.Invoke();
                                }

                                item.Select(false);
                            }
                        }
                        else
                        {
                            if (OnNothing != null)
                            {
                                OnNothing.Invoke();
                            }

                            item.Select(false);
                        }
                    }
                    else
                    {
                        if (OnNothing != null)
                        {
                            OnNothing.Invoke();
                        }
                    }
                }
            }
            else
            {
                if (OnNothing != null)
                {
                    OnNothing.Invoke();
                }
            }
        }

        /// <summary>
        /// A null point is ignored. A new point replaces the current one and adds a player-action
        /// icon 2.5 units above the player.
        /// </summary>
        public void SetInteractionPoint(InteractionPoint interactionPoint)
        {
            if (interactionPoint != null)
            {
                InteractionPoint = interactionPoint;

                UserInterface.UserInterface.Instance.Overhead.Add(transform, new Vector3(0f, 2.5f, 0), UserInterface.Overhead.IconType.PLAYER_ACTION, 0, Color.white);
            }
        }

        public void RemoveInteractionPoint(InteractionPoint interactionPoint)
        {
            // Only the current point can be removed, so a late removal from an older point leaves
            // a newer one intact.
            if (InteractionPoint != null && InteractionPoint == interactionPoint)
            {
                InteractionPoint = null;

                UserInterface.UserInterface.Instance.Overhead.Remove(transform);
            }
        }

        /// <summary>
        /// Locks control and disables the controller, so Move keeps Grounded true and no collision
        /// movement happens during the trailer animation.
        /// </summary>
        public void BeginEntry_Trailer()
        {
            LockControl();

            CharacterController.enabled = false;

            MoveDirection = Vector3.zero;

            MotionState = 0;
            MovementSpeedMagnitude = 0;
            MovementSpeed = 0;
        }

        public void EntryComplete()
        {
            Body.parent = transform;
            Body.localPosition = Vector3.zero;
            Body.localRotation = Quaternion.identity;
            
            MoveDirection = Vector3.zero;
            
            MovementSpeedMagnitude = 0;
            MovementSpeed = 0;
        }

        /// <summary>
        /// Parents the root to target with a zero local pose. ForceUnlockControl then LockControl
        /// leave exactly one lock, which OutsideTarget's UnlockControl releases.
        /// </summary>
        public void InsideTarget(Transform target)
        {
            transform.parent = target;

            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;

            ForceUnlockControl();
            LockControl();

            MoveDirection = Vector3.zero;
            
            MovementSpeedMagnitude = 0;
            MovementSpeed = 0;
        }

        /// <summary>
        /// Detaches Body at initial's pose while the root jumps to target, so the animation can
        /// carry the visible model from outside to the entry point.
        /// </summary>
        public void AnimateEntry_Trailer(Transform initial, Transform target, string animation)
        {
            MotionState = 0;

            Body.parent = null;
            Body.position = initial.position;
            Body.rotation = initial.rotation;

            transform.position = target.position;
            transform.rotation = target.rotation;
            
            Animator.Play(animation);
        }

        public void ExitComplete()
        {
            Body.parent = transform;
            Body.localPosition = Vector3.zero;
            Body.localRotation = Quaternion.identity;
			
			Grounded = true;
        }

        public void OutsideTarget()
        {
            CharacterController.enabled = true;
            MotionState = 0;
            
            CharacterController.enabled = true;

            MoveDirection = Vector3.zero;

            UnlockControl();
        }

        /// <summary>
        /// The root is snapped to target so Body can be parented there at that pose. The root then
        /// snaps to endTarget and is re-parented under GameManager, keeping its world pose; Body
        /// stays behind until ExitComplete reattaches it.
        /// </summary>
        public void AnimateExit_Trailer(Transform target, Transform endTarget, string animation)
        {
            MotionState = 0;

            transform.parent = target;

            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;

            Body.parent = target;

            transform.parent = endTarget;

            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;

            transform.parent = GameManager.Instance.transform;

            Animator.Play(animation);
        }

        public void SetPosition(Transform point)
        {
            transform.position = point.position;
            transform.rotation = point.rotation;
        }

        /// <summary>
        /// Waits one second, then snaps onto ground found within 100 units below a point 2 above
        /// position. On a load it restores the compass and equipment menus whether or not ground
        /// was found.
        /// </summary>
        private IEnumerator SetGrounded(Vector3 position, bool fromLoad)
        {
            yield return new WaitForSeconds(1f);

            RaycastHit hit;
            if (Physics.Raycast(position + Vector3.up * 2f, Vector3.down, out hit, 100f, 538850560))
            {
                transform.position = hit.point;

                Grounded = true;
            }
            
            if (fromLoad)
            {
                UserInterface.UserInterface.Instance.LoadMenu(InterfaceState.COMPASS);
                UserInterface.UserInterface.Instance.SetState(InterfaceState.EQUIPMENT, false);
                Equipment.SetMenuSubstate();
            }
        }

        /// <summary>
        /// Each call passes the current sheet to DataManager.CharacterSheet.Copy. The flag keeps
        /// Spawn subscribed to clothing selection at most once, so repeated true or false calls
        /// don't stack or over-remove handlers.
        /// </summary>
        public void Wardrobe(bool state)
        {
            Debug.Log("Wardrobe: " + state);            

            DataManager.CharacterSheet.Copy(CharacterSheet);

            if (state && !ListeningForCustomization)
            {
                ListeningForCustomization = true;
                Brivenex.UserInterface.Wardrobe.Wardrobe.OnSelectClothing += Spawn;
            }
            else if (!state && ListeningForCustomization)
            {
                ListeningForCustomization = false;
                Brivenex.UserInterface.Wardrobe.Wardrobe.OnSelectClothing -= Spawn;
            }
        }
        
        public void Spawn(CharacterSheet sheet)
        {
            // A null sheet is ignored while the wardrobe is listening; otherwise the spawner's
            // sheet is used.
            if (sheet == null)
            {
                if (ListeningForCustomization)
                {
                    return;
                }

                sheet = CharacterSpawner.Instance.GetSheet(true);
            }

            CharacterSheet = sheet;

            if (Body != null)
            {
                Destroy(Body.gameObject);
            }

            // The old Body is destroyed and a fresh model spawned, then bound to the animator
            // wrapper through its Unity Animator.
            Body = CharacterSpawner.Instance.Spawn(sheet, false);
            
            UnityEngine.Animator animator = Body.GetComponent(typeof(UnityEngine.Animator)) as UnityEngine.Animator;

            Animator.Initialize(animator);

            Container container = Body.GetComponent(typeof(Container)) as Container;

            if (container != null)
            {
                container.Remove();
            }
            
            Body.name = "BuildanautRotationBody";
            Body.parent = transform;
            Body.localPosition = Vector3.zero;
            Body.localRotation = Quaternion.identity;
            
            // Includes inactive children and matches by name to rewire the tool attachment node,
            // the carry node and the camera focus bone.
            Transform[] children = gameObject.GetComponentsInChildren<Transform>(true);

            foreach (Transform child in children)
            {
                if (child.name == "Tool_Attachment_Node")
                {
                    Equipment.AttachmentNode = child;
                }
                else if (child.name == "CarryNode")
                {
                    Equipment.CarryNode = child;
                }
                else if (child.name == "Bip01")
                {
                    CameraTarget.Focus = child;
                }
            }

            Equipment.SetTool();
            
            // Ends any wardrobe subscription, so one clothing selection spawns once and stops
            // listening.
            Wardrobe(false);
        }

        public void Teleport(Transform point)
        {
            StartCoroutine(DoTeleport(point.position, point.rotation));
        }

        public void Teleport(Vector3 position, Quaternion rotation)
        {
            StartCoroutine(DoTeleport(position, rotation));
        }

        /// <summary>
        /// Holds the lock for the whole 3.25 s sequence: effect out, move after 1.25 s, effect in
        /// after one more second, then a final second. ForceUnlockControl at the end also clears
        /// locks taken meanwhile.
        /// </summary>
        private IEnumerator DoTeleport(Vector3 position, Quaternion rotation)
        {
            LockControl();

            UnityEngine.AnimatorStateInfo animatorStateInfo = Animator.AnimatorController.GetCurrentAnimatorStateInfo(0);
        
            GameManager.Instance.Spawner.Spawn(SpawnDirection.OUT, SpawnEffect.TELEPORT, Body, 1, false);

            yield return new WaitForSeconds(1.25f);

            transform.position = position;

            yield return new WaitForSeconds(1f);

            GameManager.Instance.Spawner.Spawn(SpawnDirection.IN, SpawnEffect.TELEPORT, Body, 1, false);

            yield return new WaitForSeconds(1f);

            ForceUnlockControl();
        }

        private void OnCurrentVoxelChange(TerrainObject terrainObject)
        {
            // Entering a fluid voxel starts swimming and records the fluid surface height that
            // Float measures against.
            if (!Swimming && TerrainManager.Instance.Palette.GetType(terrainObject.CurrentVoxelType) == VoxelTypes.FLUID)
            {
                Swimming = true;

                distY = terrainObject.CurrentBlock.GetHeight(terrainObject.Position, terrainObject.CurrentVoxelType).y;
                
                Animator.SetSwimmingState(true);
            }
            else if (Swimming && TerrainManager.Instance.Palette.GetType(terrainObject.CurrentVoxelType) != VoxelTypes.FLUID)
            {
                byte type = 0;
                float percent = 0;

                // On leaving fluid, the voxel one above is checked first.
                terrainObject.CurrentBlock.GetByteAndFloat(terrainObject.LocalVoxel.x, terrainObject.LocalVoxel.y + 1, terrainObject.LocalVoxel.z, ref type, ref percent, false);

                // If that voxel is fluid and at least half full, swimming continues; for example,
                // a fill of 0.4 ends swimming.
                if (type != 0 && percent >= 0.5f)
                {
                    if (TerrainManager.Instance.Palette.GetType(type) == VoxelTypes.FLUID)
                    {
                        return;
                    }
                }

                Swimming = false;

                distY = 0;
                
                Animator.SetSwimmingState(false);
            }
        }
    }
}
