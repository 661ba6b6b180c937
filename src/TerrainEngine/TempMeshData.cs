using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Growable buffers a mesher fills before copying them into an IMeshData. TriangleIndex is the
    /// index of the next vertex, so new triangles refer to it. Clear keeps the capacity.
    /// </summary>
    public class TempMeshData : IPoolable
    {
        public class TriangleList
        {
            public FList<int> Indices = new FList<int>(1024);
        }

        public FList<Vector3> Vertices = new FList<Vector3>(512);
        public FList<Vector3> Normals = new FList<Vector3>(512);
        public FList<Vector4> Tangents = new FList<Vector4>(16);
        public FList<Vector2> Uvs = new FList<Vector2>(512);
        public FList<Color> Colors = new FList<Color>(512);
        public TriangleList Triangles = new TriangleList();
        public int TriangleIndex;
        public int[][] CurrentIndices;
        public List<MaterialIdInformation> TempMaterials = new List<MaterialIdInformation>();

        public override void Clear()
        {
            Vertices.ClearFast();
            Normals.ClearFast();
            Tangents.ClearFast();
            Uvs.ClearFast();
            Colors.ClearFast();
            Triangles.Indices.ClearFast();
            TriangleIndex = 0;
            CurrentIndices = null;
            TempMaterials.Clear();
        }
    }
}
