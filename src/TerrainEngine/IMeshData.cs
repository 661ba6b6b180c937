using UnityEngine;
using UnityEngine.Rendering;

namespace TerrainEngine
{
    /// <summary>
    /// Pooled mesh result: the arrays of one mesh with one index list per submesh and its
    /// materials. States carries the UV/colour/shadow flags; shadows are cast when CAST_SHADOW is
    /// set. VerticesCount and IndiceCount are sizes a builder may record before filling arrays.
    /// </summary>
    public abstract class IMeshData : IPoolable
    {
        public MeshDataStates States;
        public int VerticesCount;
        public int IndiceCount;

        public abstract Vector3[] Vertices { get; set; }
        public abstract Vector3[] Normals { get; set; }
        public abstract Vector4[] Tangents { get; set; }
        public abstract Vector2[] UVs { get; set; }
        public abstract Color[] Colors { get; set; }
        public abstract int[][] Indices { get; set; }
        public abstract Material[] Materials { get; set; }

        public ShadowCastingMode CastingMode
        {
            get { return (States & MeshDataStates.CAST_SHADOW) != 0 ? ShadowCastingMode.On : ShadowCastingMode.Off; }
        }

        public void SetUVs(Vector2[] UVs)
        {
            this.UVs = UVs;
        }

        /// <summary>
        /// Valid when there are vertices and at least one non-empty index list.
        /// </summary>
        public virtual bool IsValid()
        {
            if (Vertices == null || Vertices.Length == 0 || Indices == null)
                return false;
            for (int i = 0; i < Indices.Length; i++)
            {
                if (Indices[i] != null && Indices[i].Length != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the mesh content. Channels whose length differs from the vertex count are left
        /// out; without normals they are recalculated.
        /// </summary>
        public virtual void Apply(Mesh M)
        {
            Vector3[] V = Vertices;
            int n = V == null ? 0 : V.Length;
            M.Clear(false);
            M.vertices = V;
            if (Normals != null && Normals.Length == n)
                M.normals = Normals;
            if (Tangents != null && Tangents.Length == n)
                M.tangents = Tangents;
            if (UVs != null && UVs.Length == n)
                M.uv = UVs;
            if (Colors != null && Colors.Length == n)
                M.colors = Colors;
            int[][] I = Indices;
            M.subMeshCount = I == null ? 0 : I.Length;
            for (int i = 0; i < M.subMeshCount; i++)
                M.SetTriangles(I[i] ?? new int[0], i);
            if (Normals == null || Normals.Length != n)
                M.RecalculateNormals();
            M.RecalculateBounds();
        }

        public override void Clear()
        {
            States = 0;
            VerticesCount = IndiceCount = 0;
        }
    }
}
