// Stand-in for UnityEngine (engine not on this machine): Mesh, a data holder for vertices, channels and submeshes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_UV = new Vector2[0];
        Vector2[] m_UV2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_Indices = new List<int[]> { new int[0] };
        List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };

        internal MeshFilter owner;

        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = Copy(value); }
        }

        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])m_UV2.Clone(); } set { m_UV2 = Copy(value); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Copy(value); } }

        public int subMeshCount
        {
            get { return m_Indices.Count; }
            set
            {
                while (m_Indices.Count > Math.Max(value, 1))
                {
                    m_Indices.RemoveAt(m_Indices.Count - 1);
                    m_Topology.RemoveAt(m_Topology.Count - 1);
                }
                while (m_Indices.Count < value)
                {
                    m_Indices.Add(new int[0]);
                    m_Topology.Add(MeshTopology.Triangles);
                }
            }
        }

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                for (int i = 0; i < m_Indices.Count; i++)
                {
                    all.AddRange(GetTriangles(i));
                }
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetIndices(value, MeshTopology.Triangles, 0);
            }
        }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.m_Vertices = m_Vertices;
            m.m_Normals = m_Normals;
            m.m_Tangents = m_Tangents;
            m.m_UV = m_UV;
            m.m_UV2 = m_UV2;
            m.m_Colors = m_Colors;
            m.bounds = bounds;
            m.m_Indices = new List<int[]>(m_Indices);
            m.m_Topology = new List<MeshTopology>(m_Topology);
            return m;
        }

        static T[] Copy<T>(T[] a)
        {
            return a == null ? new T[0] : (T[])a.Clone();
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// The argument is ignored here; in Unity it only decides whether the vertex attribute
        /// layout is kept, which this class doesn't track.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_Colors = new Color[0];
            m_Indices = new List<int[]> { new int[0] };
            m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            bounds = new Bounds();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh < 0 || submesh >= m_Indices.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            // Index counts are not checked against the topology here, so a triangle list whose
            // length isn't a multiple of three is stored, while Unity rejects it with an error.
            int[] copy = Copy(indices);
            for (int i = 0; i < copy.Length; i++)
            {
                if (copy[i] < 0 || copy[i] >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }
            m_Indices[submesh] = copy;
            m_Topology[submesh] = topology;
            RecalculateBounds();
        }

        public int[] GetIndices(int submesh)
        {
            return (int[])m_Indices[submesh].Clone();
        }

        public int[] GetTriangles(int submesh)
        {
            int[] idx = m_Indices[submesh];
            if (m_Topology[submesh] == MeshTopology.Triangles)
            {
                return (int[])idx.Clone();
            }
            if (m_Topology[submesh] != MeshTopology.Quads)
            {
                return new int[0];
            }
            int[] tris = new int[idx.Length / 4 * 6];
            for (int q = 0, t = 0; q + 3 < idx.Length; q += 4)
            {
                tris[t++] = idx[q];
                tris[t++] = idx[q + 1];
                tris[t++] = idx[q + 2];
                tris[t++] = idx[q];
                tris[t++] = idx[q + 2];
                tris[t++] = idx[q + 3];
            }
            return tris;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                n[tris[i]] += face;
                n[tris[i + 1]] += face;
                n[tris[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            m_Normals = n;
        }

        public void RecalculateTangents()
        {
            int count = m_Vertices.Length;
            if (m_UV.Length != count)
            {
                return;
            }
            Vector3[] n = m_Normals.Length == count ? m_Normals : new Vector3[count];
            Vector3[] tan = new Vector3[count], bin = new Vector3[count];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int i1 = tris[i], i2 = tris[i + 1], i3 = tris[i + 2];
                Vector3 e1 = m_Vertices[i2] - m_Vertices[i1], e2 = m_Vertices[i3] - m_Vertices[i1];
                Vector2 d1 = m_UV[i2] - m_UV[i1], d2 = m_UV[i3] - m_UV[i1];
                float det = d1.x * d2.y - d2.x * d1.y;
                float r = det == 0f ? 0f : 1f / det;
                Vector3 s = (e1 * d2.y - e2 * d1.y) * r;
                Vector3 t = (e2 * d1.x - e1 * d2.x) * r;
                tan[i1] += s; tan[i2] += s; tan[i3] += s;
                bin[i1] += t; bin[i2] += t; bin[i3] += t;
            }
            Vector4[] result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 t = (tan[i] - n[i] * Vector3.Dot(n[i], tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n[i], tan[i]), bin[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }
    }
}
