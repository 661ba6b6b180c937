/*
 * Loads generated mesh data into the chunk's mesh, one submesh per index array with the materials
 * in matching order, then runs the base Apply before recalculating normals.
 */
using UnityEngine;
using TerrainEngine;

public class Voxel2DChunkScript : TerrainChunkScript
{
	public override void Apply (IMeshData Data)
	{
		Mesh mesh = GetMesh(true);
		mesh.Clear(false);
		
		mesh.vertices = Data.Vertices;
		mesh.uv = Data.UVs;
		mesh.colors = Data.Colors;
        mesh.subMeshCount = Data.Materials.Length;
        for (int i = 0; i < Data.Indices.Length; i++)
        {
            mesh.SetTriangles(Data.Indices[i],i);
        }
        CRenderer.sharedMaterials = Data.Materials;

		base.Apply(Data);
		
        mesh.RecalculateNormals();
	}
}
