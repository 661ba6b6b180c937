using UnityEngine;

namespace Brivenex.Camera
{
    /// <summary>
    /// The game camera. It orbits the player's camera Target at Yaw and Pitch, TargetDistance
    /// away (eased), and is pulled in front of terrain that would block the view. While LockCamera
    /// is set it stays where SetPosition put it, facing the transform given to LookAt if any;
    /// rotation and zoom input is ignored then.
    /// </summary>
    public class GameCamera : MonoBehaviour
    {
        public static GameCamera Instance { get; private set; }

        [SerializeField]
        public UnityEngine.Camera Camera;
        [SerializeField]
        public bool LockCamera;

        [SerializeField]
        public float Yaw;
        [SerializeField]
        public float Pitch = 20f;
        [SerializeField]
        public float TargetDistance = 6f;

        [SerializeField]
        public float MinimumDistance = 2f;
        [SerializeField]
        public float MaximumDistance = 20f;
        [SerializeField]
        public float MinimumPitch = -10f;
        [SerializeField]
        public float MaximumPitch = 80f;
        // Degrees a second at full input.
        [SerializeField]
        public float RotationSpeed = 120f;
        // Distance per unit of zoom input.
        [SerializeField]
        public float ZoomSpeed = 2f;
        [SerializeField]
        public float Smoothing = 10f;
        [SerializeField]
        public int CollisionMask = 1 << 8;

        private float Distance;
        private Transform LookTarget;

        private void Awake()
        {
            Instance = this;
            if (Camera == null)
            {
                Camera = GetComponentInChildren<UnityEngine.Camera>(true);
            }
            Distance = TargetDistance;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Rotate(float horizontal, float vertical)
        {
            if (LockCamera)
            {
                return;
            }
            Yaw = Mathf.Repeat(Yaw + horizontal * RotationSpeed * Time.deltaTime, 360f);
            Pitch = Mathf.Clamp(Pitch + vertical * RotationSpeed * Time.deltaTime, MinimumPitch, MaximumPitch);
            transform.rotation = Quaternion.Euler(Pitch, Yaw, 0f);
        }

        /// <summary>
        /// A positive value moves the camera in.
        /// </summary>
        public void Zoom(float value)
        {
            if (!LockCamera)
            {
                TargetDistance = Mathf.Clamp(TargetDistance - value, MinimumDistance, MaximumDistance);
            }
        }

        public void UpdateCamera(float zoom)
        {
            if (zoom != 0f)
            {
                Zoom(zoom * ZoomSpeed);
            }
        }

        public void SetRotation(float yaw)
        {
            SetRotation(yaw, Pitch);
        }

        public void SetRotation(float yaw, float pitch)
        {
            Yaw = Mathf.Repeat(yaw, 360f);
            Pitch = Mathf.Clamp(pitch, MinimumPitch, MaximumPitch);
            if (!LockCamera || LookTarget == null)
            {
                transform.rotation = Quaternion.Euler(Pitch, Yaw, 0f);
            }
        }

        public void LookAt(Transform target)
        {
            LookTarget = target;
        }

        public void SetPosition(Transform point)
        {
            transform.SetPositionAndRotation(point.position, point.rotation);
        }

        /// <summary>
        /// Where a sphere cast along the view from the camera first hits, or null.
        /// </summary>
        public Vector3? CameraCast(float maxDistance, float radius, int layerMask)
        {
            RaycastHit hit;
            if (Physics.SphereCast(transform.position, radius, transform.forward, out hit, maxDistance, layerMask))
            {
                return hit.point;
            }
            return null;
        }

        private void LateUpdate()
        {
            if (LockCamera)
            {
                if (LookTarget != null)
                {
                    transform.LookAt(LookTarget);
                }
                return;
            }
            LookTarget = null;

            Target target = Player.Player.Instance != null ? Player.Player.Instance.CameraTarget : null;
            if (target == null)
            {
                return;
            }

            Distance = Mathf.Lerp(Distance, TargetDistance, 1f - Mathf.Exp(-Smoothing * Time.deltaTime));
            Quaternion rotation = Quaternion.Euler(Pitch, Yaw, 0f);
            Vector3 pivot = target.Point;
            Vector3 back = rotation * Vector3.back;
            float distance = Distance;
            RaycastHit hit;
            if (Physics.SphereCast(pivot, 0.25f, back, out hit, distance, CollisionMask))
            {
                distance = hit.distance;
            }
            transform.SetPositionAndRotation(pivot + back * distance, rotation);
        }
    }
}
