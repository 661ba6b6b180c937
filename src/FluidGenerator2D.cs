/*
 * Turns a chunk's fluid interpolation grid into a flat mesh with one submesh for each palette
 * fluid entry of the requested Type. For each such entry it scans the chunk's cells and adds a
 * face for each cell of that entry's type with positive volume. It also appends four UVs inset
 * half a texel inside the tile's first rect. The entry's triangle indices are then copied out and
 * cleared, so the next entry starts a new submesh, while vertices, colors and UVs keep growing in
 * one shared buffer. The pooled result is closed, and null is returned, when it fails IsValid.
 */
using UnityEngine;
using System.Collections.Generic;
using TerrainEngine;

public class FluidGenerator2D : FluidMeshConstructor
{
	public FluidGenerator2D()
	{
	}
	
	/// <summary>
	/// Builds one submesh per palette fluid of this Type, reading only the chunk's z 0 layer.
	/// </summary>
	public override IMeshData GenerateMesh (ActionThread Thread,TerrainBlock Block, int ChunkId, FluidDatas FData, FluidInterpolation Interpolations, FluidInformation FInfo, byte Type)
	{
		TempMeshData Data = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
		IMeshData IData = PoolManager.UPool.GetSimpleMeshData();
		List<Material> List = new List<Material>();
		List<int[]> Inds = new List<int[]>();
		// The chunk's cells sit at +1 in the interpolation grid, inside its one-cell border; the
		// 2D layer is z 0.
		int MaxVoxel = Block.Information.VoxelPerChunk;
		int x,y;
		int Length = 0;
		int Count = 0;
		foreach(Voxel2DInformation Info in  ((Voxel2DPalette)TerrainManager.Instance.Palette).VoxelBlocks)
		{
			if(Info.VoxelType == VoxelTypes.FLUID && Info.Type == Type)
			{
				Rect UV = Info.Uvs[0,0];
				for(x = 0; x <MaxVoxel; x++)
				for(y = 0; y < MaxVoxel; y++)
				{
					if(Interpolations[x+1,y+1,1].Type != Info.Type)
						continue;
					Length = Interpolations[x+1,y+1,1].Volume;
					if(Length > 0 && Interpolations[x+1,y+1,1].Type == Info.Type)
					{	
						// Volume 0..255 becomes a fill fraction clamped to 0.2..1.0, with anything
						// above 0.8 snapped to full; volume 30 gives 0.118, which is raised to
						// 0.2, so AddFace gets 0.8.
						float Water = Length/255.0f;
						if(Water > 0.8f)
							Water = 1.0f;
						else if(Water < 0.2f)
							Water = 0.2f;
						Voxel2DBlock.AddFace(x,y,0,ref Data,Color.white,new Vector2(1,1),default(Vector2),1.0f-Water);
						Data.Uvs.Add(new Vector2(UV.x+Info.Epsilon.x,UV.y+UV.height-Info.Epsilon.y));
						Data.Uvs.Add(new Vector2(UV.x+UV.width-Info.Epsilon.x,UV.y+UV.height-Info.Epsilon.y));
						Data.Uvs.Add(new Vector2(UV.x+Info.Epsilon.x,UV.y+Info.Epsilon.y));
						Data.Uvs.Add(new Vector2(UV.x+UV.width-Info.Epsilon.x,UV.y+Info.Epsilon.y));
					}
				}
				Inds.Add(Data.Triangles.Indices.ToArray());
				List.Add(Info.FluidMaterial);
				Data.Triangles.Indices.ClearFast();
				Count ++;
			}
		}
		IData.Materials = List.ToArray();
		IData.Indices = Inds.ToArray();
		IData.Colors = Data.Colors.ToArray();
		IData.Vertices = Data.Vertices.ToArray();
		IData.UVs = Data.Uvs.ToArray();
		if(!IData.IsValid())
		{
			IData.Close();
			IData = null;
		}
		return IData;
	}
}
