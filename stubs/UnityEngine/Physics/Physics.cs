// Stand-in for UnityEngine (engine not on this machine): Physics queries against the live colliders, and trigger events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct RaycastHit
    {
        Collider m_Collider;

        internal RaycastHit(Collider c, Vector3 p, Vector3 n, float d, int tri, Vector3 bary)
        {
            m_Collider = c;
            point = p;
            normal = n;
            distance = d;
            triangleIndex = tri;
            barycentricCoordinate = bary;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; }
        public Vector3 barycentricCoordinate { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider == null ? null : m_Collider.transform;
        public Rigidbody rigidbody => m_Collider == null ? null : m_Collider.attachedRigidbody;
    }

    public static class Physics
    {
        internal enum Mode
        {
            All,
            Single,
            Controller
        }

        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        static readonly int[] s_LayerCollisions = NewMatrix();
        static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();
        [ThreadStatic] static List<int> t_Buffer;

        static int[] NewMatrix()
        {
            int[] m = new int[32];
            for (int i = 0; i < 32; i++) m[i] = ~0;
            return m;
        }

        internal static List<int> Buffer()
        {
            List<int> b = t_Buffer ??= new List<int>();
            b.Clear();
            return b;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            lock (s_LayerCollisions)
            {
                if (ignore)
                {
                    s_LayerCollisions[layer1] &= ~(1 << layer2);
                    s_LayerCollisions[layer2] &= ~(1 << layer1);
                }
                else
                {
                    s_LayerCollisions[layer1] |= 1 << layer2;
                    s_LayerCollisions[layer2] |= 1 << layer1;
                }
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (s_LayerCollisions[layer1] & (1 << layer2)) == 0;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            lock (s_Ignored)
            {
                if (ignore)
                {
                    s_Ignored.Add((collider1, collider2));
                    s_Ignored.Add((collider2, collider1));
                }
                else
                {
                    s_Ignored.Remove((collider1, collider2));
                    s_Ignored.Remove((collider2, collider1));
                }
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            lock (s_Ignored) return s_Ignored.Contains((collider1, collider2));
        }

        internal static bool Collides(Collider a, Collider b) =>
            (s_LayerCollisions[a.gameObject.layer] & (1 << b.gameObject.layer)) != 0 && !GetIgnoreCollision(a, b);

        static bool Accept(Collider c, int mask, QueryTriggerInteraction q)
        {
            if (c == null || ((1 << c.gameObject.layer) & mask) == 0 || !c.Live) return false;
            return !c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        static bool Near(Collider c, in Shape q, Vector3 dir, float max)
        {
            Bounds b = c.bounds;
            Vector3 h = q.HalfSize;
            return Geo.RayAabb(q.Center, dir, b.min - h, b.max + h, max, out _);
        }

        static List<RaycastHit> Cast(in Shape q, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction qti, bool all)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero || maxDistance < 0f) return hits;
            Mode mode = all ? Mode.All : Mode.Single;
            foreach (Collider c in Collider.All(false))
            {
                if (!Accept(c, mask, qti) || !Near(c, q, dir, maxDistance)) continue;
                if (c.Sweep(q, dir, maxDistance, mode, out RaycastHit h)) hits.Add(h);
            }
            // Results come out sorted nearest first, while Unity leaves the order of RaycastAll,
            // SphereCastAll, CapsuleCastAll and BoxCastAll results undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(in Shape q, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int mask, QueryTriggerInteraction qti)
        {
            List<RaycastHit> hits = Cast(q, direction, maxDistance, mask, qti, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static Collider[] Overlap(in Shape q, int mask, QueryTriggerInteraction qti)
        {
            List<Collider> result = new List<Collider>();
            Bounds qb = q.Bounds;
            foreach (Collider c in Collider.All(false))
                if (Accept(c, mask, qti) && c.bounds.Intersects(qb) && c.Overlap(q)) result.Add(c);
            return result.ToArray();
        }

        static Shape Ray(Vector3 origin) => Shape.Capsule(origin, origin, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Ray(origin), direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Ray(origin), direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Ray(ray.origin), ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Ray(ray.origin), ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(Ray(origin), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Shape.Capsule(origin, origin, radius), direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(Shape.Capsule(origin, origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Shape.Capsule(point1, point2, radius), direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Shape.Capsule(point1, point2, radius), direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(Shape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Box(center, halfExtents, orientation), direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation = default, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Box(center, halfExtents, orientation), direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        static Shape Box(Vector3 center, Vector3 halfExtents, Quaternion orientation) =>
            Shape.Box(center, Quaternion.Dot(orientation, orientation) < 1e-6f ? Quaternion.identity : orientation.normalized, halfExtents);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Capsule(position, position, radius), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Box(center, halfExtents, orientation), layerMask, queryTriggerInteraction);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapCapsule(start, end, radius, layerMask, queryTriggerInteraction).Length > 0;

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction).Length > 0;

        // The nearest blocking hit for a character controller's capsule (solid colliders that collide with its layer, itself and its children left out).
        internal static bool ControllerSweep(CharacterController cc, in Shape q, Vector3 dir, float max, out RaycastHit hit)
        {
            hit = default;
            bool any = false;
            Transform own = cc.transform;
            foreach (Collider c in Collider.All(false))
            {
                if (c == cc || c == null || c.isTrigger || !c.Live || !Collides(cc, c) || c.transform.IsChildOf(own) || !Near(c, q, dir, max)) continue;
                if (c.Sweep(q, dir, max, Mode.Controller, out RaycastHit h) && (!any || h.distance < hit.distance))
                {
                    hit = h;
                    any = true;
                }
            }
            return any;
        }

        // Called by the frame loop after FixedUpdate: trigger pairs found by overlap, OnTriggerEnter/Stay/Exit sent to both sides.
        internal static void ProcessTriggers()
        {
            // OnCollisionEnter, OnCollisionStay and OnCollisionExit are never sent, whereas Unity
            // sends them for solid colliders that touch when a non-kinematic Rigidbody is
            // involved.
            List<Collider> live = new List<Collider>();
            foreach (Collider c in Collider.All(true))
                if (c.Live) live.Add(c);
            Bounds[] bounds = new Bounds[live.Count];
            Rigidbody[] bodies = new Rigidbody[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                bounds[i] = live[i].bounds;
                bodies[i] = live[i].attachedRigidbody;
            }
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            List<(Collider, Collider)> order = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (!live[i].isTrigger) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    if (i == j || (live[j].isTrigger && j < i)) continue;
                    Collider a = live[i], b = live[j];
                    bool bodyA = bodies[i] != null || a is CharacterController, bodyB = bodies[j] != null || b is CharacterController;
                    if (!(bodyA || bodyB) || (bodies[i] != null && bodies[i] == bodies[j]) || !Collides(a, b)) continue;
                    if (!bounds[i].Intersects(bounds[j]) || !Touch(a, b, bounds[i])) continue;
                    (Collider, Collider) key = (a, b);
                    if (s_Touching.Contains((b, a))) key = (b, a);
                    now.Add(key);
                    order.Add(key);
                }
            }
            HashSet<(Collider, Collider)> before = s_Touching;
            s_Touching = now;
            foreach ((Collider a, Collider b) in before)
                if (!now.Contains((a, b)) && a.Live && b.Live) Send("OnTriggerExit", a, b);
            foreach ((Collider a, Collider b) in order)
                Send(before.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter", a, b);
        }

        static bool Touch(Collider a, Collider b, Bounds boundsA)
        {
            if (a.Shape(out Shape s)) return b.Overlap(s);
            if (b.Shape(out s)) return a.Overlap(s);
            return b.Overlap(Shape.Box(boundsA.center, Quaternion.identity, boundsA.extents));
        }

        static void Send(string message, Collider a, Collider b)
        {
            Deliver(message, a, b);
            Deliver(message, b, a);
        }

        static void Deliver(string message, Collider to, Collider other)
        {
            if (to == null || other == null) return;
            GameObject go = to.gameObject;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
