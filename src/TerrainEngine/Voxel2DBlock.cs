/*
 * Builds the render mesh for one chunk of a 2D voxel block made of stacked depth layers. Generate
 * copies each layer's voxel types into a padded grid held in a pooled container, lights each
 * layer, and flags which palette types occur inside the chunk. It then builds one submesh per
 * flagged type, with a tile quad per voxel chosen from its neighbour pattern and a black border
 * quad on each side whose neighbour is empty. AddFace and AddAroundFaces append to one shared
 * TempMeshData, so only triangle indices are split per submesh while vertices, UVs and colours
 * accumulate across all of them.
 */
using TerrainEngine;
using UnityEngine;
using System;

namespace TerrainEngine
{
	[System.Serializable]
	public class Voxel2DBlock : TerrainBlock
	{
		/// <summary>
		/// Block settings come from the manager's Informations, handed to the base constructor.
		/// </summary>
		public Voxel2DBlock(TerrainManager Manager) :
			base(Manager.Informations)
		{
		}

		/// <summary>
		/// Returns WorldPosition relative to this block's origin, converted to VectorI3; the Remove
		/// flag does not change the result.
		/// </summary>
		public override VectorI3 GetVoxelFromWorldPosition(Vector3 WorldPosition, bool Remove)
		{
			return (WorldPosition - this.WorldPosition);
		}


		/// <summary>
		/// Scratch data taken from the thread pool in Generate and closed at its end, so its arrays
		/// are reused between chunks.
		/// </summary>
		public class Voxel2DTempInformationContainer : IPoolable
		{
			/// <summary>
			/// One grid per depth layer; every layer grid is replaced on each Generate call.
			/// </summary>
			public Voxel2DTempInformation[][,] Blocks;
			/// <summary>
			/// Reseeded from block id, chunk id and origin, so results repeat for the same chunk.
			/// </summary>
			public NetFastRandom FRandom = new NetFastRandom();

			/// <summary>
			/// Indexed by voxel type; true once that type occurs inside the chunk's own cells.
			/// </summary>
			public bool[] activeSubmesh;

			public Voxel2DTempInformationContainer()
			{
			}

			/// <summary>
			/// Resets every type flag so the next chunk starts with no submeshes; Blocks needs no
			/// reset because Generate overwrites each layer.
			/// </summary>
			public override void Clear()
			{
				for (int Id = activeSubmesh.Length - 1; Id >= 0 ; Id--)
				{
					activeSubmesh[Id] = false;
				}
			}
		}

		// '======================================================================================================================
		// ' GenerateMesh
		// '======================================================================================================================
		public override void Generate(ActionThread Thread, ref TempMeshData Info, ref IMeshData Data, int ChunkId)
		{
			int Depth = (TerrainManager.Instance as Voxel2DManager).Depth;

			int WorldX = 0;
			int WorldY = 0;
			int WorldZ = 0;

			// Origin of Chunk
			TerrainChunk.GetChunkStart(Information.ChunkPerBlock, Information.VoxelPerChunk, ref WorldX, ref WorldY, ref WorldZ, ChunkId);

			// A chunk starting beyond the last layer yields no mesh, and Info and Data are left as
			// passed in.
			if (WorldZ > Depth)
				return;

			Info	= Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
			Data	= PoolManager.UPool.GetColorUVMeshData();

			// 
			// Container
			// 
			Voxel2DTempInformationContainer Container = Thread.Pool.GetData<Voxel2DTempInformationContainer>("Voxel2DTempInformationContainer", false);

			if (Container.Blocks == null)
				Container.Blocks = new Voxel2DTempInformation[Depth][,];

			// One flag per palette entry, so any type byte below GetDataCount can index it.
			if (Container.activeSubmesh == null)
				Container.activeSubmesh = new bool[TerrainManager.Instance.Palette.GetDataCount()];

			// Set Seed Full Unify
			Container.FRandom.Reinitialise(BlockId + ChunkId + WorldX + WorldZ);

			// Reduce Name
			Voxel2DTempInformation[][,] iBlkinfo = Container.Blocks;

			int i = 0;
			byte Type = 0;
			int Random = 0;
			int SubmeshCount = 0;
			int d = 0, h = 0;
			int psx = 0;

			for (int z = 0; z < Depth; z++)
			{
				// The three-cell margin on every side keeps neighbour lookups from edge cells in
				// range; with VoxelPerChunk 16 the grid is 22 by 22 and local x -3..18 maps to
				// index 0..21.
				iBlkinfo[z] = new Voxel2DTempInformation[Information.VoxelPerChunk + 6, Information.VoxelPerChunk + 6];

				for (int nx = -3; nx < Information.VoxelPerChunk + 3; nx++)
				{
					// X + y
					d = nx + WorldX;
					//
					// X + y
					for (int ny = -3; ny < Information.VoxelPerChunk + 3; ny++)
					{
						// Y +
						h = ny + WorldY;
						psx = z + WorldZ;

						// Types are read in world coordinates, so the margin holds the
						// neighbouring chunks' voxels.
						Type = GetByte(d, h, psx);

						iBlkinfo[z][nx + 3, ny + 3] = new Voxel2DTempInformation(Type, TerrainManager.Instance.Palette.GetVoxelData<Voxel2DInformation>(Type));
						// Chunk Positive
						if (nx >= 0 && ny >= 0 && nx < Information.VoxelPerChunk && ny < Information.VoxelPerChunk && Type != BlockManager.None && !Container.activeSubmesh[Type])
						{
							// Only cells inside the chunk, not the margin, enable a submesh, and
							// each type is counted once.
							Container.activeSubmesh[Type] = true;
							SubmeshCount++;
						}
					}
				}

				// Only layer 0 gets computed light when GenerateLight is set; every other layer
				// gets uniform white light.
				if (z == 0 && (TerrainManager.Instance as Voxel2DManager).GenerateLight == true)
				{
					Voxel2DHelper.GenerateLight(ref iBlkinfo[z]);
				}
				else
				{
					Voxel2DHelper.GenerateWhiteLight(ref iBlkinfo[z]);
				}
			}

			Data.Materials	= new Material[SubmeshCount];
			Data.Indices	= new int[SubmeshCount][];

			// Materials are filled in ascending type order, the same order the index pass uses, so
			// Materials[k] matches Indices[k].
			SubmeshCount = 0;
			for (int iSub = 0; iSub < Container.activeSubmesh.Length; iSub++)
			{
				if (Container.activeSubmesh[iSub] == true)
				{
					Data.Materials[SubmeshCount] = TerrainManager.Instance.Palette.GetVoxelData<Voxel2DInformation>((byte)iSub).TileMaterial;
					SubmeshCount++;
				}
			}
			// 
			// Update Surface
			// 

			SubmeshCount = 0;

			for (int iSub = 0; iSub < Container.activeSubmesh.Length; iSub++)
			{
				if (Container.activeSubmesh[iSub] == false)
					continue;

				// Reseeding per type gives every pass the same sequence.
				Container.FRandom.Reinitialise(BlockId + ChunkId + WorldX + WorldZ);	// Set Seed Full Unify

				for (int z = 0; z < Depth; z++)
				{
					for (int nx = 0; nx < Information.VoxelPerChunk; nx++)
					{
						for (int ny = 0; ny < Information.VoxelPerChunk; ny++)
						{
							// Drawn before any skip, so each cell gets the same value in every
							// pass whatever its type.
							Random = Container.FRandom.Next();

							Type = iBlkinfo[z][nx + 3, ny + 3].Type;

							if (Type == BlockManager.None)
								continue;

							if (Type != iSub)
								continue;

							Voxel2DInformation Information = TerrainManager.Instance.Palette.GetVoxelData<Voxel2DInformation>(Type);

							// Fluid voxels get neither a tile nor border quads.
							if (Information.VoxelType == VoxelTypes.FLUID)
							{
								continue;
							}

							// 
							// Light
							//
							byte iBLDepth = iBlkinfo[z][nx + 3, ny + 3].Light;

							// Each layer is 40 darker than the one before, clamped at 0: light 200
							// at z 2 gives 120, light 60 at z 2 gives 0.
							if (iBLDepth > z * 40)
								iBLDepth -= (byte)(z * 40);
							else
								iBLDepth = 0;

							Color Light = new Color32(iBLDepth, iBLDepth, iBLDepth, 255);

							// 
							// Bloc Decoding
							// 

							int py = 0, PY = 0, PX = 0;
							// Neighbour bitmasks for the decoder: PY marks empty or unrelated
							// sides, py same-type or affine sides, PX same-type only and pindex
							// affine only.
							int pindex = 0;

							for (i = 0; i < Voxel2DHelper.CheckDirections.Length; i++)// 3*3
							{
								d = iBlkinfo[z][nx + Voxel2DHelper.CheckDirections[i].x + 3, ny + Voxel2DHelper.CheckDirections[i].y + 3].Type;

								if (d == BlockManager.None)
								{
									PY += Voxel2DHelper.DirectionFlag((Voxel2DHelper.Directions)i);
								}
								else if (d == iSub)
								{
									py += Voxel2DHelper.DirectionFlag((Voxel2DHelper.Directions)i);

									PX += Voxel2DHelper.DirectionFlag((Voxel2DHelper.Directions)i);
								}
								else if (Information.IsAffinity(iBlkinfo[z][nx + Voxel2DHelper.CheckDirections[i].x + 3, ny + Voxel2DHelper.CheckDirections[i].y + 3].Info))
								{
									py += Voxel2DHelper.DirectionFlag((Voxel2DHelper.Directions)i);

									pindex += Voxel2DHelper.DirectionFlag((Voxel2DHelper.Directions)i);
								}
								else
								{
									PY += Voxel2DHelper.DirectionFlag((Voxel2DHelper.Directions)i);
								}
							}

							// The decoder maps the four masks to a tile rule, or null when none
							// matches.
							Voxel2DTile iTile = Information.Decoder.GetTile(PY, py, pindex, PX);

							Vector2 SubOffset = Vector2.zero;
							Vector2 SubTile = Vector2.zero;

							if (iTile != null)
							{
								// The per-cell random value picks one of the rule's tile variants.
								SubTile = iTile.GetTile(Random);
								SubOffset = iTile.TileOffset;

							}
							else
							{
								// An x of -1 marks that no tile quad is drawn.
								SubTile.x = -1;
								SubOffset.x = 0;
								SubOffset.y = 0;
							}

							if (SubTile.x != -1)
							{
								Rect uvs = Information.Uvs[(int)SubTile.x, (int)SubTile.y];

								// UVs follow in AddFace's corner order (top-left, top-right,
								// bottom-left, bottom-right), each inset by Epsilon.
								AddFace(nx, ny, z, ref Info, Light, Information.BlockSize, SubOffset);

								Info.Uvs.Add(new Vector2(uvs.x + Information.Epsilon.x, uvs.y + uvs.height - Information.Epsilon.y));
								Info.Uvs.Add(new Vector2(uvs.x + uvs.width - Information.Epsilon.x, uvs.y + uvs.height - Information.Epsilon.y));
								Info.Uvs.Add(new Vector2(uvs.x + Information.Epsilon.x, uvs.y + Information.Epsilon.y));
								Info.Uvs.Add(new Vector2(uvs.x + uvs.width - Information.Epsilon.x, uvs.y + Information.Epsilon.y));
							}


							// Even entries of CheckDirections are the four sides; i / 2 maps 0, 2,
							// 4, 6 to BlockBorders index 0..3. Border quads are added even when no
							// tile was drawn.
							for (i = 0; i < 8; i += 2)
							{
								// Bord 
								if (iBlkinfo[z][nx + Voxel2DHelper.CheckDirections[i].x + 3, ny + Voxel2DHelper.CheckDirections[i].y + 3].Type == BlockManager.None)
								{
									AddAroundFaces(i / 2, nx, ny, z, ref Info);
								}
							}
						}
					}
				}

				// The indices point into vertex, UV and colour lists that keep growing across
				// passes.
				Data.Indices[SubmeshCount] = Info.Triangles.Indices.ToArray();

				Info.Triangles.Indices.ClearFast();

				SubmeshCount++;
			}


			Data.UVs = Info.Uvs.ToArray();
			Data.Vertices = Info.Vertices.ToArray();
			Data.Colors = Info.Colors.ToArray();

			Container.Close();
		}

		/// <summary>
		/// Adds one quad centred on cell (x, y) with half extents from BlockSize, shifted by half
		/// of BlockOffset; z is reduced by (width + height) / 50, so a 1 by 1 tile sits at z -
		/// 0.04, and OffHeight lowers only the top edge. With x 2, y 5, size 1 by 1 and no offset,
		/// corners span (2, 6) to (3, 5). The caller must add four UVs afterwards to keep the lists
		/// aligned.
		/// </summary>
		public static void AddFace(int x, int y, float z, ref TempMeshData Info, Color Light, Vector2 BlockSize, Vector2 BlockOffset, float OffHeight = 0)
		{
			float w = BlockSize.x * 0.5f;
			float h = BlockSize.y * 0.5f;

			float ox = BlockOffset.x * 0.5f;
			float oy = BlockOffset.y * 0.5f;

			z -= (BlockSize.x + BlockSize.y) / 50f;

			Vector3 p1 = new Vector3(x + 0.5f - w + ox, y + 0.5f + h + oy - OffHeight, z);
			Vector3 p2 = new Vector3(x + 0.5f + w + ox, y + 0.5f + h + oy - OffHeight, z);
			Vector3 p3 = new Vector3(x + 0.5f - w + ox, y + 0.5f - h + oy, z);
			Vector3 p4 = new Vector3(x + 0.5f + w + ox, y + 0.5f - h + oy, z);

			Info.Vertices.Add(p1);
			Info.Vertices.Add(p2);
			Info.Vertices.Add(p3);
			Info.Vertices.Add(p4);

			Info.Triangles.Indices.Add(Info.TriangleIndex);
			Info.Triangles.Indices.Add(Info.TriangleIndex + 1);
			Info.Triangles.Indices.Add(Info.TriangleIndex + 3);

			Info.Triangles.Indices.Add(Info.TriangleIndex + 3);
			Info.Triangles.Indices.Add(Info.TriangleIndex + 2);
			Info.Triangles.Indices.Add(Info.TriangleIndex);

			Info.Colors.Add(Light);
			Info.Colors.Add(Light);
			Info.Colors.Add(Light);
			Info.Colors.Add(Light);

			Info.TriangleIndex += 4;
		}

		// '======================================================================================================================
		// ' AddAroundFaces
		// '======================================================================================================================
		public void AddAroundFaces(int d, int x, int y, int z, ref TempMeshData Info)
		{
			#region Points

			// Corners come from BlockBorders for side d moved to the cell; triangles wind opposite
			// to AddFace, and zero UVs and black colours keep every list growing by four.
			Info.Vertices.Add(Voxel2DHelper.BlockBorders[d][0] + new Vector3(x, y, z));
			Info.Vertices.Add(Voxel2DHelper.BlockBorders[d][1] + new Vector3(x, y, z));
			Info.Vertices.Add(Voxel2DHelper.BlockBorders[d][2] + new Vector3(x, y, z));
			Info.Vertices.Add(Voxel2DHelper.BlockBorders[d][3] + new Vector3(x, y, z));

			
			Info.Triangles.Indices.Add(Info.TriangleIndex + 3);
			Info.Triangles.Indices.Add(Info.TriangleIndex + 1);
			Info.Triangles.Indices.Add(Info.TriangleIndex);
			
			Info.Triangles.Indices.Add(Info.TriangleIndex);
			Info.Triangles.Indices.Add(Info.TriangleIndex + 2);
			Info.Triangles.Indices.Add(Info.TriangleIndex + 3);

			Info.TriangleIndex += 4;
			
			#endregion

			#region UVs

			Info.Uvs.Add(Vector2.zero);
			Info.Uvs.Add(Vector2.zero);
			Info.Uvs.Add(Vector2.zero);
			Info.Uvs.Add(Vector2.zero);

			#endregion

			#region Color

			Info.Colors.Add(Color.black);
			Info.Colors.Add(Color.black);
			Info.Colors.Add(Color.black);
			Info.Colors.Add(Color.black);

			#endregion
		}

		// '======================================================================================================================
		// ' IsSafe
		// '======================================================================================================================
		public bool IsSafe(int px, int py, int pz)
		{
			// True only when all three coordinates lie in 1..VoxelPerChunk - 2, so every one-step
			// neighbour is inside the chunk; with 16 that is 1..14.
			return px < Information.VoxelPerChunk - 1 && px >= 1 && py < Information.VoxelPerChunk - 1 && py >= 1 && pz < Information.VoxelPerChunk - 1 && pz >= 1;
		}
	}
}
