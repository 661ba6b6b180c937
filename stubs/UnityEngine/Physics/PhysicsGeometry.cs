// Stand-in for UnityEngine (engine not on this machine): shape tests behind the physics queries (internal).
using System;

namespace UnityEngine
{
    // Kind 0: capsule A..B radius R (a sphere when A == B, a ray when also R == 0); 1: box C, unit axes X/Y/Z, half H; 2: triangle A,B,C.
    internal struct Shape
    {
        public int Kind;
        public Vector3 A, B, C, X, Y, Z, H;
        public float R;

        public static Shape Capsule(Vector3 a, Vector3 b, float r) => new Shape { Kind = 0, A = a, B = b, R = r };
        public static Shape Box(Vector3 c, Quaternion q, Vector3 h) => new Shape { Kind = 1, C = c, X = q * Vector3.right, Y = q * Vector3.up, Z = q * Vector3.forward, H = Abs(h) };
        public static Shape Tri(Vector3 a, Vector3 b, Vector3 c) => new Shape { Kind = 2, A = a, B = b, C = c };

        public bool IsRay => Kind == 0 && R == 0f && A == B;
        public Vector3 Center => Kind == 1 ? C : Kind == 0 ? (A + B) * 0.5f : (A + B + C) / 3f;

        public Vector3 HalfSize
        {
            get
            {
                if (Kind == 1) return Abs(X) * H.x + Abs(Y) * H.y + Abs(Z) * H.z;
                if (Kind == 0) return Abs(B - A) * 0.5f + new Vector3(R, R, R);
                Vector3 c = Center;
                return Vector3.Max(Vector3.Max(Abs(A - c), Abs(B - c)), Abs(C - c));
            }
        }

        public Bounds Bounds => new Bounds(Center, HalfSize * 2f);

        public Shape Moved(Vector3 d)
        {
            Shape s = this;
            s.A += d;
            s.B += d;
            s.C += d;
            return s;
        }

        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    internal static class Geo
    {
        const float Eps = 1e-6f;

        public static Vector3 PointSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        public static float SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                s = t = 0f;
            }
            else if (a <= 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom != 0f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).magnitude;
        }

        public static Vector3 PointTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // Ray/segment against a triangle; cull drops hits on the back face (Unity winding: front = Cross(b - a, c - a)).
        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, bool cull, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (cull ? det < 1e-12f : Math.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        public static float SegTri(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, out Vector3 cs, out Vector3 ct)
        {
            Vector3 d = q - p;
            if (d.sqrMagnitude > 1e-12f && RayTriangle(p, d, a, b, c, false, out float t, out _, out _) && t <= 1f)
            {
                cs = ct = p + d * t;
                return 0f;
            }
            ct = PointTriangle(p, a, b, c);
            cs = p;
            float best = (ct - p).magnitude;
            if (d.sqrMagnitude <= 1e-12f) return best;
            Vector3 x = PointTriangle(q, a, b, c);
            float dist = (x - q).magnitude;
            if (dist < best)
            {
                best = dist;
                cs = q;
                ct = x;
            }
            Edge(p, q, a, b, ref best, ref cs, ref ct);
            Edge(p, q, b, c, ref best, ref cs, ref ct);
            Edge(p, q, c, a, ref best, ref cs, ref ct);
            return best;
        }

        static void Edge(Vector3 p, Vector3 q, Vector3 a, Vector3 b, ref float best, ref Vector3 cs, ref Vector3 ct)
        {
            float d = SegSeg(p, q, a, b, out Vector3 c1, out Vector3 c2);
            if (d < best)
            {
                best = d;
                cs = c1;
                ct = c2;
            }
        }

        public static Vector3 PointBox(Vector3 p, in Shape box)
        {
            Vector3 d = p - box.C;
            return box.C + box.X * Mathf.Clamp(Vector3.Dot(d, box.X), -box.H.x, box.H.x)
                + box.Y * Mathf.Clamp(Vector3.Dot(d, box.Y), -box.H.y, box.H.y)
                + box.Z * Mathf.Clamp(Vector3.Dot(d, box.Z), -box.H.z, box.H.z);
        }

        // The squared distance to a box along a segment is convex: golden-section search for its minimum.
        public static float SegBox(Vector3 p, Vector3 q, in Shape box, out Vector3 cs, out Vector3 cb)
        {
            float lo = 0f, hi = 1f;
            if ((q - p).sqrMagnitude > 1e-12f)
            {
                const float g = 0.618034f;
                float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
                float f1 = SqBox(p + (q - p) * x1, box), f2 = SqBox(p + (q - p) * x2, box);
                for (int i = 0; i < 40 && hi - lo > 1e-6f; i++)
                {
                    if (f1 <= f2)
                    {
                        hi = x2;
                        x2 = x1;
                        f2 = f1;
                        x1 = hi - g * (hi - lo);
                        f1 = SqBox(p + (q - p) * x1, box);
                    }
                    else
                    {
                        lo = x1;
                        x1 = x2;
                        f1 = f2;
                        x2 = lo + g * (hi - lo);
                        f2 = SqBox(p + (q - p) * x2, box);
                    }
                }
            }
            float s = (lo + hi) * 0.5f;
            if (SqBox(p, box) <= SqBox(p + (q - p) * s, box)) s = 0f;
            if (SqBox(q, box) < SqBox(p + (q - p) * s, box)) s = 1f;
            cs = p + (q - p) * s;
            cb = PointBox(cs, box);
            return (cs - cb).magnitude;
        }

        static float SqBox(Vector3 p, in Shape box) => (PointBox(p, box) - p).sqrMagnitude;

        // Distance between a capsule query and a target (capsule, box or triangle), surface to surface; closest core points out.
        public static float Dist(in Shape q, in Shape t, out Vector3 pq, out Vector3 pt)
        {
            float d;
            if (t.Kind == 0) d = SegSeg(q.A, q.B, t.A, t.B, out pq, out pt) - t.R;
            else if (t.Kind == 1) d = SegBox(q.A, q.B, t, out pq, out pt);
            else d = SegTri(q.A, q.B, t.A, t.B, t.C, out pq, out pt);
            return d - q.R;
        }

        public static bool Overlap(in Shape q, in Shape t)
        {
            if (q.Kind == 0) return Dist(q, t, out _, out _) <= 1e-5f;
            if (t.Kind == 0) return Dist(t, q, out _, out _) <= 1e-5f;
            return Sat(q, t, Vector3.zero, 0f, out _, out _) == 2;
        }

        // Sweeps q along unit dir up to max against t. initial: they overlap at the start (t = 0).
        public static bool Sweep(in Shape q, in Shape t, Vector3 dir, float max, out float dist, out Vector3 point, out Vector3 normal, out bool initial)
        {
            initial = false;
            if (q.IsRay) return Ray(q.A, dir, max, t, out dist, out point, out normal, out initial);
            if (q.Kind == 0) return Advance(q, t, dir, max, out dist, out point, out normal, out initial);
            if (t.Kind == 0)
            {
                bool hit = Advance(t, q, -dir, max, out dist, out point, out normal, out initial);
                point += dir * dist;
                normal = -normal;
                return hit;
            }
            int r = Sat(q, t, dir, max, out dist, out normal);
            point = Vector3.zero;
            if (r == 0) return false;
            initial = r == 2;
            Vector3 c = q.C + dir * dist;
            point = t.Kind == 1 ? PointBox(c, t) : PointTriangle(c, t.A, t.B, t.C);
            if (initial) normal = Away(t, c, -dir);
            return true;
        }

        static Vector3 Away(in Shape t, Vector3 from, Vector3 fallback)
        {
            if (t.Kind != 2) return (from - t.Center).sqrMagnitude > 1e-12f ? (from - t.Center).normalized : fallback;
            Vector3 n = Vector3.Cross(t.B - t.A, t.C - t.A).normalized;
            return Vector3.Dot(from - t.A, n) < 0f ? -n : n;
        }

        // Conservative advancement: step by the separating distance until contact (convex targets).
        static bool Advance(in Shape q, in Shape t, Vector3 dir, float max, out float dist, out Vector3 point, out Vector3 normal, out bool initial)
        {
            dist = 0f;
            initial = false;
            float d = Dist(q, t, out Vector3 pq, out Vector3 pt);
            if (d <= 1e-5f)
            {
                initial = true;
                Vector3 n = pq - pt;
                normal = n.sqrMagnitude > 1e-10f && (d > -q.R + 1e-5f) ? n.normalized : Away(t, q.Center, -dir);
                point = pt;
                return true;
            }
            for (int i = 0; i < 100; i++)
            {
                dist += d;
                if (dist > max) break;
                float nd = Dist(q.Moved(dir * dist), t, out pq, out pt);
                if (nd <= 1e-4f)
                {
                    Vector3 n = pq - pt;
                    normal = n.sqrMagnitude > 1e-12f ? n.normalized : -dir;
                    point = t.Kind == 0 ? pt + normal * t.R : pt;
                    return true;
                }
                if (nd >= d) break;
                d = nd;
            }
            point = normal = Vector3.zero;
            return false;
        }

        static bool Ray(Vector3 o, Vector3 d, float max, in Shape t, out float dist, out Vector3 point, out Vector3 normal, out bool initial)
        {
            dist = 0f;
            initial = false;
            point = normal = Vector3.zero;
            if (t.Kind == 2)
            {
                if (!RayTriangle(o, d, t.A, t.B, t.C, true, out dist, out _, out _) || dist > max) return false;
                point = o + d * dist;
                normal = Vector3.Cross(t.B - t.A, t.C - t.A).normalized;
                return true;
            }
            if (t.Kind == 1)
            {
                Vector3 lo = o - t.C, ax = default;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = i == 0 ? t.X : i == 1 ? t.Y : t.Z;
                    float h = t.H[i], p = Vector3.Dot(lo, a), v = Vector3.Dot(d, a);
                    if (Math.Abs(v) < 1e-12f)
                    {
                        if (p < -h || p > h) return false;
                        continue;
                    }
                    float t1 = (-h - p) / v, t2 = (h - p) / v;
                    if (t1 > t2)
                    {
                        float s = t1;
                        t1 = t2;
                        t2 = s;
                    }
                    if (t1 > enter)
                    {
                        enter = t1;
                        ax = v > 0f ? -a : a;
                    }
                    exit = Math.Min(exit, t2);
                    if (enter > exit) return false;
                }
                if (exit < 0f || enter > max) return false;
                if (enter < 0f)
                {
                    initial = true;
                    return false;
                }
                dist = enter;
                point = o + d * dist;
                normal = ax;
                return true;
            }
            if (t.A == t.B)
            {
                Vector3 m = o - t.A;
                float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - t.R * t.R;
                if (c <= 0f)
                {
                    initial = true;
                    return false;
                }
                float disc = b * b - c;
                if (b > 0f || disc < 0f) return false;
                dist = -b - (float)Math.Sqrt(disc);
                if (dist > max) return false;
                point = o + d * dist;
                normal = (point - t.A).normalized;
                return true;
            }
            // A ray against a capsule with distinct end points is found here by stepping forward
            // by the separating distance until it comes within 1e-4. The returned hit distance is
            // therefore approximate, unlike Unity's capsule raycast, which computes the hit
            // exactly.
            bool hit = Advance(Shape.Capsule(o, o, 0f), t, d, max, out dist, out point, out normal, out initial);
            return hit && !initial;
        }

        // Separating-axis test of a box q (moving by dir) against a box or triangle t: 0 miss, 1 hit at dist, 2 overlap at start.
        public static int Sat(in Shape q, in Shape t, Vector3 dir, float max, out float dist, out Vector3 normal)
        {
            dist = 0f;
            normal = -dir;
            Span<Vector3> va = stackalloc Vector3[8];
            Span<Vector3> vb = stackalloc Vector3[8];
            Span<Vector3> ea = stackalloc Vector3[3];
            Span<Vector3> eb = stackalloc Vector3[3];
            Corners(q, va);
            ea[0] = q.X;
            ea[1] = q.Y;
            ea[2] = q.Z;
            int nb;
            Vector3 tn;
            if (t.Kind == 1)
            {
                Corners(t, vb);
                nb = 8;
                eb[0] = t.X;
                eb[1] = t.Y;
                eb[2] = t.Z;
                tn = Vector3.zero;
            }
            else
            {
                vb[0] = t.A;
                vb[1] = t.B;
                vb[2] = t.C;
                nb = 3;
                eb[0] = t.B - t.A;
                eb[1] = t.C - t.B;
                eb[2] = t.A - t.C;
                tn = Vector3.Cross(eb[0], eb[1]);
            }
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int k = 0; k < 16; k++)
            {
                Vector3 axis = k < 3 ? ea[k] : k < 6 ? (t.Kind == 1 ? eb[k - 3] : (k == 3 ? tn : Vector3.zero)) : k < 15 ? Vector3.Cross(ea[(k - 6) / 3], eb[(k - 6) % 3]) : Vector3.zero;
                float len = axis.magnitude;
                if (len < 1e-6f) continue;
                axis /= len;
                float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    float p = Vector3.Dot(va[i], axis);
                    minA = Math.Min(minA, p);
                    maxA = Math.Max(maxA, p);
                }
                for (int i = 0; i < nb; i++)
                {
                    float p = Vector3.Dot(vb[i], axis);
                    minB = Math.Min(minB, p);
                    maxB = Math.Max(maxB, p);
                }
                float v = Vector3.Dot(dir, axis);
                if (Math.Abs(v) < 1e-9f)
                {
                    if (maxA < minB - Eps || maxB < minA - Eps) return 0;
                    continue;
                }
                float t1 = (minB - maxA) / v, t2 = (maxB - minA) / v;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = v > 0f ? -axis : axis;
                }
                exit = Math.Min(exit, t2);
                if (enter > exit + Eps) return 0;
            }
            if (enter <= 0f && exit >= 0f) return 2;
            if (exit < 0f || enter > max) return 0;
            dist = enter;
            return 1;
        }

        static void Corners(in Shape b, Span<Vector3> v)
        {
            for (int i = 0; i < 8; i++)
                v[i] = b.C + b.X * ((i & 1) != 0 ? b.H.x : -b.H.x) + b.Y * ((i & 2) != 0 ? b.H.y : -b.H.y) + b.Z * ((i & 4) != 0 ? b.H.z : -b.H.z);
        }

        // Slab test of a ray against an axis-aligned box: the entry distance, or false.
        public static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxDist, out float enter)
        {
            enter = 0f;
            float exit = maxDist;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float inv = 1f / d[i], t1 = (min[i] - o[i]) * inv, t2 = (max[i] - o[i]) * inv;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > enter) enter = t1;
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            return true;
        }
    }
}
