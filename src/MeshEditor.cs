/*
 * Lets a mesh be edited by hand in edit mode: each vertex is a small sphere child whose name
 * carries its index and UV. Every Update rebuilds the mesh's vertices and UVs from those
 * children's local positions. Start makes sure a filter, renderer and mesh exist, and spawns the
 * spheres once from the current mesh. Setting CreatePlane adds four spheres and two triangles on
 * the next Update, after which the flag clears.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class MeshEditor : MonoBehaviour
{
    public MeshFilter Filter;
    public MeshRenderer Renderer;
    public Mesh CMesh;

    public bool CreatePlane;

    public int[] Indices;
    public Vector3[] Vertices;
    public Vector2[] Uvs;

    // Use this for initialization
    void Start()
    {
        if (Filter == null)
        {
            Filter = GetComponent<MeshFilter>();
        }
        if (Filter == null)
        {
            Filter = gameObject.AddComponent<MeshFilter>();
        }
        if (Renderer == null)
        {
            Renderer = GetComponent<MeshRenderer>();
        }
        if (Renderer == null)
        {
            Renderer = gameObject.AddComponent<MeshRenderer>();
        }

        if (CMesh == null)
        {
            CMesh = Filter.sharedMesh;
        }
        if (CMesh == null)
        {
            CMesh = new Mesh();
            Filter.sharedMesh = CMesh;
        }

        // The loop bound is 0 when any child named Vertex already exists, so spheres are spawned
        // only for an object that has none.
        for (int Id = HasVertexChild() ? 0 : CMesh.vertices.Length, x = 0; x < Id; x++)
        {
            CreateVertex(CMesh.vertices[x], x, CMesh.uv[x].x, CMesh.uv[x].y);
        }
    }

    private bool HasVertexChild()
    {
        foreach (Transform Child in transform)
        {
            if (Child.name.Split(':')[0] == "Vertex")
            {
                return true;
            }
        }
        return false;
    }

    public void CreateVertex(Vector3 Position, int Id, float UvX, float UvY)
    {
        GameObject GO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        GO.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        // Name format is Vertex:index:u:v:, which Update parses back. Writing and parsing both use
        // the current culture's number format.
        GO.name = "Vertex:" + Id + ":" + UvX + ":" + UvY + ":";

        GO.transform.parent = transform;
        // The sphere sits at the vertex.
        GO.transform.localPosition = Position;
    }

    public void AddTriangle(int a, int b, int c)
    {
        Indices = CMesh.GetIndices(0);

        if (Indices == null)
        {
            Indices = new int[3];
        }
        else
        {
            // Appends to submesh 0: with 6 existing indices, a, b and c land in slots 6, 7 and 8.
            int Id = Indices.Length;
            Array.Resize(ref Indices, Indices.Length + 3);

            Indices[Id + 0] = a;
            Indices[Id + 1] = b;
            Indices[Id + 2] = c;
        }

        CMesh.SetIndices(Indices, MeshTopology.Triangles, 0);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs on every Update, so moving a sphere changes the mesh on the next call.
        Vertices = CMesh.vertices;
        Uvs = CMesh.uv;

        if (Vertices == null)
        {
            Vertices = new Vector3[0];
        }
        if (Uvs == null)
        {
            Uvs = new Vector2[0];
        }

        int ipos = 0;
        if (CreatePlane)
        {
            // New vertices are numbered from the current count: with 4 vertices, spheres 4 to 7
            // form a unit square in the XZ plane at y 0.
            ipos = Vertices.Length;
            CreateVertex(new Vector3(0, 0, 1), Vertices.Length + 0, 0, 0);
            CreateVertex(new Vector3(1, 0, 1), Vertices.Length + 1, 1, 0);
            CreateVertex(new Vector3(1, 0, 0), Vertices.Length + 2, 1, 1);
            CreateVertex(new Vector3(0, 0, 0), Vertices.Length + 3, 0, 1);
        }

        // The plane spheres are already children, so this pass writes their positions before the
        // triangles below reference them.
        foreach (Transform Child in transform)
        {
            string[] v = Child.name.Split(':');
            if (v[0] == "Vertex")
            {
                var id = int.Parse(v[1]);
                // An index past the end grows both arrays to index + 1, and skipped slots stay
                // zero. A child numbered 9 with 5 vertices gives 10 entries.
                if (id >= Vertices.Length)
                {
                    Array.Resize(ref Vertices, id + 1);
                    Array.Resize(ref Uvs, id + 1);
                }
                Vertices[id] = Child.localPosition;
                Uvs[id].x = float.Parse(v[2]);
                Uvs[id].y = float.Parse(v[3]);
            }
        }
        CMesh.vertices = Vertices;
        CMesh.uv = Uvs;

        if (CreatePlane)
        {
            CreatePlane = false;
            // Two triangles sharing the diagonal from the first to the third corner cover the
            // square.
            AddTriangle(ipos + 0, ipos + 1, ipos + 2);
            AddTriangle(ipos + 0, ipos + 2, ipos + 3);
        }

        CMesh.RecalculateNormals();
        Filter.sharedMesh = CMesh;
        name = "Vertex:" + Vertices.Length + ",Indices=" + CMesh.GetIndices(0).Length;
    }
}
