using UnityEngine;

namespace Brivenex.Mesh
{
    /// <summary>
    /// Mesh data for road and sidewalk pieces and per-vertex tangents. A piece is a slab over its
    /// four corners, ordered (-x,+z), (+x,+z), (+x,-z), (-x,-z) as the pieces keep them: the top
    /// is raised by height and, when height is above 0, four sides run down to the corners. Quads
    /// are wound and indexed as Mesh.DrawCube does, so the data can be added with Mesh.AddData.
    /// </summary>
    public static class Utility
    {
        // Texture cells of the road and sidewalk materials, as Mesh.SetUvs lays them out.
        private static readonly Rect RoadSingle = Rect.MinMaxRect(0.0f, 0.9f, 0.5f, 1.0f);
        private static readonly Rect RoadCrosswalk = Rect.MinMaxRect(0.0f, 0.8f, 0.5f, 0.9f);
        private static readonly Rect RoadTurn = Rect.MinMaxRect(0.5f, 0.5f, 1.0f, 1.0f);
        private static readonly Rect RoadThreeWay = Rect.MinMaxRect(0.0f, 0.0f, 0.5f, 0.5f);
        private static readonly Rect RoadFourWay = Rect.MinMaxRect(0.5f, 0.0f, 1.0f, 0.5f);
        private static readonly Rect Sidewalk = Rect.MinMaxRect(0.0f, 0.0f, 1.0f, 1.0f);

        /// <summary>
        /// The road texture strip runs along the piece's long side: x for unit rotation 0, z for 1.
        /// </summary>
        public static Data CreatePiece(City.Infrastructure.Road.Piece piece, float height, bool crosswalk)
        {
            return Slab(piece.Vertices, height, crosswalk ? RoadCrosswalk : RoadSingle, piece.UnitRotation);
        }

        public static Data CreatePiece(City.Infrastructure.Sidewalk.Piece piece, float height)
        {
            return Slab(piece.Vertices, height, Sidewalk, 0);
        }

        /// <summary>
        /// The intersection tiles are 10 x 10 around center + offset; turnType 0-3 turns the
        /// texture by quarter turns.
        /// </summary>
        public static Data CreateIntersectionPiece_Turn(Vector3 center, float height, Vector3 offset, byte turnType)
        {
            return Slab(Square(center + offset), height, RoadTurn, turnType);
        }

        public static Data CreateIntersectionPiece_Threeway(Vector3 center, float height, Vector3 offset, byte turnType)
        {
            return Slab(Square(center + offset), height, RoadThreeWay, turnType);
        }

        public static Data CreateIntersectionPiece_Fourway(Vector3 center, float height, Vector3 offset, byte turnType)
        {
            return Slab(Square(center + offset), height, RoadFourWay, turnType);
        }

        /// <summary>
        /// Tangents from the triangles' uv directions, made orthogonal to the normals; w is the
        /// handedness (-1 when the uv is mirrored).
        /// </summary>
        public static Vector4[] GetMeshTangents(UnityEngine.Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uv = mesh.uv;
            int[] triangles = mesh.triangles;
            Vector4[] tangents = new Vector4[vertices.Length];
            if (uv.Length != vertices.Length || normals.Length != vertices.Length)
            {
                return tangents;
            }

            Vector3[] sDirections = new Vector3[vertices.Length];
            Vector3[] tDirections = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 e1 = vertices[b] - vertices[a];
                Vector3 e2 = vertices[c] - vertices[a];
                Vector2 d1 = uv[b] - uv[a];
                Vector2 d2 = uv[c] - uv[a];
                float det = d1.x * d2.y - d2.x * d1.y;
                if (Mathf.Abs(det) < 1e-8f)
                {
                    continue;
                }
                float r = 1f / det;
                Vector3 s = (e1 * d2.y - e2 * d1.y) * r;
                Vector3 t = (e2 * d1.x - e1 * d2.x) * r;
                sDirections[a] += s; sDirections[b] += s; sDirections[c] += s;
                tDirections[a] += t; tDirections[b] += t; tDirections[c] += t;
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 n = normals[i];
                Vector3 tangent = sDirections[i];
                Vector3.OrthoNormalize(ref n, ref tangent);
                float w = Vector3.Dot(Vector3.Cross(n, tangent), tDirections[i]) < 0f ? -1f : 1f;
                tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z, w);
            }
            return tangents;
        }

        private static Vector3[] Square(Vector3 center)
        {
            return new Vector3[]
            {
                center + new Vector3(-5f, 0f, 5f),
                center + new Vector3(5f, 0f, 5f),
                center + new Vector3(5f, 0f, -5f),
                center + new Vector3(-5f, 0f, -5f)
            };
        }

        private static Data Slab(Vector3[] corners, float height, Rect cell, int quarterTurns)
        {
            Data data = new Data();
            Vector2[] cellCorners = { new Vector2(cell.xMin, cell.yMax), new Vector2(cell.xMax, cell.yMax), new Vector2(cell.xMax, cell.yMin), new Vector2(cell.xMin, cell.yMin) };
            Vector3[] top = new Vector3[4];
            Vector2[] topUv = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                top[i] = corners[i] + Vector3.up * height;
                topUv[i] = cellCorners[(3 - i + quarterTurns) % 4];
            }

            Quad(data, top[3], top[2], top[1], top[0], topUv[3], topUv[2], topUv[1], topUv[0]);

            if (height > 0f)
            {
                for (int i = 0; i < 4; i++)
                {
                    int j = (i + 1) % 4;
                    Quad(data, top[i], top[j], corners[j], corners[i], cellCorners[0], cellCorners[1], cellCorners[2], cellCorners[3]);
                }
            }
            return data;
        }

        private static void Quad(Data data, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector2 uvA, Vector2 uvB, Vector2 uvC, Vector2 uvD)
        {
            data.Add_Vertex(a);
            data.Add_Vertex(b);
            data.Add_Vertex(c);
            data.Add_Vertex(d);
            data.AddRange_UVs(new Vector2[] { uvA, uvB, uvC, uvD });
            data.Triangles.AddRange(new int[] { data.FaceCount + 3, data.FaceCount + 1, data.FaceCount, data.FaceCount + 3, data.FaceCount + 2, data.FaceCount + 1 });
            data.FaceCount += 4;
        }
    }
}
