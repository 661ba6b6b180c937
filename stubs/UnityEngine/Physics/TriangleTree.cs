// Stand-in for UnityEngine (engine not on this machine): a bounding-volume tree over a mesh collider's world triangles (internal).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class TriangleTree
    {
        public readonly Matrix4x4 Matrix;
        public readonly Vector3[] V;
        public readonly int[] T;
        public readonly Bounds Bounds;
        Vector3[] m_Min, m_Max;
        int[] m_Left, m_Start, m_Count, m_Order;
        int m_Nodes;

        public int Count => T.Length / 3;

        public TriangleTree(Vector3[] local, int[] tris, Matrix4x4 m)
        {
            Matrix = m;
            V = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++) V[i] = m.MultiplyPoint3x4(local[i]);
            T = tris;
            int n = Count;
            m_Order = new int[n];
            Vector3[] cen = new Vector3[n], tmin = new Vector3[n], tmax = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                m_Order[i] = i;
                Vector3 a = V[T[i * 3]], b = V[T[i * 3 + 1]], c = V[T[i * 3 + 2]];
                tmin[i] = Vector3.Min(a, Vector3.Min(b, c));
                tmax[i] = Vector3.Max(a, Vector3.Max(b, c));
                cen[i] = (tmin[i] + tmax[i]) * 0.5f;
            }
            int cap = Math.Max(1, 2 * n);
            m_Min = new Vector3[cap];
            m_Max = new Vector3[cap];
            m_Left = new int[cap];
            m_Start = new int[cap];
            m_Count = new int[cap];
            m_Nodes = 1;
            Build(0, 0, n, cen, tmin, tmax, new float[n]);
            Bounds b0 = new Bounds();
            b0.SetMinMax(m_Min[0], m_Max[0]);
            Bounds = b0;
        }

        void Build(int node, int start, int count, Vector3[] cen, Vector3[] tmin, Vector3[] tmax, float[] keys)
        {
            Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
            for (int i = start; i < start + count; i++)
            {
                mn = Vector3.Min(mn, tmin[m_Order[i]]);
                mx = Vector3.Max(mx, tmax[m_Order[i]]);
            }
            if (count == 0) mn = mx = Vector3.zero;
            m_Min[node] = mn;
            m_Max[node] = mx;
            m_Start[node] = start;
            m_Count[node] = count;
            m_Left[node] = -1;
            if (count <= 4) return;
            Vector3 e = mx - mn;
            int axis = e.x > e.y && e.x > e.z ? 0 : e.y > e.z ? 1 : 2;
            for (int i = start; i < start + count; i++) keys[i] = cen[m_Order[i]][axis];
            Array.Sort(keys, m_Order, start, count);
            int half = count / 2, left = m_Nodes;
            m_Nodes += 2;
            m_Left[node] = left;
            Build(left, start, half, cen, tmin, tmax, keys);
            Build(left + 1, start + half, count - half, cen, tmin, tmax, keys);
        }

        public void Tri(int i, out Vector3 a, out Vector3 b, out Vector3 c)
        {
            a = V[T[i * 3]];
            b = V[T[i * 3 + 1]];
            c = V[T[i * 3 + 2]];
        }

        // Triangles whose boxes a ray from o along d (up to max) meets once each box is grown by inflate; all of them when inflate is for an overlap (max 0).
        public void Collect(Vector3 o, Vector3 d, float max, Vector3 inflate, List<int> result)
        {
            Span<int> stack = stackalloc int[64];
            int sp = 0;
            stack[sp++] = 0;
            while (sp > 0)
            {
                int n = stack[--sp];
                if (!Geo.RayAabb(o, d, m_Min[n] - inflate, m_Max[n] + inflate, max, out _)) continue;
                if (m_Left[n] < 0)
                {
                    for (int i = m_Start[n]; i < m_Start[n] + m_Count[n]; i++) result.Add(m_Order[i]);
                    continue;
                }
                stack[sp++] = m_Left[n];
                stack[sp++] = m_Left[n] + 1;
            }
        }

        public bool Raycast(Vector3 o, Vector3 d, float max, out float best, out int tri, out float bu, out float bv)
        {
            best = max;
            tri = -1;
            bu = bv = 0f;
            Span<int> stack = stackalloc int[64];
            int sp = 0;
            stack[sp++] = 0;
            while (sp > 0)
            {
                int n = stack[--sp];
                if (!Geo.RayAabb(o, d, m_Min[n], m_Max[n], best, out _)) continue;
                if (m_Left[n] < 0)
                {
                    for (int i = m_Start[n]; i < m_Start[n] + m_Count[n]; i++)
                    {
                        int k = m_Order[i];
                        Tri(k, out Vector3 a, out Vector3 b, out Vector3 c);
                        if (Geo.RayTriangle(o, d, a, b, c, true, out float t, out float u, out float v) && t <= best)
                        {
                            best = t;
                            tri = k;
                            bu = u;
                            bv = v;
                        }
                    }
                    continue;
                }
                stack[sp++] = m_Left[n];
                stack[sp++] = m_Left[n] + 1;
            }
            return tri >= 0;
        }
    }
}
