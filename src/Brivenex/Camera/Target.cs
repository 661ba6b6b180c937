using UnityEngine;

namespace Brivenex.Camera
{
    /// <summary>
    /// The point the game camera orbits: this transform (across to Focus when Focus is in the
    /// parent's hierarchy), Height above it, or at world Height inside a design. SetPosition and
    /// Move give it a world goal it glides to, kept within the constraint circle while constrained
    /// (design mode). SetParent with ease keeps the world place and then glides back onto the new
    /// parent at the default height.
    /// </summary>
    public class Target : MonoBehaviour
    {
        [SerializeField]
        public float DefaultHeight = 1.5f;
        [SerializeField]
        public float Height = 1.5f;
        // Units a second at full input.
        [SerializeField]
        public float MoveSpeed = 8f;
        [SerializeField]
        public float Smoothing = 8f;

        [DoNotSerialize]
        public Transform Focus;

        private float HeightGoal;
        private bool HasGoal;
        private Vector3 Goal;
        private bool Returning;
        private bool Constrained;
        private Vector3 ConstraintCenter;
        private float ConstraintRadius;

        private void Awake()
        {
            HeightGoal = Height;
        }

        public Vector3 Point
        {
            get
            {
                Vector3 point = transform.position;
                if (Focus != null && transform.parent != null && Focus.IsChildOf(transform.parent))
                {
                    point.x = Focus.position.x;
                    point.z = Focus.position.z;
                }
                if (WorldHeight)
                {
                    point.y = 0f;
                }
                return point + Vector3.up * Height;
            }
        }

        /// <summary>
        /// The design sets the world height of its storey; elsewhere (the shovel, the default) the
        /// height is above this transform.
        /// </summary>
        private bool WorldHeight
        {
            get { return GetComponentInParent<Brivenex.City.Design.Design>() != null; }
        }

        public void SetHeight(float height, bool smooth = true)
        {
            HeightGoal = height;
            if (!smooth)
            {
                Height = height;
            }
        }

        public void Reset(bool smooth)
        {
            SetHeight(DefaultHeight, smooth);
        }

        /// <summary>
        /// The height is carried over into the new parent's meaning, so the point does not jump.
        /// </summary>
        public void SetParent(Transform parent, bool ease)
        {
            float y = Point.y;
            transform.SetParent(parent, ease);
            Height = WorldHeight ? y : y - transform.position.y;
            if (ease)
            {
                Returning = true;
                HasGoal = false;
                Constrained = false;
                HeightGoal = DefaultHeight;
            }
        }

        public void SetPosition(Vector3 position)
        {
            Goal = position;
            HasGoal = true;
            Returning = false;
        }

        public void SetPosition(Vector3 position, Quaternion rotation)
        {
            SetPosition(position);
            transform.rotation = rotation;
        }

        /// <summary>
        /// center is in the parent's space; the circle reaches the corners of the length by width
        /// area with a unit to spare, whichever way the area is turned.
        /// </summary>
        public void SetConstraints(Vector3 center, int length, int width)
        {
            Constrained = true;
            ConstraintCenter = center;
            ConstraintRadius = 0.5f * Mathf.Sqrt(length * length + width * width) + 1f;
        }

        /// <summary>
        /// Moves the goal along the camera's ground-plane forward and right.
        /// </summary>
        public void Move(float forward, float right)
        {
            if (forward == 0f && right == 0f)
            {
                return;
            }

            Transform view = GameCamera.Instance != null ? GameCamera.Instance.transform : transform;
            Vector3 direction = Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized * forward + Vector3.ProjectOnPlane(view.right, Vector3.up).normalized * right;
            if (!HasGoal)
            {
                Goal = transform.position;
            }
            SetPosition(Constrain(Goal + direction * MoveSpeed * Time.deltaTime));
        }

        private Vector3 Constrain(Vector3 point)
        {
            if (!Constrained || transform.parent == null)
            {
                return point;
            }

            Vector3 local = transform.parent.InverseTransformPoint(point);
            Vector3 offset = Vector3.ClampMagnitude(new Vector3(local.x - ConstraintCenter.x, 0f, local.z - ConstraintCenter.z), ConstraintRadius);
            return transform.parent.TransformPoint(new Vector3(ConstraintCenter.x + offset.x, local.y, ConstraintCenter.z + offset.z));
        }

        private void Update()
        {
            float step = 1f - Mathf.Exp(-Smoothing * Time.deltaTime);
            Height = Mathf.Lerp(Height, HeightGoal, step);

            if (HasGoal)
            {
                transform.position = Vector3.Lerp(transform.position, Goal, step);
            }
            else if (Returning)
            {
                transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.zero, step);
                if (transform.localPosition.sqrMagnitude < 0.0001f)
                {
                    transform.localPosition = Vector3.zero;
                    Returning = false;
                }
            }
        }
    }
}
