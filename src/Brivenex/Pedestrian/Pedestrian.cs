/*
 * Simulates one city pedestrian. FixedUpdate runs a state machine on MotionState and moves the
 * CharacterController along the waypoint Path. Paths are requested from the Seeker; SetGoal asks
 * the Personality for a task, finds a matching structure and requests a route to it. Each path
 * callback stores the waypoints, sets the walking state and resets GoalCounter. FollowPath then
 * uses up the waypoints, and at the end it starts another walk, picks a new goal or deactivates
 * the pedestrian. Persistent data such as personality and IsHome lives in a Data record held by
 * the home structure and found through HomeKey and Key.
 */
using Brivenex.City;
using Brivenex.Customization;
using Brivenex.Audio;
using Brivenex.Effects;
using Brivenex.Pedestrian.Personality;
using Brivenex.City.Structure;
using Brivenex.UserInterface;
using Brivenex.UserInterface.Overhead;
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

namespace Brivenex.Pedestrian
{
    /// <summary>
    /// RequireComponent makes Unity add a CharacterController and a Seeker to any object that has
    /// this component, so the movement and path code can rely on both.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(Seeker))]
    public class Pedestrian : MonoBehaviour
    {
        /// <summary>
        /// Key selects this pedestrian's record inside its home. HomeKey selects the home HOUSE
        /// structure. GetData needs both.
        /// </summary>
        [SerializeField] public int Key;
        [SerializeField] public int HomeKey;

        /// <summary>
        /// Copied from the Data record by SetValues. It supplies GetTask for choosing goals and the
        /// Speed that MovementSpeed eases toward.
        /// </summary>
        [SerializeField] public Personality.Personality Personality;
        /// <summary>
        /// THINKING means standing still with no path to follow. The walking states hand over to
        /// the next step when FollowPath reaches the end of the path.
        /// </summary>
        [SerializeField] public MotionState MotionState = MotionState.THINKING;
        /// <summary>
        /// Cleared by each path callback that succeeds.
        /// </summary>
        [SerializeField] public bool UpdatingAction = false;

        [SerializeField] public CharacterController CharacterController;
        /// <summary>
        /// Found on the spawned body in Spawn. It stays null until then, and SetAnimatorSpeed
        /// checks for that.
        /// </summary>
        [DoNotSerialize] public Animator Animator;
        /// <summary>
        /// The spawned character model, kept as a child of this transform. Spawn replaces it, and
        /// the spawn effects act on it.
        /// </summary>
        [DoNotSerialize] public GameObject Body;
        [SerializeField] public Seeker Seeker;

        /// <summary>
        /// DestinationKey -1 with DestinationType NONE means the pedestrian is not heading into a
        /// structure. The ENTER_STRUCTURE check, OnPathComplete, SetExitTime and DisplayThought all
        /// look the destination up from this pair.
        /// </summary>
        [SerializeField] public int DestinationKey;
        [SerializeField] public StructureType DestinationType = StructureType.NONE;
        /// <summary>
        /// Index of the next Path element to reach. When it equals or passes Path.Length,
        /// FollowPath treats the path as finished.
        /// </summary>
        [SerializeField] public int WaypointIndex = 0;
        /// <summary>
        /// Copy of MoveDirection that can be serialized. FollowPath writes it, and OnDeserialized
        /// reads it back into MoveDirection.
        /// </summary>
        [SerializeField] public SerializableVector3 serializable_MoveDirection;
        [SerializeField] public float DistanceToWaypoint = 1.0f;

        /// <summary>
        /// Velocity in units per second. FollowPath and Move multiply it by fixedDeltaTime to get
        /// each tick's step.
        /// </summary>
        [DoNotSerialize] public Vector3 MoveDirection;
        /// <summary>
        /// Holds the vertical velocity while FollowPath rebuilds MoveDirection from the facing
        /// direction, so falling speed carries over from one tick to the next.
        /// </summary>
        [SerializeField] public float MoveDirectionY;

        /// <summary>
        /// RotationValue is the target yaw in degrees, set by Avoidance. FollowPath turns the
        /// transform toward it at RotationSpeed.
        /// </summary>
        [SerializeField] public float RotationSpeed = 10.0f;
        [SerializeField] public float RotationValue;

        /// <summary>
        /// Set from Physics.gravity.y in Initialize, so normally negative. It is added to the
        /// vertical velocity each tick while moving.
        /// </summary>
        [SerializeField] public float Gravity;
        /// <summary>
        /// Forward speed. Avoidance clamps it to 0.5..6 while an obstacle is detected and otherwise
        /// eases it toward Personality.Speed.
        /// </summary>
        [SerializeField] public float MovementSpeed;
        /// <summary>
        /// True when the last CharacterController.Move reported a collision below.
        /// </summary>
        [SerializeField] public bool Grounded;
        [SerializeField] public LayerMask AvoidanceLayers;

        /// <summary>
        /// Only written by SetRange.
        /// </summary>
        [SerializeField] public bool NearPlayer;
        /// <summary>
        /// StuckCheck counts ticks without progress. LastPosition is the last point where progress
        /// was recorded.
        /// </summary>
        [SerializeField] public int StuckCheck;
        [SerializeField] public SerializableVector3 LastPosition;

        [SerializeField] public SerializableVector3[] Path;
        /// <summary>
        /// Lets Avoidance do its work only on every fourth call.
        /// </summary>
        [SerializeField] public int AvoidanceCounter;

        /// <summary>
        /// Counts goal attempts in a row. Above 5, DetermineGoal falls back to a random walk. Above
        /// 6, a failed path deactivates the pedestrian. It is reset when a path with more than one
        /// point arrives, and by ExitStructure, Activate, Deactivate and Remove.
        /// </summary>
        [SerializeField] public int GoalCounter = 0;
        /// <summary>
        /// Counts reports that a goal was unavailable. DisplayThought reacts at 3 and at 10. It is
        /// reset when the pedestrian arrives home.
        /// </summary>
        [SerializeField] public int GoalUnavailableCounter = 0;
        /// <summary>
        /// Counts finished random or point walks. Up to three more random walks follow before a new
        /// goal is chosen. ExitStructure resets it.
        /// </summary>
        [SerializeField] public int LoopCounter = 0;

        /// <summary>
        /// Set when a GO_HOME path completes. Deactivate copies it into the Data record.
        /// </summary>
        [SerializeField] public bool IsHome;

        /// <summary>
        /// Animator parameter hash for "MovementSpeed", computed once in Initialize and read by
        /// SetAnimatorSpeed.
        /// </summary>
        public int HashMovementSpeed = 0;

        /// <summary>
        /// Stores both keys, caches gravity and the animator hash, then copies the Personality from
        /// the Data record if the home still exists.
        /// </summary>
        public void Initialize(int key, int homeKey)
        {
            Key = key;
            HomeKey = homeKey;

            Gravity = Physics.gravity.y;
            HashMovementSpeed = Animator.StringToHash("MovementSpeed");

            SetValues(GetData());
        }

        #region Serialization

        /// <summary>
        /// After a load, links the Data record back to this component, rebuilds the body from its
        /// character sheet and restores the personality. MoveDirection is restored from its
        /// serializable copy even when no Data record is found.
        /// </summary>
        void OnDeserialized()
        {
            Data data = GetData();
            if (data != null)
            {
                data.Pedestrian = this;
                Spawn(data.CharacterSheet);
                SetValues(data);
            }

            MoveDirection = (Vector3)serializable_MoveDirection;
        }

        #endregion

        #region Unity
        /// <summary>
        /// Removes any overhead icons attached to this transform, so icons added by DisplayThought
        /// and DisplayMood do not outlive the pedestrian. Unity calls this before the object is
        /// destroyed.
        /// </summary>
        void OnDisable()
        {
            UserInterface.UserInterface.Instance.Overhead.Remove(transform);
        }
        #endregion

        #region FixedUpdate

        void FixedUpdate()
        {
            switch (MotionState)
            {
                // While THINKING, the pedestrian only moves when airborne: gravity builds up and
                // Move runs until a collision below sets Grounded. The walk animation is forced to
                // zero.
                case MotionState.THINKING:
                    if (!Grounded)
                    {
                        MoveDirection.y += Gravity * Time.fixedDeltaTime;
                        Move();
                    }
                    SetAnimatorSpeed(true);
                    break;
                // Each state that follows a path drives the animation from the controller's actual
                // horizontal velocity.
                case MotionState.MOVE_TO_POINT:
                    FollowPath();
                    SetAnimatorSpeed(false);
                    break;
                case MotionState.GO_HOME:
                    FollowPath();
                    SetAnimatorSpeed(false);
                    break;
                // The target structure is checked again every tick. If it no longer exists or is
                // being destroyed, the walk is dropped and a new goal is chosen.
                case MotionState.ENTER_STRUCTURE:
                    City.Structure.Data destination = CityControl.Instance.StructureControl.GetStructure(DestinationKey, DestinationType);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        MotionState = MotionState.THINKING;
                        DetermineGoal();
                    }
                    else
                    {
                        FollowPath();
                        SetAnimatorSpeed(false);
                    }
                    break;
                case MotionState.EXIT_STRUCTURE:
                    FollowPath();
                    SetAnimatorSpeed(false);
                    break;
                case MotionState.MOVE_TO_SIT:
                    FollowPath();
                    SetAnimatorSpeed(false);
                    break;
                // Returns to THINKING straight away without turning.
                case MotionState.ROTATE_TO_SIT:
                    MotionState = MotionState.THINKING;
                    break;
            }
        }

        /// <summary>
        /// Runs only while the controller is enabled. Example: with Gravity -9.81 and a step of
        /// 0.02, each tick lowers the vertical velocity by about 0.196 before this call.
        /// </summary>
        void Move()
        {
            if (CharacterController.enabled == true)
            {
                Grounded = ((CharacterController.Move(MoveDirection * Time.fixedDeltaTime) & CollisionFlags.Below) != 0);
            }
        }

        /// <summary>
        /// Advances along Path by one physics tick. At the end of the path it hands over to the
        /// next step according to the current state.
        /// </summary>
        void FollowPath()
        {
            // An empty path or a missing controller makes this a no-op. Clearing Path at the end
            // of a walk relies on this check to stop further movement.
            if (Path.Length <= 0 || CharacterController == null) return;

            // Past the last waypoint. The pedestrian is stopped, the state that just finished is
            // handled, and Path is cleared.
            if (WaypointIndex >= Path.Length)
            {
                MoveDirection = Vector3.zero;
                CharacterController.Move(MoveDirection * Time.fixedDeltaTime);

                // Example: LoopCounter goes 1, 2, 3 and each time starts another random walk. On
                // the fourth completion it is 4, so DetermineGoal picks a real goal.
                if (MotionState == MotionState.MOVE_TO_POINT)
                {
                    MotionState = MotionState.THINKING;

                    LoopCounter++;
                    if (LoopCounter <= 3)
                    {
                        SetPath();
                    }
                    else
                    {
                        DetermineGoal();
                    }
                }
                else if (MotionState == MotionState.EXIT_STRUCTURE)
                {
                    MotionState = MotionState.THINKING;
                    DetermineGoal();
                }
                else if (MotionState == MotionState.GO_HOME)
                {
                    IsHome = true;
                    GoalUnavailableCounter = 0;
                    MotionState = MotionState.THINKING;
                    Deactivate(true);
                }
                else if (MotionState == MotionState.ENTER_STRUCTURE)
                {
                    MotionState = MotionState.THINKING;
                    SetExitTime();
                    Deactivate(true);
                }

                Path = new SerializableVector3[0];
                return;
            }

            // Updates RotationValue and MovementSpeed before this tick's turn and step use them.
            Avoidance();

            // With RotationSpeed 10 and a step of 0.02, t is 0.2, so each tick covers a fifth of
            // the remaining angle.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(Vector3.up * RotationValue), RotationSpeed * Time.fixedDeltaTime);

            // Horizontal velocity is rebuilt from the facing direction and speed. The stored
            // vertical part is kept and gravity added to it.
            MoveDirectionY = MoveDirection.y;
            MoveDirection = transform.forward * MovementSpeed;
            MoveDirection.y = MoveDirectionY + Gravity * Time.fixedDeltaTime;

            CollisionFlags flags = CharacterController.Move(MoveDirection * Time.fixedDeltaTime);
            Grounded = ((flags & CollisionFlags.Below) != 0);

            // Reaching a waypoint moves to the next one and returns early, so that tick neither
            // checks for being stuck nor updates the serialized MoveDirection.
            if (Vector3.Distance(transform.position, Path[WaypointIndex]) < DistanceToWaypoint)
            {
                WaypointIndex++;
                return;
            }
            else
            {
                // Being airborne always counts as no progress. On the ground, only a move of more
                // than 0.1 from LastPosition resets the counter, so a slow creep adds up until it
                // passes 0.1.
                if (Grounded == false)
                {
                    StuckCheck++;
                }
                else
                {
                    if (Vector3.Distance(transform.position, (Vector3)LastPosition) > 0.1f)
                    {
                        LastPosition = (SerializableVector3)transform.position;
                        StuckCheck = 0;
                    }
                    else
                    {
                        StuckCheck++;
                    }
                }

                // After 31 ticks without progress (0.62 s at a 0.02 step), the pedestrian is
                // placed on the waypoint and the index advances. StuckCheck is cleared only by a
                // later grounded tick that has moved away from LastPosition.
                if (StuckCheck > 30)
                {
                    transform.position = Path[WaypointIndex];
                    WaypointIndex++;
                }
            }

            serializable_MoveDirection = (SerializableVector3)MoveDirection;
        }

        /// <summary>
        /// Requests a random walk biased toward a point 10 units ahead. Search length and spread
        /// are in the path library's own units, and aimStrength 0.75 weights the bias. The last
        /// StartPath argument is the graph mask.
        /// </summary>
        public void SetPath()
        {
            Pathfinding.RandomPath random = Pathfinding.RandomPath.Construct(transform.position, 50000);
            random.spread = 10000;
            random.aimStrength = 0.75f;
            random.aim = transform.position + transform.forward * 10.0f;

            Seeker.StartPath(random, OnPathComplete_Random, 2);
        }

        /// <summary>
        /// Requests a route to a point. The result goes to OnPathComplete, which adds a door path
        /// when a destination structure is set.
        /// </summary>
        public void SetPath(Vector3 point)
        {
            Seeker.StartPath(transform.position, point, OnPathComplete, 2);
        }

        /// <summary>
        /// Same as the point route, but the result goes to OnPathComplete_Home.
        /// </summary>
        public void SetPath_Home(Vector3 point)
        {
            Seeker.StartPath(transform.position, point, OnPathComplete_Home, 2);
        }

        /// <summary>
        /// On success, the destination's door path is appended so the walk ends inside the
        /// structure. Index 1 skips the start point. The state becomes ENTER_STRUCTURE if a
        /// destination is set, otherwise MOVE_TO_POINT. A path with one point or fewer leaves the
        /// state unchanged. On failure, another goal is tried unless more than 6 attempts have been
        /// made.
        /// </summary>
        public void OnPathComplete(Pathfinding.Path complete)
        {
            if (!complete.error)
            {
                City.Structure.Data destination = CityControl.Instance.StructureControl.GetStructure(DestinationKey, DestinationType);
                if (destination != null)
                {
                    complete.vectorPath.AddRange(destination.GetPathToDoor());
                }

                Path = SerializableVector3.ToSerializableVector3Array(complete.vectorPath.ToArray());

                if (Path.Length > 1)
                {
                    WaypointIndex = 1;

                    if (destination != null)
                    {
                        MotionState = MotionState.ENTER_STRUCTURE;
                    }
                    else
                    {
                        MotionState = MotionState.MOVE_TO_POINT;
                    }

                    GoalCounter = 0;
                }

                UpdatingAction = false;
            }
            else
            {
                if (GoalCounter > 6)
                {
                    Deactivate(false);
                }
                else
                {
                    DetermineGoal();
                }
            }
        }

        /// <summary>
        /// Index 2 skips the first two points. Example: a path of exactly two points leaves
        /// WaypointIndex equal to Length, so the next FollowPath counts the walk as finished at
        /// once.
        /// </summary>
        public void OnPathComplete_Random(Pathfinding.Path complete)
        {
            if (!complete.error)
            {
                Path = SerializableVector3.ToSerializableVector3Array(complete.vectorPath.ToArray());

                if (Path.Length > 1)
                {
                    WaypointIndex = 2;
                    MotionState = MotionState.MOVE_TO_POINT;

                    GoalCounter = 0;
                }

                UpdatingAction = false;
            }
            else
            {
                if (GoalCounter > 6)
                {
                    Deactivate(false);
                }
                else
                {
                    DetermineGoal();
                }
            }
        }

        /// <summary>
        /// The home is looked up again because it may have been removed while the path was
        /// computed. Without it the pedestrian is removed without a fade. Otherwise its door path
        /// is appended and the state becomes GO_HOME.
        /// </summary>
        public void OnPathComplete_Home(Pathfinding.Path complete)
        {
            if (!complete.error)
            {
                City.Structure.Data destination = GetHome();
                if (destination == null)
                {
                    Deactivate(false);
                    return;
                }

                complete.vectorPath.AddRange(destination.GetPathToDoor());

                Path = SerializableVector3.ToSerializableVector3Array(complete.vectorPath.ToArray());

                if (Path.Length > 1)
                {
                    WaypointIndex = 1;
                    MotionState = MotionState.GO_HOME;

                    GoalCounter = 0;
                }

                UpdatingAction = false;
            }
            else
            {
                if (GoalCounter > 6)
                {
                    Deactivate(false);
                }
                else
                {
                    DetermineGoal();
                }
            }
        }

        /// <summary>
        /// Works only every fourth call. It starts from the direction to the current waypoint and
        /// casts rays from one unit above the feet. Obstacles ahead or to the left turn it right,
        /// obstacles to the right turn it left, and each hit lowers speed by fixedDeltaTime,
        /// clamped to 0.5..6.
        /// </summary>
        private void Avoidance()
        {
            AvoidanceCounter++;
            if (AvoidanceCounter < 4) return;

            AvoidanceCounter = 0;

            bool avoiding = false;
            Vector3 direction = (Path[WaypointIndex] - transform.position).normalized;

            Vector3 origin = transform.position + (Vector3.up * 1.0f);

            // The straight-ahead ray reaches 2 units. RotateTowards takes radians, so 10 times a
            // 0.02 step turns up to 0.2 rad.
            if (Physics.Raycast(origin, transform.forward, 2.0f, AvoidanceLayers))
            {
                direction = Vector3.RotateTowards(direction, transform.right, 10.0f * Time.fixedDeltaTime, 0.0f);
                MovementSpeed = Mathf.Clamp(MovementSpeed -= Time.fixedDeltaTime, 0.5f, 6.0f);
                avoiding = true;
            }

            // The left-front ray reaches 1 unit. If a sharper left ray also hits within 0.5, the
            // turn right doubles from 25 to 50 times fixedDeltaTime.
            if (Physics.Raycast(origin, transform.forward + (-transform.right * 0.25f), 1.0f, AvoidanceLayers))
            {
                MovementSpeed = Mathf.Clamp(MovementSpeed -= Time.fixedDeltaTime, 0.5f, 6.0f);
                avoiding = true;

                if (Physics.Raycast(origin, transform.forward + (-transform.right), 0.5f, AvoidanceLayers))
                {
                    direction = Vector3.RotateTowards(direction, transform.right, 50.0f * Time.fixedDeltaTime, 0.0f);
                }
                else
                {
                    direction = Vector3.RotateTowards(direction, transform.right, 25.0f * Time.fixedDeltaTime, 0.0f);
                }
            }
            else if (Physics.Raycast(origin, transform.forward + (transform.right * 0.25f), 1.0f, AvoidanceLayers))
            {
                MovementSpeed = Mathf.Clamp(MovementSpeed -= Time.fixedDeltaTime, 0.5f, 6.0f);
                avoiding = true;

                if (Physics.Raycast(origin, transform.forward + (transform.right), 0.5f, AvoidanceLayers))
                {
                    direction = Vector3.RotateTowards(direction, -transform.right, 50.0f * Time.fixedDeltaTime, 0.0f);
                }
                else
                {
                    direction = Vector3.RotateTowards(direction, -transform.right, 25.0f * Time.fixedDeltaTime, 0.0f);
                }
            }

            // Only the yaw of the chosen direction is used. FollowPath turns toward it over
            // several ticks.
            RotationValue = Quaternion.LookRotation(direction).eulerAngles.y;

            // With no obstacle, speed eases toward the personality speed by 3 times fixedDeltaTime
            // per call, for example 0.06 at a 0.02 step.
            if(avoiding == false)
                MovementSpeed = Mathf.MoveTowards(MovementSpeed, Personality.Speed, 3.0f * Time.fixedDeltaTime);
        }
        #endregion

        #region Structures
        /// <summary>
        /// Returns this pedestrian's record from its home house, or null when the home no longer
        /// exists.
        /// </summary>
        public Data GetData()
        {
            City.Structure.Data home = CityControl.Instance.StructureControl.GetStructure(HomeKey, StructureType.HOUSE);
            if(home != null)
            {
                return home.GetData(Key);
            }
            return null;
        }

        public City.Structure.Data GetHome()
        {
            return CityControl.Instance.StructureControl.GetStructure(HomeKey, StructureType.HOUSE);
        }
         
        #endregion

        #region Happiness
        /// <summary>
        /// Maps a structure's Influence to 0..1. For example, 40 gives 0.4 and 250 is clamped to 1.
        /// The argument must not be null.
        /// </summary>
        public float GetHappinessAdjustment(City.Structure.Data data)
        {
            return Mathf.Clamp(data.Influence / 100.0f, 0.0f, 1.0f);
        }

        #endregion

        #region Structure
        /// <summary>
        /// Books the exit for the current hour plus 1 to 3 (the integer upper bound is exclusive)
        /// at minute 0 to 59. Nothing is booked if the destination or the record is missing.
        /// </summary>
        private void SetExitTime()
        {
            City.Structure.Data destination = CityControl.Instance.StructureControl.GetStructure(DestinationKey, DestinationType);
            if (destination != null)
            {
                Data data = GetData();
                if (data != null)
                {
                    CityControl.Instance.StructureControl.Assign_ExitTime(destination, data, CityControl.Instance.WeatherSystem.HourCounter + UnityEngine.Random.Range(1, 4), UnityEngine.Random.Range(0, 60));
                }
            }
        }
        #endregion

        #region Personality
        /// <summary>
        /// A null record leaves the current Personality unchanged.
        /// </summary>
        void SetValues(Data data)
        {
            if (data != null)
            {
                Personality = data.Personality;
            }
        }
        #endregion

        #region Range
        public void SetRange(bool state)
        {
            if (state == true)
            {
                NearPlayer = true;
            }
            else
            {
                NearPlayer = false;
            }
        }
        #endregion

        #region State and Action Management
        /// <summary>
        /// Starts walking out along a path supplied by the structure. Index 2 skips the first two
        /// points. The destination and loop counters are cleared so the next goal starts fresh.
        /// </summary>
        public void ExitStructure(Vector3[] path)
        {
            LoopCounter = 0;
            IsHome = false;

            Path = SerializableVector3.ToSerializableVector3Array(path);
            WaypointIndex = 2;
            MotionState = MotionState.EXIT_STRUCTURE;

            DestinationKey = -1;
            DestinationType = StructureType.NONE;
            GoalCounter = 0;
        }

        /// <summary>
        /// If the Seeker is still busy, waits for it through GoalLoop. Otherwise each attempt
        /// raises GoalCounter. Example: attempts 1 to 5 call SetGoal and attempt 6 starts a random
        /// walk. If that fails, attempt 7 starts another, and if that also fails, GoalCounter 7 is
        /// above 6 and the pedestrian is deactivated.
        /// </summary>
        void DetermineGoal()
        {
            if (!Seeker.IsDone())
            {
                StartCoroutine(GoalLoop());
            }
            else
            {
                GoalCounter++;
                if (GoalCounter > 5)
                {
                    SetPath();
                }
                else
                {
                    SetGoal();
                }
            }
        }

        /// <summary>
        /// Checks the Seeker once per frame until its current request is done, then tries again.
        /// </summary>
        IEnumerator GoalLoop()
        {
            while (!Seeker.IsDone()) yield return null;

            DetermineGoal();
        }

        /// <summary>
        /// SetGoal and DetermineGoal call each other when a target is missing. The recursion stops
        /// because every call raises GoalCounter until the random-walk fallback is taken.
        /// </summary>
        void SetGoal()
        {
            Task task = Personality.GetTask();

            // Cleared first so a failed task does not leave an older destination for
            // OnPathComplete and the ENTER_STRUCTURE check to find.
            DestinationKey = -1;
            DestinationType = StructureType.NONE;

            City.Structure.Data destination = null;
            switch (task)
            {
                // The icon appears only on the first attempt, so retries do not stack icons.
                case Task.WANDER:
                    SetPath();
                    if (GoalCounter == 1) UserInterface.UserInterface.Instance.Overhead.Add(transform, new Vector3(0.0f, 2.5f, 0.0f), IconType.STRUCTURE, 0, 10.0f, new Color(0.2f, 0.6f, 0.0f));
                    return;

                // If the home is missing this breaks with destination still null, and the check
                // after the switch tries another goal.
                case Task.HOME:
                    City.Structure.Data go_home = GetHome();
                    if (go_home != null)
                    {
                        SetPath_Home(go_home.GetPathEnd());
                        if (GoalCounter == 1) UserInterface.UserInterface.Instance.Overhead.Add(transform, new Vector3(0.0f, 2.5f, 0.0f), IconType.STRUCTURE, 1, 10.0f, new Color(0.2f, 0.6f, 0.0f));
                        return;
                    }
                    break;

                // Each structure task follows the same pattern. It finds the nearest structure of
                // that type; if none exists or it is being destroyed, a sad thought is shown only
                // on the first attempt and another goal is tried. Otherwise it records the
                // destination, shows the task's thought and requests a path after the switch.
                case Task.GROCERY_STORE:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.GROCERY_STORE);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(2, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(2, true);
                    break;

                case Task.DEPARTMENT_STORE:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.DEPARTMENT_STORE);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(3, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(3, true);
                    break;

                case Task.POLICE_STATION:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.POLICE_STATION);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(4, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(4, true);
                    break;

                case Task.FIRE_STATION:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.FIRE_STATION);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(5, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(5, true);
                    break;

                case Task.HOSPITAL:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.HOSPITAL);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(6, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(6, true);
                    break;

                case Task.RECYCLING_PLANT:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.RECYCLING_PLANT);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(7, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(7, true);
                    break;

                case Task.RESTAURANT:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.RESTAURANT);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(8, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(8, true);
                    break;

                case Task.ENERTAINMENT:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.ENTERTAINMENT);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(9, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(9, true);
                    break;

                case Task.SALON:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.SALON);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(10, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(10, true);
                    break;

                case Task.SCHOOL:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.SCHOOL);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(11, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(11, true);
                    break;

                // This task targets PARK structures.
                case Task.NATURE:
                    destination = CityControl.Instance.StructureControl.GetNearest(transform.position, StructureType.PARK);
                    if (destination == null || destination.Structure.Destroying)
                    {
                        if (GoalCounter == 1) DisplayThought(12, false);
                        DetermineGoal();
                        return;
                    }
                    DestinationKey = destination.Key;
                    DestinationType = destination.StructureType;
                    DisplayThought(12, true);
                    break;
            }

            // Reached by HOME without a home, and by any task not listed above, since destination
            // stays null.
            if(destination == null || destination.Structure.Destroying)
            {
                DetermineGoal();
            }
            else
            {
                SetPath(destination.GetPathEnd());
            }
        }

        /// <summary>
        /// A found destination raises happiness by 2.5, or by 1.0 once more than one goal was
        /// unavailable, plus the destination's influence adjustment. Example: Influence 40 with
        /// counter 0 gives 2.9. When UpdateHappiness returns true the mood icon is shown, otherwise
        /// a green task icon.
        /// </summary>
        void DisplayThought(int index, bool state)
        {
            Data data = GetData();
            if (data == null) return;

            if (state == true)
            {
                if (GoalUnavailableCounter <= 1)
                {
                    if (data.Personality.UpdateHappiness(2.5f + GetHappinessAdjustment(CityControl.Instance.StructureControl.GetStructure(DestinationKey, DestinationType))))
                    {
                        DisplayMood(data.Personality.MoodState);
                    }
                    else
                    {
                        UserInterface.UserInterface.Instance.Overhead.Add(transform, new Vector3(0.0f, 2.5f, 0.0f), IconType.STRUCTURE, index, 10.0f, new Color(0.2f, 0.6f, 0.0f));
                    }
                }
                else
                {
                    if (data.Personality.UpdateHappiness(1.0f + GetHappinessAdjustment(CityControl.Instance.StructureControl.GetStructure(DestinationKey, DestinationType))))
                    {
                        DisplayMood(data.Personality.MoodState);
                    }
                    else
                    {
                        UserInterface.UserInterface.Instance.Overhead.Add(transform, new Vector3(0.0f, 2.5f, 0.0f), IconType.STRUCTURE, index, 10.0f, new Color(0.2f, 0.6f, 0.0f));
                    }
                }
            }
            else
            {
                // Exactly the 3rd and 10th unavailable reports lower happiness, by 1 and 2.5 minus
                // the home's influence adjustment. Example: a home with Influence 100 makes the
                // 3rd report net 0. Other reports show an orange task icon.
                GoalUnavailableCounter++;
                if (GoalUnavailableCounter == 3)
                {
                    if (data.Personality.UpdateHappiness(-1.0f + GetHappinessAdjustment(GetHome())))
                    {
                        DisplayMood(data.Personality.MoodState);
                    }
                    else
                    {
                        DisplayMood(MoodState.CONFUSED);
                    }
                }
                else if (GoalUnavailableCounter == 10)
                {
                    if (data.Personality.UpdateHappiness(-2.5f + GetHappinessAdjustment(GetHome())))
                    {
                        DisplayMood(data.Personality.MoodState);
                    }
                    else
                    {
                        DisplayMood(MoodState.SAD);
                    }
                }
                else
                {
                    UserInterface.UserInterface.Instance.Overhead.Add(transform, new Vector3(0.0f, 2.5f, 0.0f), IconType.STRUCTURE, index, 10.0f, new Color(0.9f, 0.6f, 0.1f));
                }

            }
        }

        /// <summary>
        /// Maps a mood to an icon index and colour. A mood not listed keeps index 0 and black.
        /// </summary>
        private void DisplayMood(MoodState moodState)
        {
            int index = 0;
            Color color = Color.black;

            switch (moodState)
            {
                case MoodState.LOVE:
                    index = 0;
                    color = new Color(0.9f, 0.2f, 1.0f);
                    break;
                case MoodState.VERY_HAPPY:
                    index = 1;
                    color = new Color(1.0f, 0.6f, 0.0f);
                    break;
                case MoodState.HAPPY:
                    index = 2;
                    color = new Color(1.0f, 0.8f, 0.0f);
                    break;
                case MoodState.CONTENT:
                    index = 3;
                    color = new Color(0.0f, 0.7f, 1.0f);
                    break;
                case MoodState.ANGRY:
                    index = 4;
                    color = new Color(0.7f, 0.2f, 0.1f);
                    break;
                case MoodState.VERY_ANGRY:
                    index = 5;
                    color = new Color(0.6f, 0.1f, 0.1f);
                    break;
                case MoodState.CONFUSED:
                    index = 6;
                    color = new Color(0.9f, 0.6f, 0.1f);
                    break;
                case MoodState.SAD:
                    index = 7;
                    color = new Color(0.0f, 0.3f, 1.0f);
                    break;
            }

            UserInterface.UserInterface.Instance.Overhead.Add(transform, new Vector3(0.0f, 2.5f, 0.0f), IconType.MOOD, index, 10.0f, color);
        }
        #endregion

        #region Animation
        /// <summary>
        /// True forces the speed parameter to zero. False uses only the horizontal velocity, so
        /// falling does not play the walk animation.
        /// </summary>
        void SetAnimatorSpeed(bool state)
        {
            if (Animator == null) return;

            if (state == true)
            {
                Animator.SetFloat(HashMovementSpeed, 0.0f);
            }
            else
            {
                Animator.SetFloat(HashMovementSpeed, new Vector3(CharacterController.velocity.x, 0.0f, CharacterController.velocity.z).magnitude);
            }
        }
        #endregion

        #region Activate and Deactivate
        /// <summary>
        /// Resets goal state and shows the body appearing. The fade version also plays the
        /// door-close sound.
        /// </summary>
        public void Activate(bool fade)
        {
            GoalCounter = 0;

            MotionState = MotionState.THINKING;
            SetAnimatorSpeed(true);

            if (fade == true)
            {
                GameManager.Instance.Spawner.Spawn(SpawnDirection.IN, SpawnEffect.FADE, Body.gameObject, 1.0f, true);
                MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Door_Close, transform);
            }
            else
            {
                GameManager.Instance.Spawner.Spawn(SpawnDirection.IN, SpawnEffect.TELEPORT, Body.gameObject, 1.0f, true);
            }     
        }

        /// <summary>
        /// Shows the body leaving and writes IsHome back to the Data record. That record outlives
        /// this object, which Destroy removes at the end of the frame.
        /// </summary>
        public void Deactivate(bool fade)
        {
            GoalCounter = 0;

            MotionState = MotionState.THINKING;
            SetAnimatorSpeed(true);

            if (fade == true)
            {
                GameManager.Instance.Spawner.Spawn(SpawnDirection.OUT, SpawnEffect.FADE, Body.gameObject, 1.0f, true);
                MasterAudio.PlaySound3DFollowTransformAndForget(AudioData.Door_Open, transform);
            }
            else
            {
                GameManager.Instance.Spawner.Spawn(SpawnDirection.OUT, SpawnEffect.TELEPORT, Body.gameObject, 1.0f, true);
            }

            Data data = GetData();
            if (data != null)
            {
                data.IsHome = IsHome;
            }

            Destroy(gameObject);
        }
        #endregion

        #region Spawn and Remove from Building
        /// <summary>
        /// Replaces the visible body with one built from the character sheet.
        /// </summary>
        public void Spawn(CharacterSheet characterSheet)
        {
            // The second test compares references rather than using Unity's overloaded null check,
            // so a body that was destroyed but still referenced also reaches Destroy.
            if (Body != null || !object.Equals(Body, null))
            {
                Destroy(Body);
            }

            Body = CharacterSpawner.Instance.Spawn(characterSheet, true).gameObject;
            Body.transform.parent = transform;
            Body.transform.localPosition = Vector3.zero;
            Body.transform.localRotation = Quaternion.identity;
            // The body is centred on this transform and scaled uniformly by the sheet's Size.
            Body.transform.localScale = Vector3.one * characterSheet.Size;
            Body.gameObject.SetActive(true);

            // Rebind resets the animator on the new body. Layer 2 is given zero weight.
            Animator = Body.gameObject.GetComponentInChildren(typeof(Animator)) as Animator;
            Animator.Rebind();
            Animator.SetLayerWeight(2, 0.0f);

            // If the body carries a Container, its Remove is called.
            Container costume = Body.GetComponent(typeof(Container)) as Container;
            if (costume != null)
            {
                costume.Remove();
            }

            // Passing true includes inactive children, so every descendant named "Jetpack" is
            // destroyed even when hidden.
            Transform[] children = Body.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].name == "Jetpack")
                {
                    Destroy(children[i].gameObject);
                }
            }
        }

        /// <summary>
        /// Like Deactivate without a fade, but IsHome is not written back to the Data record.
        /// </summary>
        public void Remove()
        {
            GoalCounter = 0;

            MotionState = MotionState.THINKING;
            SetAnimatorSpeed(true);

            GameManager.Instance.Spawner.Spawn(SpawnDirection.OUT, SpawnEffect.TELEPORT, Body.gameObject, 1.0f, true);
          
            Destroy(gameObject);
        }

        #endregion
    }
}
