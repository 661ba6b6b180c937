/*
 * Drives one traffic vehicle along a chain of Node waypoints. Update sets the speed, steers toward
 * NextNode, moves the CharacterController and takes NextNode.GetNextNode() once the vehicle is
 * inside NextNodeThreshold. FixedUpdate sweeps ahead for obstacles, runs the crash and stuck
 * timers and tilts the body to the ground. The two loops share StopRequired, StopMoving,
 * VehicleHit and TrafficDirector: FixedUpdate clears StopRequired each step and sets it again on
 * detection, then Update applies traffic-light rules before it chooses to accelerate or brake. A
 * vehicle with no NextNode, or one stopped without a director for StuckDestroyTimerMax seconds,
 * unregisters from city traffic and destroys itself.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

namespace Brivenex.City.Traffic
{
    public class Vehicle : MonoBehaviour
    {

        [SerializeField]
        public int Key;
        [SerializeField]
        public VehicleType VehicleType;
        [DoNotSerialize]
        public Transform Body;
        [DoNotSerialize]
        public CharacterController CharacterController;
        [DoNotSerialize]
        public Collider Collider;
        [DoNotSerialize]
        public Collider ColliderOnCrash;
        [DoNotSerialize]
        public Transform Wheel_FrontLeft;
        [DoNotSerialize]
        public Transform Wheel_FrontRight;
        [DoNotSerialize]
        public Transform Wheel_RearLeft;
        [DoNotSerialize]
        public Transform Wheel_RearRight;
        [DoNotSerialize]
        public Axis WheelAxis;
        /// <summary>
        /// Degrees of wheel spin per frame for each unit of Velocity, not scaled by frame time;
        /// e.g. Velocity 5 with multiplier 1 turns each wheel 5 degrees every frame.
        /// </summary>
        [DoNotSerialize]
        public float WheelRotationMultiplier = 1f;
        [DoNotSerialize]
        public Transform[] Lights_Front;
        [DoNotSerialize]
        public Transform[] Lights_Rear;
        [DoNotSerialize]
        public Transform[] Lights_BlinkerRight;
        [DoNotSerialize]
        public Transform[] Lights_BlinkerLeft;
        /// <summary>
        /// Seconds between blinker toggles in ProcessBlinkers.
        /// </summary>
        [DoNotSerialize]
        public float BlinkerSpeed = 0.2f;
        [DoNotSerialize]
        public bool FrontLightsEnabled;

        [SerializeField]
        public Node NextNode;
        /// <summary>
        /// World distance at which NextNode counts as reached and the following node is taken.
        /// </summary>
        [SerializeField]
        public float NextNodeThreshold = 1f;

        [DoNotSerialize]
        public LayerMask DetectionLayers;
        [DoNotSerialize]
        public Transform DetectionCastPoint;
        /// <summary>
        /// Length of the radius-1 sphere sweep that FixedUpdate casts every step to find obstacles
        /// ahead.
        /// </summary>
        [DoNotSerialize]
        public float Detection_CastDistance = 2f;
        /// <summary>
        /// A non-vehicle hit closer than this to DetectionCastPoint sets StopMoving, so Stop zeroes
        /// the speed instead of braking.
        /// </summary>
        [DoNotSerialize]
        public float Detection_MinimumDistance = 1f;
        /// <summary>
        /// Reach of the ray and capsule casts, which are used only while a traffic director is
        /// assigned.
        /// </summary>
        [DoNotSerialize]
        public float Detection_IntersectionCastDistance = 11f;
        /// <summary>
        /// Vehicle found ahead by the last sweep. Update matches its speed, and CanSeeVehicle on
        /// other vehicles reads it to tell whether this one is queued behind them.
        /// </summary>
        [DoNotSerialize]
        public Vehicle VehicleHit;
        /// <summary>
        /// After a vehicle is found, FixedUpdate skips its sweeps until this timer reaches
        /// Detection_WaitTime, a random 0.05 to 0.25 seconds.
        /// </summary>
        [DoNotSerialize]
        private float Detection_WaitTimer = 0f;
        [DoNotSerialize]
        private float Detection_WaitTime = 0f;
        /// <summary>
        /// Reset at the start of every FixedUpdate. Any detection or light rule that sets it makes
        /// Update brake instead of accelerate.
        /// </summary>
        [DoNotSerialize]
        public bool StopRequired = false;
        /// <summary>
        /// Makes Stop zero Velocity at once. Apart from Awake, only DriveThroughIntersection clears
        /// it.
        /// </summary>
        [DoNotSerialize]
        public bool StopMoving = false;

        [DoNotSerialize]
        public float AccelerationRate = 2f;
        /// <summary>
        /// Multiplier on AccelerationRate when slowing down; with the defaults 2 × 2, speed drops
        /// by 4 per second and rises by 2.
        /// </summary>
        [DoNotSerialize, Range(1f, 5f)]
        public float DecelerationPercentage = 2f;
        /// <summary>
        /// Start replaces it with the city speed limit, and FixedUpdate overwrites it with the
        /// VelocityMax of any vehicle found ahead.
        /// </summary>
        [DoNotSerialize]
        public float VelocityMax = 5f;
		[DoNotSerialize]
		private float VelocityMaxOriginal;
        [DoNotSerialize]
        public float VelocityMin = 0f;
        [DoNotSerialize]
        public float Velocity = 0f;

        [DoNotSerialize]
        public float StuckDestroyTimerMax = 5f;
        [DoNotSerialize]
        private float StuckDestroyTimer;

        /// <summary>
        /// While set, Update neither accelerates nor brakes, so the vehicle keeps its last
        /// Velocity. CrashOverCheck clears it.
        /// </summary>
        [DoNotSerialize]
        public bool CrashDetected = false;
        [DoNotSerialize]
        public float TimetoWaitAfterCrash = 4f;
        [DoNotSerialize]
        private float TimetoWaitAfterCrashTimer;
        [DoNotSerialize]
        public int Crashes;

        Vector3 upDirection;
        /// <summary>
        /// Smoothed ground normal kept between GroundAlign calls so the body tilt eases toward each
        /// new estimate.
        /// </summary>
        Vector3 currentNormal;
        Vector3 groundRotation;

        [DoNotSerialize]
        public float RotationSpeed = 3.5f;

        [DoNotSerialize]
        public Director TrafficDirector;
        /// <summary>
        /// Seconds since a director last called AssignTrafficDirector, counted only while none is
        /// assigned. A director is accepted only after this exceeds TrafficDirector_CoolDownMax.
        /// </summary>
        [DoNotSerialize]
        public float TrafficDirector_CoolDown = 0f;
        [DoNotSerialize]
        public float TrafficDirector_CoolDownMax = 3f;
        /// <summary>
        /// Time spent in the yellow-light branch of Update. It is compared with the random 0.1 to
        /// 0.5 second limit in TrafficDirector_YellowEnterDurationTimer, which Awake sets once for
        /// each vehicle.
        /// </summary>
        [DoNotSerialize]
        public float TrafficDirector_YellowEnterDuration = 0f;
        [DoNotSerialize]
        public float TrafficDirector_YellowEnterDurationTimer = 0f;

        void Awake()
        {
            TrafficDirector = null;
            StopMoving = false;
            VehicleHit = null;
            CrashDetected = false;
            // Shows or hides Lights_Front to match the FrontLightsEnabled value set on the
            // component.
            set_FrontLights(FrontLightsEnabled);

            // Starts with the normal collider on and the crash collider off; CrashOverCheck
            // restores this same pair.
            if (ColliderOnCrash)
            {
                ColliderOnCrash.enabled = false;
                if (Collider)
                {
                    Collider.enabled = true;
                }
            }

            // Starting above the maximum lets the very first AssignTrafficDirector call be
            // accepted without waiting.
            TrafficDirector_CoolDown = TrafficDirector_CoolDownMax + 1f;
            // how long a vehicle may still enter the intersection on a yellow light
            TrafficDirector_YellowEnterDurationTimer = UnityEngine.Random.Range(0.1f, 0.5f);
        }

        void Start()
        {
            // Start runs after Awake, so the city speed limit replaces any VelocityMax set on the
            // component.
            VelocityMax = CityControl.Instance.Traffic.SpeedLimit;
            VelocityMaxOriginal = VelocityMax + UnityEngine.Random.Range(0f, CityControl.Instance.Traffic.SpeedVariation);
            // The blinker coroutine starts only when both sides have lights; its loop never exits
            // on its own.
            if (this.Lights_BlinkerLeft.Length > 0 && this.Lights_BlinkerRight.Length > 0)
            {
                this.StartCoroutine(ProcessBlinkers());
            }
        }

        void OnEnable()
        {
            // The idle sound follows this transform. OnDisable stops every sound on the same
            // transform, so the two calls pair up.
            MasterAudio.PlaySound3DFollowTransformAndForget(Brivenex.Audio.AudioData.Car_Idle, transform);
        }

        public void OnDisable()
        {
            MasterAudio.StopAllSoundsOfTransform(transform);
        }

        void FixedUpdate()
        {
            // At the end of the node chain the vehicle removes itself; the return skips the rest
            // of the step.
            if (NextNode == null)
            {
                Remove();
                return;
            }

            if (TrafficDirector == null)
            {
                TrafficDirector_CoolDown += Time.fixedDeltaTime;
            }

            StopRequired = false;

            // if crashed
            if (CrashDetected)
            {
                // add to crash timer
                TimetoWaitAfterCrashTimer += Time.fixedDeltaTime;

                // crash time over
                this.CrashOverCheck();
            }

            // Only a vehicle stopped outside a director's control counts as stuck. With the
            // defaults, Velocity below 0.1 for 5 seconds of fixed steps removes it. Moving, or
            // waiting at a director, resets the timer.
            if (TrafficDirector == null && this.IsStopped())
            {
                StuckDestroyTimer += Time.fixedDeltaTime;

                if (StuckDestroyTimer >= StuckDestroyTimerMax)
                {
                    Remove();
                }
            }
            else
            {
                StuckDestroyTimer = 0f;
            }

            // if no collider beyond threshold - timer waits for a threshold before allowing movement
            if (VehicleHit)
            {
                Detection_WaitTimer += Time.fixedDeltaTime;
                if (Detection_WaitTimer < Detection_WaitTime)
                {
                    return;
                }
            }

            if (NextNode)
            {
                // can we cast a SphereCastAll beyond the VehicleHit?
                RaycastHit[] hits = Physics.SphereCastAll(DetectionCastPoint.position, 1f, transform.forward, Detection_CastDistance, DetectionLayers);

                // Cleared before the loop, so when several vehicles are hit, the last one in the
                // hits array wins.
                VehicleHit = null;
                for (int i = 0; i < hits.Length; i++)
                {
                    // Hits on layer 12 are checked for a Vehicle component; hits on any other
                    // detected layer count as obstacles.
                    if (hits[i].collider.gameObject.layer == 12)
                    {
                        Vehicle vehicle = hits[i].transform.GetComponent<Vehicle>();
                        if (vehicle && vehicle.Key != this.Key)
                        {
                            // there is someone in the way - match their speed!
                            StopRequired = true;
                            VehicleHit = vehicle;
                            // Copies the leader's speed cap, so a queue of vehicles settles on the
                            // slowest cap ahead.
                            VelocityMax = VehicleHit.VelocityMax;
                            Detection_WaitTimer = 0f;
                            Detection_WaitTime = UnityEngine.Random.Range(0.05f, 0.25f);
						}
                    }
                    else
                    {
						// hit something else
                        StopRequired = true;

                        // are we too close!?!?
						if (Vector3.Distance(hits[i].point, this.DetectionCastPoint.position) < Detection_MinimumDistance)
						{
							StopMoving = true;
						}
                    }
                }
            }

            // Ground alignment runs only while the vehicle moves.
            if (Velocity > 0f)
                GroundAlign();
        }

        void Update()
        {
            if (NextNode == null)
            {
                Remove();
                return;
            }

            // Director rules run only when detection has not already asked for a stop and there is
            // no crash. They are checked in order: red stops by braking; a vehicle seen ahead or
            // no room across the intersection forces an instant stop, unless the director ignores
            // that check; yellow allows entry only inside the vehicle's random window; green
            // releases the director.
            if (!StopRequired && TrafficDirector != null && !CrashDetected)
            {
                if (TrafficDirector.Status == TrafficLightStatus.RED)
                {
                    StopRequired = true;
                }
                else if (CanSeeVehicle() && !TrafficDirector.IgnoreCanFitAcrossIntersectionCheck())
                {
                    StopRequired = true;
                    StopMoving = true;
                }
                else if (!CanFitAcrossIntersection() && !TrafficDirector.IgnoreCanFitAcrossIntersectionCheck())
                {
                    StopRequired = true;
                    StopMoving = true;
                }
                else
                {
                    if (TrafficDirector.Status == TrafficLightStatus.YELLOW)
                    {
                        // For example, with a 0.3 second limit the vehicle drives through on any
                        // frame before 0.3 seconds of yellow time build up, and after that it
                        // stops at once. DriveThroughIntersection releases the director when that
                        // director has an Intersection.
                        TrafficDirector_YellowEnterDuration += Time.deltaTime;
                        if (TrafficDirector_YellowEnterDuration <= TrafficDirector_YellowEnterDurationTimer)
                        {
                            DriveThroughIntersection();
                        }
                        else
                        {
                            StopRequired = true;
                            StopMoving = true;
                        }
                    }
                    else
                    {
                        // catches coroutine lag issues
                        if (TrafficDirector.Status == TrafficLightStatus.GREEN)
                        {
                            TrafficDirector = null;
                            StopRequired = false;
                        }
                    }
                }
            }

            // we have the go ahead!
            if (!StopRequired && NextNode != null && !CrashDetected)
            {
                // Speeding up toward a faster leader uses AccelerationRate, and slowing to a
                // slower leader uses the braking rate. E.g. at speed 4 behind a leader at 2, the
                // defaults remove 4 × deltaTime each frame.
                if (VehicleHit != null)
                {
                    if (VehicleHit.Velocity > Velocity)
                    {
                        Velocity = Mathf.MoveTowards(Velocity, VehicleHit.Velocity, Time.deltaTime * AccelerationRate);
                    }
                    else
                    {
                        Velocity = Mathf.MoveTowards(Velocity, VehicleHit.Velocity, Time.deltaTime * (AccelerationRate * DecelerationPercentage));
                    }
                }
                else
                {
                    Velocity = Mathf.MoveTowards(Velocity, VelocityMax, Time.deltaTime * AccelerationRate);
                }

                // Clamping also caps the speed of a faster leader at VelocityMax and keeps
                // Velocity from going below zero.
                Velocity = Mathf.Clamp(Velocity, 0f, VelocityMax);

                // Rear lights serve as brake lights, so they are switched off while the vehicle is
                // cleared to drive.
                if (this.Lights_Rear.Length > 0)
                {
                    // go through all lights and turn off
                    for (int i = 0; i < this.Lights_Rear.Length; i++)
                    {
                        if (this.Lights_Rear[i].gameObject.activeSelf)
                            this.Lights_Rear[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // if crashed - keep moving
                if (!CrashDetected)
                {
                    // StopMoving lets us stop at an intersection instantly - mostly to avoid accident collisions
                    if (StopRequired || StopMoving)
                    {
                        this.Stop();
                    }
                }
            }

            if (Velocity > 0f)
            {
                // always rotate wheels
                Vector3 axis = Vector3.zero;
                if (this.WheelAxis == Axis.X)
                    axis = new Vector3(1f, 0f, 0f);
                else if (this.WheelAxis == Axis.Y)
                    axis = new Vector3(0f, 1f, 0f);
                else if (this.WheelAxis == Axis.Z)
                    axis = new Vector3(0f, 0f, 1f);

                Wheel_FrontLeft.transform.Rotate(axis, Velocity * WheelRotationMultiplier);
                Wheel_FrontRight.transform.Rotate(axis, Velocity * WheelRotationMultiplier);
                Wheel_RearLeft.transform.Rotate(axis, Velocity * WheelRotationMultiplier);
                Wheel_RearRight.transform.Rotate(axis, Velocity * WheelRotationMultiplier);

                // lerp to correct rotation
                Vector3 targetDir = NextNode.transform.position - transform.position;
                if (targetDir != Vector3.zero)
				{
					// Lerps a fixed fraction of the remaining turn each frame: at 60 fps with
					// RotationSpeed 3.5, about 0.058 of the angle to NextNode.
					transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(targetDir, Vector3.up), (Time.deltaTime * RotationSpeed));
				}


                // The x and z parts scale with speed and frame time, while y adds one frame of
                // gravity to the forward vector's own y. E.g. Velocity 5 over 0.02 seconds moves
                // 0.1 units along a flat heading.
                Vector3 move = transform.TransformDirection(Vector3.forward);

                move.x *= Velocity * Time.deltaTime;
                move.y += Physics.gravity.y * Time.deltaTime;
                move.z *= Velocity * Time.deltaTime;

                CharacterController.Move(move);

                // keep only the y euler angle
                transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);

                // check if we've reached the next Node
                if (Vector3.Distance(NextNode.transform.position, transform.position) < NextNodeThreshold)
                {
                    // If GetNextNode yields null, the next Update or FixedUpdate removes the
                    // vehicle.
                    this.SetNextNode(NextNode.GetNextNode());
                }
            }
        }

        void GroundAlign()
        {
            // Each corner starts at its wheel position and stays there if the downward ray misses.
            Vector3 ray_FrontLeft = Wheel_FrontLeft.position;
            Vector3 ray_FrontRight = Wheel_FrontRight.position;
            Vector3 ray_RearLeft = Wheel_RearLeft.position;
            Vector3 ray_RearRight = Wheel_RearRight.position;

            RaycastHit hit;

            // Casts 2 units straight down against a fixed layer mask and takes the ground point
            // where it hits.
            if (Physics.Raycast(ray_FrontLeft, Vector3.down, out hit, 2f, 393216))
            {
                ray_FrontLeft = hit.point;
            }
            if (Physics.Raycast(ray_FrontRight, Vector3.down, out hit, 2f, 393216))
            {
                ray_FrontRight = hit.point;
            }
            if (Physics.Raycast(ray_RearLeft, Vector3.down, out hit, 2f, 393216))
            {
                ray_RearLeft = hit.point;
            }
            if (Physics.Raycast(ray_RearRight, Vector3.down, out hit, 2f, 393216))
            {
                ray_RearRight = hit.point;
            }

            // Sums the cross products of the corner points, taken in order around the vehicle,
            // which gives a vector normal to the plane they span. It is then normalized as the up
            // estimate.
            upDirection = (Vector3.Cross(ray_RearRight, ray_RearLeft) + Vector3.Cross(ray_RearLeft, ray_FrontLeft) + Vector3.Cross(ray_FrontLeft, ray_FrontRight) + Vector3.Cross(ray_FrontRight, ray_RearRight)).normalized;

            // Eases toward the new normal by fixedDeltaTime × 10 per step, e.g. 0.2 of the gap at
            // 0.02 seconds.
            currentNormal = Vector3.Lerp(currentNormal, upDirection, Time.fixedDeltaTime * 10f);
            groundRotation = (Quaternion.FromToRotation(Body.up, currentNormal) * Body.rotation).eulerAngles;

            // Keeps only the x angle, so Body pitches relative to its parent while the root
            // transform keeps the heading.
            groundRotation.y = 0f;
            groundRotation.z = 0f;

            Body.localEulerAngles = groundRotation;

            if (Body.up.y < 0)
            {
                // flip over
                Body.eulerAngles = -Body.up;
            }
        }

        public void Stop()
        {
            // some vehicles will stop instantly - ie at an intersection
            if (StopMoving)
            {
                Velocity = 0f;
            }
            else
            {
                Velocity = Mathf.MoveTowards(Velocity, 0f, Time.deltaTime * (AccelerationRate * DecelerationPercentage));
            }

            // Rear lights come on whenever Stop runs, matching the switch-off in Update's drive
            // branch.
            if (this.Lights_Rear.Length > 0)
            {
                // go through all lights and turn on the brake lights
                for (int i = 0; i < this.Lights_Rear.Length; i++)
                {
                    this.Lights_Rear[i].gameObject.SetActive(true);
                }
            }
        }

        public bool IsStopped()
        {
            // The 0.1 threshold treats a vehicle as stopped before Stop's braking reaches exactly
            // zero; the stuck timer depends on this.
            return Velocity < 0.1f;
        }

        public void Remove()
        {
            // Unregisters first, so the traffic control drops the vehicle before the object is
            // destroyed.
            CityControl.Instance.Traffic.UnregisterVehicle(this);
            GameObject.Destroy(gameObject);
        }

        public void AssignTrafficDirector(Director trafficDirector)
        {
            Vector3 directionTo = trafficDirector.transform.position - transform.position;
            // A zero or negative dot product means the director is beside or behind the vehicle,
            // so it is ignored.
            float dot = Vector3.Dot(directionTo, transform.forward);

            if (dot <= 0f)
            {
                return;
            }

            // a small cool down to avoid random dot product issues
            if (TrafficDirector_CoolDown > TrafficDirector_CoolDownMax)
            {
                TrafficDirector = trafficDirector;
            }
            TrafficDirector_CoolDown = 0f;
        }

        public void RemoveTrafficDirector(Director trafficDirector)
        {
            // Only the currently assigned director can release the vehicle; calls from any other
            // director are ignored.
            if (TrafficDirector == trafficDirector)
            {
                TrafficDirector = null;
            }
        }

        void DriveThroughIntersection()
        {
            // Releasing the director and clearing StopMoving lets the drive branch in Update run
            // on the next frame. The yellow timer is reset whether or not a director was released.
            if (TrafficDirector != null && TrafficDirector.Intersection != null)
            {
                TrafficDirector = null;
			    StopMoving = false;
                TrafficDirector_YellowEnterDuration = 0f;
            }

            TrafficDirector_YellowEnterDuration = 0f;
        }

        public bool CanFitAcrossIntersection()
        {
            RaycastHit[] hits;

            // Casts a ray of Detection_IntersectionCastDistance against a fixed layer mask,
            // checking each hit for a Vehicle.
            hits = Physics.RaycastAll(this.DetectionCastPoint.position, this.transform.forward, Detection_IntersectionCastDistance, 4096);

            for (int i = 0; i < hits.Length; i++)
            {
                Vehicle vehicle = hits[i].transform.GetComponent<Vehicle>();
                if (vehicle && vehicle != this)
                {
                    // am i going along side this vehicle?
                    if (this.VehicleIsOnSameSide(vehicle))
                    {
                        // Returns false only for a vehicle on the same drive side with zero or
                        // negative speed; moving vehicles and vehicles on the other side are
                        // passed over.
                        if (vehicle.Velocity <= 0f)
                        {
                            // there is a vehicle already at the intersection - stop!
                            return false;
                        }
                    }
                    else
                    {
                        // despite it's a perpendicular hit - we don't care
                        continue;
                    }
                }
            }

            return true;
        }

        void SetNextNode(Node node)
        {
            NextNode = node;
        }

        public bool VehicleIsOnSameSide(Vehicle vehicle)
        {
            // Returns false when the other vehicle or its NextNode is missing. Reading
            // this.NextNode needs a non-null node, and Update checks that before the intersection
            // rules call this.
            if (vehicle && vehicle.NextNode)
            {
                if (vehicle.NextNode.DriveSide == this.NextNode.DriveSide)
                    return true;
            }
            return false;
        }

        public bool CanSeeVehicle()
        {
            RaycastHit[] hits;

            Vector3 p1 = DetectionCastPoint.position;
            // The capsule runs from DetectionCastPoint forward by the intersection distance and is
            // then swept that same distance again. With 11, it reaches about 22 units ahead plus
            // its radius of 1.
            Vector3 p2 = p1 + transform.forward.normalized * Detection_IntersectionCastDistance;
            hits = Physics.CapsuleCastAll(p1, p2, 1f, transform.forward, Detection_IntersectionCastDistance, 4096);

            for (int i = 0; i < hits.Length; i++)
            {
                Vehicle vehicle = hits[i].transform.GetComponent<Vehicle>();
                if (vehicle && vehicle != this)
                {
                    // A vehicle whose VehicleHit is this one is queued behind it and is skipped;
                    // any other vehicle in the capsule counts as seen.
                    if (vehicle.VehicleHit != this)
                    {
                        // there is a vehicle already at the intersection - stop!
                        return true;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            return false;
        }

        void CrashOverCheck()
        {
            // Recovery needs both the full wait and Crashes at zero or below; until then the crash
            // collider stays in use.
            if (TimetoWaitAfterCrashTimer >= TimetoWaitAfterCrash && Crashes <= 0)
            {
                TimetoWaitAfterCrashTimer = 0f;
                CrashDetected = false;

                if (ColliderOnCrash)
                {
                    ColliderOnCrash.enabled = false;
                    if (Collider)
                    {
                        Collider.enabled = true;
                    }
                }
            }
        }

        void set_FrontLights(bool state)
        {
            // Keeps the flag in step with the lights shown.
            FrontLightsEnabled = state;

            // go through all lights and set their state
            for (int i = 0; i < this.Lights_Front.Length; i++)
            {
                this.Lights_Front[i].gameObject.SetActive(state);
            }
        }

        IEnumerator ProcessBlinkers()
        {
            // Left takes priority over right. While turning, the matching lights toggle every
            // BlinkerSpeed seconds plus one frame from the trailing yield; otherwise both sets are
            // switched off every frame.
            while (true)
            {
                // turning left?
                if (this.IsTurningLeft())
                {
                    // cycle blinkers
                    for (int i = 0; i < this.Lights_BlinkerLeft.Length; i++)
                    {
                        this.Lights_BlinkerLeft[i].gameObject.SetActive(!this.Lights_BlinkerLeft[i].gameObject.activeSelf);
                    }

                    yield return new WaitForSeconds(BlinkerSpeed);
                }
                // otherwise check the turning right
                else if (this.IsTurningRight())
                {
                    // cycle blinkers
                    for (int i = 0; i < this.Lights_BlinkerRight.Length; i++)
                    {
                        this.Lights_BlinkerRight[i].gameObject.SetActive(!this.Lights_BlinkerRight[i].gameObject.activeSelf);
                    }

                    yield return new WaitForSeconds(BlinkerSpeed);
                }
                // otherwise neither or no where to go - turn off blinkers
                else
                {
                    for (int i = 0; i < this.Lights_BlinkerLeft.Length; i++)
                    {
                        this.Lights_BlinkerLeft[i].gameObject.SetActive(false);
                    }
                    for (int i = 0; i < this.Lights_BlinkerRight.Length; i++)
                    {
                        this.Lights_BlinkerRight[i].gameObject.SetActive(false);
                    }
                }

                yield return null;
            }
        }

        public bool IsTurningRight()
        {
            // Turning is read only from NextNode's DriveSide; with no node, the vehicle is not
            // turning.
            if (!this.NextNode)
                return false;

            if (this.NextNode.DriveSide == DriveSide.RIGHT)
                return true;

            return false;
        }

        public bool IsTurningLeft()
        {
            if (!this.NextNode)
                return false;

            if (this.NextNode.DriveSide == DriveSide.LEFT)
                return true;

            return false;
        }

        void OnDrawGizmos()
        {
            // Blue marks the minimum stop distance, red the end of the sphere sweep, and green the
            // reach of the intersection casts.
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(DetectionCastPoint.position + transform.forward * Detection_MinimumDistance, 0.1f);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(DetectionCastPoint.position + transform.forward * Detection_CastDistance, 1f);

            Gizmos.color = Color.green;
            Gizmos.DrawLine(DetectionCastPoint.position, DetectionCastPoint.position + transform.forward * Detection_IntersectionCastDistance);
        }
    }
}
