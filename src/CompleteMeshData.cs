using UnityEngine;
using TerrainEngine;

/// <summary>
/// Mesh data with every channel. The C* fields are the storage behind the IMeshData arrays, so
/// filling CVertices is the same as setting Vertices. Clear drops the arrays.
/// </summary>
public class CompleteMeshData : IMeshData
{
    public Vector3[] CVertices;
    public Vector3[] CNormals;
    public Vector4[] CTangents;
    public Vector2[] CUVs;
    public Color[] CColors;
    public int[][] CIndices;
    public Material[] CMaterials;

    public override Vector3[] Vertices { get { return CVertices; } set { CVertices = value; } }
    public override Vector3[] Normals { get { return CNormals; } set { CNormals = value; } }
    public override Vector4[] Tangents { get { return CTangents; } set { CTangents = value; } }
    public override Vector2[] UVs { get { return CUVs; } set { CUVs = value; } }
    public override Color[] Colors { get { return CColors; } set { CColors = value; } }
    public override int[][] Indices { get { return CIndices; } set { CIndices = value; } }
    public override Material[] Materials { get { return CMaterials; } set { CMaterials = value; } }

    public override void Clear()
    {
        base.Clear();
        CVertices = null;
        CNormals = null;
        CTangents = null;
        CUVs = null;
        CColors = null;
        CIndices = null;
        CMaterials = null;
    }
}
