// Stand-in for UnityEngine (engine not on this machine): CharacterController (capsule sweeps: step up, slide sideways, settle down).
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        CollidedSides = 1,
        Above = 2,
        CollidedAbove = 2,
        Below = 4,
        CollidedBelow = 4
    }

    public class CharacterController : Collider
    {
        float m_FallSpeed;

        Vector3 m_Center;
        float m_Radius = 0.5f, m_Height = 2f;

        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        public float height { get => m_Height; set { m_Height = value; Changed(); } }
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        /// <summary>
        /// Stored only, and ControllerSweep in the Physics stub sweeps against other controllers
        /// whatever this holds, whereas in Unity false stops other rigidbodies and controllers from
        /// colliding with this one.
        /// </summary>
        public bool detectCollisions { get; set; } = true;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override bool MakeShape(Transform t, out Shape s)
        {
            // The capsule turns with the transform's rotation here, while Unity keeps a
            // CharacterController's capsule upright whatever the rotation.
            s = CapsuleCollider.Capsule(t, center, radius, height, 1);
            return true;
        }

        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            m_FallSpeed = isGrounded ? 0f : m_FallSpeed + Physics.gravity.y * dt;
            Move(new Vector3(speed.x, m_FallSpeed, speed.z) * dt);
            return isGrounded;
        }

        /// <summary>
        /// No OnControllerColliderHit message is sent here, unlike Unity, which sends it for each
        /// collider the controller hits during a Move.
        /// </summary>
        public CollisionFlags Move(Vector3 motion) => Move(motion, true);

        CollisionFlags Move(Vector3 motion, bool stepping)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            Transform t = transform;
            Vector3 start = t.position, pos = start;
            CollisionFlags flags = CollisionFlags.None;
            float skin = Math.Max(skinWidth, 0.001f), minUp = Mathf.Cos(slopeLimit * Mathf.Deg2Rad);
            Vector3 side = new Vector3(motion.x, 0f, motion.z);
            bool moveSide = side.magnitude >= minMoveDistance;
            float step = stepping && moveSide && motion.y <= 0f ? Math.Max(stepOffset, 0f) : 0f;

            float up = Math.Max(motion.y, 0f) + step;
            if (up > 0f)
            {
                float moved = Cast(pos, start, Vector3.up, up, skin, out RaycastHit hit);
                pos += Vector3.up * moved;
                if (moved < up && motion.y > 0f) flags |= CollisionFlags.Above;
                step = Math.Min(step, moved);
            }

            Vector3 rest = moveSide ? side : Vector3.zero;
            for (int i = 0; i < 4 && rest.sqrMagnitude > 1e-10f; i++)
            {
                float len = rest.magnitude;
                Vector3 dir = rest / len;
                float moved = Cast(pos, start, dir, len, skin, out RaycastHit hit);
                pos += dir * moved;
                if (moved >= len) break;
                if (hit.normal.y < minUp) flags |= CollisionFlags.Sides;
                rest = Vector3.ProjectOnPlane(dir * (len - moved), hit.normal);
                if (hit.normal.y < minUp && rest.y > 0f) rest.y = 0f;
            }

            float down = Math.Max(-motion.y, 0f) + step;
            if (down > 0f)
            {
                float moved = Cast(pos, start, Vector3.down, down, skin, out RaycastHit hit);
                pos += Vector3.down * moved;
                if (moved < down) flags |= CollisionFlags.Below;
                if (step > 0f && moved < down && hit.normal.y < minUp && pos.y > start.y + 1e-4f) return Move(motion, false);
            }

            t.position = pos;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (pos - start) / dt : Vector3.zero;
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        float Cast(Vector3 pos, Vector3 start, Vector3 dir, float dist, float skin, out RaycastHit hit)
        {
            Shape(out Shape s);
            s = s.Moved(pos - start);
            if (!Physics.ControllerSweep(this, s, dir, dist + skin, out hit)) return dist;
            return Mathf.Clamp(hit.distance - skin, 0f, dist);
        }
    }
}
