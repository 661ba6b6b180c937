/*
 * Draws a mesh's per-vertex normals and tangents as gizmo lines while its object is selected, and
 * can edit the shared mesh in place through inspector flags. Start and the gizmo pass both look up
 * the MeshFilter and its shared mesh lazily. The gizmo pass then runs each set flag once, clearing
 * it, before drawing. Edits go to sharedMesh, so every object using that mesh sees them.
 */
using UnityEngine;

[RequireComponent(typeof (MeshFilter))]
public class MeshDisplay : MonoBehaviour
{
    public bool RegenerateNormals;
    public bool RegenerateTangents;
    public Vector3[] Vertices;
    public Vector2[] Uvs;
    public Vector4[] Tangents;
    public Vector3[] Normals;
    public Color[] Colors;
    public int[] Indices;
    /// <summary>
    /// One-shot trigger: the next gizmo pass rotates the mesh and clears this flag, so each tick
    /// adds another 10 degrees about Y.
    /// </summary>
    public bool Rotate;

    public bool showNormals = true;
    public bool showTangents = true;

    /// <summary>
    /// TransformDirection ignores the object's scale, so a unit normal draws a line exactly this
    /// many world units long.
    /// </summary>
    public float displayLengthScale = 1;

    public Color normalColor = Color.red;
    public Color tangentColor = Color.blue;

    MeshFilter meshFilter;
    Mesh mesh;

    void Start()
    {
        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
        }
        if (mesh == null)
        {
            mesh = meshFilter.sharedMesh;
        }

        Vertices = mesh.vertices;
        Colors = mesh.colors;
        Normals = mesh.normals;
    }
    /// <summary>
    /// Gizmos are also drawn in edit mode, where Start has not run, so the filter and mesh are
    /// looked up here too.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
        }
        if (meshFilter == null)
        {
            Debug.LogWarning("Cannot find MeshFilter");
            return;
        }
        if (mesh == null)
        {
            mesh = meshFilter.sharedMesh;
        }
        if (mesh == null)
        {
            Debug.LogWarning("Cannot find mesh");
            return;
        }

        if (Rotate)
        {
            Quaternion Q = Quaternion.Euler(0, 10, 0);
            Vertices = mesh.vertices;
            Normals = mesh.normals;

            for (int Id = 0; Id < Vertices.Length; Id++)
            {
                Vertices[Id] = Q * Vertices[Id];
            }
            for (int Id = 0; Id < Normals.Length; Id++)
            {
                Normals[Id] = Q * Normals[Id];
            }

            mesh.vertices = Vertices;
            mesh.normals = Normals;
            RegenerateTangents = true;
            Rotate = false;
        }

        if (RegenerateNormals)
        {
            RegenerateNormals = false;
            mesh.RecalculateNormals();
            Vertices = mesh.vertices;
            Tangents = mesh.tangents;
            Uvs = mesh.uv;
            Indices = mesh.GetIndices(0);
        }

        if (RegenerateTangents)
        {
            RegenerateTangents = false;
        }

        // Lines are drawn only when the array has one entry per vertex. A mesh without tangents
        // has an empty array and skips them.
        bool displayNormals = showNormals && mesh.normals.Length == mesh.vertices.Length;
        bool displayTangents = showTangents && mesh.tangents.Length == mesh.vertices.Length;

        // This walks triangle indices, so a vertex shared by three triangles has its lines drawn
        // three times.
        foreach (var i in mesh.triangles)
        {
            var v = transform.TransformPoint(mesh.vertices[i]);

            if (displayNormals)
            {
                var n = transform.TransformDirection(mesh.normals[i]);

                Gizmos.color = normalColor;
                Gizmos.DrawLine(v, v + n * displayLengthScale);
            }

            if (displayTangents)
            {
                // The Vector4 tangent converts to Vector3 by dropping w, its handedness sign.
                var t = transform.TransformDirection(mesh.tangents[i]);

                Gizmos.color = tangentColor;
                Gizmos.DrawLine(v, v + t * displayLengthScale);
            }
        }
    }
}
