// Stand-in for UnityEngine (engine not on this machine): colliders and Rigidbody (world shapes from the transform; a body's velocity moves it, no other simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        static readonly object Gate = new object();
        static readonly List<Collider> s_All = new List<Collider>();
        static volatile Collider[] s_Snapshot = new Collider[0];
        static volatile bool s_Dirty;
        bool m_Enabled = true;
        volatile Pose m_Pose;

        // World shape cached against the local poses of the transform chain it was built from.
        sealed class Pose
        {
            public Transform[] T;
            public Vector3[] P, S;
            public Quaternion[] R;
            public bool HasShape;
            public Shape Shape;
            public TriangleTree Tree;
            public Bounds Bounds;

            public bool Matches(Transform t)
            {
                int i = 0;
                for (; t is not null; t = t.parent, i++)
                    if (i >= T.Length || !ReferenceEquals(T[i], t) || !t.localPosition.Equals(P[i]) || !t.localRotation.Equals(R[i]) || !t.localScale.Equals(S[i])) return false;
                return i == T.Length;
            }
        }

        public Collider()
        {
            lock (Gate)
            {
                s_All.Add(this);
                s_Dirty = true;
            }
        }

        internal static Collider[] All(bool purge)
        {
            if (!purge && !s_Dirty) return s_Snapshot;
            lock (Gate)
            {
                if (purge) s_Dirty |= s_All.RemoveAll(c => c == null) > 0;
                if (s_Dirty)
                {
                    s_Snapshot = s_All.ToArray();
                    s_Dirty = false;
                }
                return s_Snapshot;
            }
        }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal bool Live => this != null && m_Enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// Built from the shape even when the collider is disabled or its object inactive, unlike
        /// Unity, which returns empty bounds in those cases.
        /// </summary>
        public Bounds bounds => Current().Bounds;

        protected void Changed() => m_Pose = null;

        Pose Current()
        {
            Transform t = transform;
            Pose p = m_Pose;
            if (p != null && p.Matches(t)) return p;
            List<Transform> chain = new List<Transform>();
            for (Transform x = t; x is not null; x = x.parent) chain.Add(x);
            p = new Pose { T = chain.ToArray(), P = new Vector3[chain.Count], R = new Quaternion[chain.Count], S = new Vector3[chain.Count] };
            for (int i = 0; i < chain.Count; i++)
            {
                p.P[i] = chain[i].localPosition;
                p.R[i] = chain[i].localRotation;
                p.S[i] = chain[i].localScale;
            }
            if (p.HasShape = MakeShape(t, out p.Shape)) p.Bounds = p.Shape.Bounds;
            else
            {
                p.Tree = MakeTree(t);
                p.Bounds = p.Tree?.Bounds ?? new Bounds(t.position, Vector3.zero);
            }
            m_Pose = p;
            return p;
        }

        internal bool Shape(out Shape s)
        {
            Pose p = Current();
            s = p.Shape;
            return p.HasShape;
        }

        internal TriangleTree World() => Current().Tree;

        internal virtual bool MakeShape(Transform t, out Shape s)
        {
            s = default;
            return false;
        }

        internal virtual TriangleTree MakeTree(Transform t) => null;

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));

        public Vector3 ClosestPoint(Vector3 position)
        {
            if (Shape(out Shape s))
            {
                if (s.Kind == 1) return Geo.PointBox(position, s);
                Vector3 c = Geo.PointSegment(position, s.A, s.B), d = position - c;
                return d.magnitude <= s.R ? position : c + d.normalized * s.R;
            }
            TriangleTree w = World();
            if (w == null) return position;
            Vector3 best = position;
            float bd = float.MaxValue;
            for (int i = 0; i < w.Count; i++)
            {
                w.Tri(i, out Vector3 a, out Vector3 b, out Vector3 cc);
                Vector3 p = Geo.PointTriangle(position, a, b, cc);
                float d = (p - position).sqrMagnitude;
                if (d < bd)
                {
                    bd = d;
                    best = p;
                }
            }
            return best;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Sweep(UnityEngine.Shape.Capsule(ray.origin, ray.origin, 0f), ray.direction, maxDistance, Physics.Mode.Single, out hitInfo);

        internal bool Overlap(in Shape q)
        {
            if (Shape(out Shape s)) return Geo.Overlap(q, s);
            TriangleTree w = World();
            if (w == null) return false;
            List<int> cand = Physics.Buffer();
            w.Collect(q.Center, Vector3.zero, 0f, q.HalfSize, cand);
            foreach (int i in cand)
            {
                w.Tri(i, out Vector3 a, out Vector3 b, out Vector3 c);
                if (Geo.Overlap(q, UnityEngine.Shape.Tri(a, b, c))) return true;
            }
            if (this is MeshCollider mc && mc.convex && w.Count > 0)
            {
                Vector3 p = q.Center;
                for (int i = 0; i < w.Count; i++)
                {
                    w.Tri(i, out Vector3 a, out Vector3 b, out Vector3 c);
                    if (Vector3.Dot(p - a, Vector3.Cross(b - a, c - a)) > 0f) return false;
                }
                return true;
            }
            return false;
        }

        internal bool Sweep(in Shape q, Vector3 dir, float max, Physics.Mode mode, out RaycastHit hit)
        {
            hit = default;
            if (Shape(out Shape s))
            {
                if (!Geo.Sweep(q, s, dir, max, out float t, out Vector3 p, out Vector3 n, out bool initial)) return false;
                return Finish(t, p, n, initial, dir, mode, -1, Vector3.zero, out hit);
            }
            TriangleTree w = World();
            if (w == null) return false;
            if (q.IsRay)
            {
                if (!w.Raycast(q.A, dir, max, out float t, out int tri, out float u, out float v)) return false;
                w.Tri(tri, out Vector3 a, out Vector3 b, out Vector3 c);
                return Finish(t, q.A + dir * t, Vector3.Cross(b - a, c - a).normalized, false, dir, mode, tri, new Vector3(1f - u - v, u, v), out hit);
            }
            List<int> cand = Physics.Buffer();
            w.Collect(q.Center, dir, max, q.HalfSize, cand);
            float best = float.MaxValue;
            bool any = false, overlapped = false;
            foreach (int i in cand)
            {
                w.Tri(i, out Vector3 a, out Vector3 b, out Vector3 c);
                if (!Geo.Sweep(q, UnityEngine.Shape.Tri(a, b, c), dir, max, out float t, out Vector3 p, out Vector3 n, out bool initial)) continue;
                if (initial)
                {
                    if (mode != Physics.Mode.Controller) overlapped = true;
                    if (mode != Physics.Mode.Controller || Vector3.Dot(n, dir) >= 0f) continue;
                    t = 0f;
                }
                if (t < best && Finish(t, p, n, false, dir, mode, i, Vector3.zero, out RaycastHit h))
                {
                    best = t;
                    hit = h;
                    any = true;
                }
            }
            if (overlapped) return mode == Physics.Mode.All && Finish(0f, Vector3.zero, -dir, true, dir, mode, -1, Vector3.zero, out hit);
            return any;
        }

        bool Finish(float t, Vector3 p, Vector3 n, bool initial, Vector3 dir, Physics.Mode mode, int tri, Vector3 bary, out RaycastHit hit)
        {
            hit = default;
            if (initial)
            {
                if (mode == Physics.Mode.Single) return false;
                if (mode == Physics.Mode.Controller && Vector3.Dot(n, dir) >= 0f) return false;
                if (mode == Physics.Mode.All)
                {
                    p = Vector3.zero;
                    n = -dir;
                }
                t = 0f;
            }
            hit = new RaycastHit(this, p, n, t, tri, bary);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Changed(); } }

        internal override bool MakeShape(Transform t, out Shape s)
        {
            s = UnityEngine.Shape.Box(t.TransformPoint(center), t.rotation, Vector3.Scale(size, t.lossyScale) * 0.5f);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }

        internal override bool MakeShape(Transform t, out Shape s)
        {
            Vector3 sc = t.lossyScale, c = t.TransformPoint(center);
            s = UnityEngine.Shape.Capsule(c, c, Math.Abs(radius) * MaxAbs(sc.x, MaxAbs(sc.y, sc.z)));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f, m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        public float height { get => m_Height; set { m_Height = value; Changed(); } }
        public int direction { get => m_Direction; set { m_Direction = value; Changed(); } }

        internal override bool MakeShape(Transform t, out Shape s)
        {
            s = Capsule(t, center, radius, height, direction);
            return true;
        }

        internal static Shape Capsule(Transform t, Vector3 center, float radius, float height, int axis)
        {
            Vector3 sc = t.lossyScale, c = t.TransformPoint(center), up = axis == 0 ? Vector3.right : axis == 2 ? Vector3.forward : Vector3.up;
            float r = Math.Abs(radius) * (axis == 0 ? MaxAbs(sc.y, sc.z) : axis == 2 ? MaxAbs(sc.x, sc.y) : MaxAbs(sc.x, sc.z));
            float half = Math.Max(Math.Abs(height * sc[axis]) * 0.5f - r, 0f);
            Vector3 d = t.rotation * up * half;
            return UnityEngine.Shape.Capsule(c - d, c + d, r);
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        Tuple<Vector3[], int[]> m_Baked;
        bool m_Assigned, m_Convex;
        TriangleTree m_Last;

        /// <summary>
        /// Convex only adds the inside test in Overlap, which treats the mesh's own triangles as a
        /// closed hull; Unity instead cooks a convex hull from the mesh.
        /// </summary>
        public bool convex { get => m_Convex; set { m_Convex = value; Changed(); } }

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set
            {
                m_Assigned = true;
                m_Mesh = value;
                m_Baked = value == null ? null : Tuple.Create(value.vertices, value.triangles);
                m_Last = null;
                Changed();
            }
        }

        internal override TriangleTree MakeTree(Transform t)
        {
            if (!m_Assigned)
            {
                m_Assigned = true;
                MeshFilter f = GetComponent<MeshFilter>();
                if (f != null && f.sharedMesh != null) sharedMesh = f.sharedMesh;
            }
            Tuple<Vector3[], int[]> baked = m_Baked;
            if (baked == null || baked.Item2.Length < 3) return null;
            Vector3[] v = baked.Item1;
            int[] tris = baked.Item2;
            Matrix4x4 m = t.localToWorldMatrix;
            TriangleTree last = m_Last;
            if (last != null && last.Matrix == m && last.T == tris) return last;
            return m_Last = new TriangleTree(v, tris, m);
        }
    }

    public class Rigidbody : Component
    {
        static readonly List<Rigidbody> s_Moving = new List<Rigidbody>();
        Vector3 m_Velocity;

        /// <summary>Moves the body each fixed step unless it is kinematic (no gravity or contacts).</summary>
        public Vector3 velocity
        {
            get => m_Velocity;
            set
            {
                m_Velocity = value;
                if (!s_Moving.Contains(this)) s_Moving.Add(this);
            }
        }

        internal static void ApplyVelocities()
        {
            s_Moving.RemoveAll(b => b == null);
            foreach (Rigidbody b in s_Moving.ToArray())
                if (!b.isKinematic && b.gameObject.activeInHierarchy && b.m_Velocity != Vector3.zero)
                    b.transform.position += b.m_Velocity * Time.fixedDeltaTime;
        }
        /// <summary>
        /// Stored only and nothing here turns the body, whereas Unity rotates a non-kinematic body
        /// by its angular velocity.
        /// </summary>
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        /// <summary>
        /// Stored only, so ApplyVelocities never slows the body, whereas Unity damps velocity by
        /// drag each step.
        /// </summary>
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        /// <summary>
        /// These and constraints are stored only, so ApplyVelocities moves along every axis,
        /// whereas in Unity the position freezes stop motion along their axes.
        /// </summary>
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// These set the transform at once, whereas Unity applies MovePosition and MoveRotation
        /// during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            velocity += mode switch
            {
                ForceMode.Impulse => force / mass,
                ForceMode.VelocityChange => force,
                ForceMode.Acceleration => force * dt,
                _ => force / mass * dt
            };
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }
}
