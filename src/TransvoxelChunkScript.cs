using TerrainEngine;
using UnityEngine;

/// <summary>
/// Basic chunk script
/// </summary>
public class TransvoxelChunkScript : TerrainChunkScript
{

    /// <summary>
    /// Apply the mesh
    /// </summary>
    /// <param name="Data"></param>
    public override void Apply(IMeshData Data)
    {
        // get mesh
        Mesh mesh = GetMesh(true);

        // Clear first so the old triangle indices never point past a shorter vertex array being
        // assigned next.
        mesh.Clear(false);

        mesh.vertices = Data.Vertices;
        mesh.normals = Data.Normals;
        // Only the first index list is used, as one triangle submesh.
        mesh.SetIndices(Data.Indices[0], MeshTopology.Triangles, 0);
    }

}
