// Stand-in for UnityEngine (engine not on this machine): the meshes GameObject.CreatePrimitive gives, at Unity's sizes.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Primitives
    {
        internal static Mesh Build(PrimitiveType type)
        {
            var v = new List<Vector3>();
            var tri = new List<int>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        Vector3 u = n.y != 0f ? Vector3.right : Vector3.up, w = Vector3.Cross(u, n);
                        Face(v, tri, n * 0.5f, u * 0.5f, w * 0.5f);
                    }
                    break;
                case PrimitiveType.Plane:
                    Face(v, tri, Vector3.zero, Vector3.right * 5f, Vector3.forward * 5f);
                    break;
                case PrimitiveType.Quad:
                    Face(v, tri, Vector3.zero, Vector3.right * 0.5f, Vector3.up * 0.5f);
                    break;
                default:
                    var profile = new List<Vector2>();
                    if (type == PrimitiveType.Cylinder) profile.AddRange(new[] { new Vector2(0f, -1f), new Vector2(0.5f, -1f), new Vector2(0.5f, 1f), new Vector2(0f, 1f) });
                    else
                        for (int i = 0; i <= 8; i++)
                        {
                            float a = (i / 8f - 0.5f) * Mathf.PI;
                            var p = new Vector2(0.5f * Mathf.Cos(a), 0.5f * Mathf.Sin(a));
                            if (type != PrimitiveType.Capsule) profile.Add(p);
                            if (type == PrimitiveType.Capsule && i <= 4) profile.Add(p + new Vector2(0f, -0.5f));
                            if (type == PrimitiveType.Capsule && i >= 4) profile.Add(p + new Vector2(0f, 0.5f));
                        }
                    Lathe(v, tri, profile, 16);
                    break;
            }
            // Only positions and triangles are set before normals and bounds are recalculated, so
            // the mesh has no UVs or tangents, unlike Unity's built-in primitives, which carry
            // both.
            var mesh = new Mesh { name = type.ToString() };
            mesh.vertices = v.ToArray();
            mesh.triangles = tri.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        static void Face(List<Vector3> v, List<int> tri, Vector3 c, Vector3 u, Vector3 w)
        {
            int b = v.Count;
            v.AddRange(new[] { c - u - w, c + u - w, c + u + w, c - u + w });
            tri.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
        }

        static void Lathe(List<Vector3> v, List<int> tri, List<Vector2> profile, int segments)
        {
            for (int i = 0; i < profile.Count; i++)
                for (int j = 0; j <= segments; j++)
                {
                    float a = j * 2f * Mathf.PI / segments;
                    v.Add(new Vector3(profile[i].x * Mathf.Cos(a), profile[i].y, profile[i].x * Mathf.Sin(a)));
                }
            for (int i = 0; i + 1 < profile.Count; i++)
                for (int j = 0; j < segments; j++)
                {
                    int a = i * (segments + 1) + j, b = a + segments + 1;
                    tri.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
        }
    }
}
