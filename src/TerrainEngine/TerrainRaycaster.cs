/*
 * Walks a ray voxel by voxel through the terrain with a grid-stepping (DDA) traversal and reports
 * the first solid hit. Each iteration advances the axis whose next boundary is nearest. It moves
 * into a neighboring block when leaving 0..VoxelCount-1 and recomputes the chunk id only when it
 * crosses into a new chunk. The static VoxelCount and VoxelPerChunk must be set before Raycast
 * runs.
 */
using System;
using UnityEngine;

namespace TerrainEngine
{
	public struct VoxelRaycastHit
	{
		public TerrainBlock Block;
		public int x, y, z;
		public byte Type;
		public float Volume;
		public VoxelTypes VoxelType;

		public override string ToString()
		{
			return (Block != null ? Block.WorldPosition.ToString() : string.Empty) +","+ x + "," + y + "," + z;
		}
	}

	public static class TerrainRaycaster
	{
		public static float OcclusionVolume = 0.9f;
		public static int VoxelCount;
		public static int VoxelPerChunk;

		public static bool Raycast(TerrainBlock Block, int x, int y, int z, Vector3 Direction, int MaxDepth, ref VoxelRaycastHit Hit, float MinVolume = 0.5f)
		{
			int stepX = Direction.x < 0.0f ? -1 : Direction.x > 0.0f ? 1 : 0;
			int stepY = Direction.y < 0.0f ? -1 : Direction.y > 0.0f ? 1 : 0;
			int stepZ = Direction.z < 0.0f ? -1 : Direction.z > 0.0f ? 1 : 0;

			// Since the start is a whole voxel coordinate, this reduces to 1/Direction for a
			// positive step and 0 for a negative one; Direction (0.5, -1, 0) gives tMaxX 2, tMaxY
			// -0 and tMaxZ 0/0 = NaN.
			float tMaxX = ((float)(x + ((stepX > 0) ? 1 : 0)) - x) / Direction.x;
			float tMaxY = ((float)(y + ((stepY > 0) ? 1 : 0)) - y) / Direction.y;
			float tMaxZ = ((float)(z + ((stepZ > 0) ? 1 : 0)) - z) / Direction.z;

			// A zero component yields NaN; infinity keeps that axis from ever being chosen.
			if (float.IsNaN(tMaxX))
				tMaxX = float.PositiveInfinity;
			if (float.IsNaN(tMaxY))
				tMaxY = float.PositiveInfinity;
			if (float.IsNaN(tMaxZ))
				tMaxZ = float.PositiveInfinity;


			float tDeltaX = (stepX) / Direction.x;
			float tDeltaY = (stepY) / Direction.y;
			float tDeltaZ = (stepZ) / Direction.z;

			if (float.IsNaN(tDeltaX))
				tDeltaX = float.PositiveInfinity;
			if (float.IsNaN(tDeltaY))
				tDeltaY = float.PositiveInfinity;
			if (float.IsNaN(tDeltaZ))
				tDeltaZ = float.PositiveInfinity;

			int cx= Block.GetChunkIdFromVoxel(x, y, z);

			// MaxDepth counts steps, and the starting voxel is never tested. With strict
			// comparisons, ties go to the later axis: y over x, and z over either.
			for (int i = 0; i < MaxDepth; i++)
			{
				if (tMaxX < tMaxY && tMaxX < tMaxZ)
				{
					x += stepX;
					tMaxX += tDeltaX;

					if (x < 0)
					{
						// Index 1 is the current block on each axis, so [0,1,1] is the neighbor on
						// the negative x side; a missing neighbor ends the ray with no hit.
						Block = Block[0, 1, 1] as TerrainBlock;
						if (Block == null)
							return false;
						x = VoxelCount - 1;
						cx = Block.GetChunkIdFromVoxel(x, y, z);
					}
					else if (x >= VoxelCount)
					{
						Block = Block[2, 1, 1] as TerrainBlock;
						if (Block == null)
							return false;
						x = 0;
						cx = Block.GetChunkIdFromVoxel(x, y, z);
					}
					else
					{
						// Entering a new chunk is detected by landing on its first voxel when
						// stepping forward or its last voxel when stepping backward.
						if (x % VoxelPerChunk == (stepX > 0 ? 0 : VoxelPerChunk - 1))
						{
							cx = Block.GetChunkIdFromVoxel(x, y, z);
						}
					}
				}
				else if (tMaxY < tMaxZ)
				{
					y += stepY;
					tMaxY += tDeltaY;
					if (y < 0)
					{
						Block = Block[1, 0, 1] as TerrainBlock;
						if (Block == null)
							return false;
						y = VoxelCount - 1;
						cx = Block.GetChunkIdFromVoxel(x, y, z);
					}
					else if (y >= VoxelCount)
					{
						Block = Block[1, 2, 1] as TerrainBlock;

						if (Block == null)
							return false;
						y = 0;
						cx = Block.GetChunkIdFromVoxel(x, y, z);
					}
					else
					{
						if (y % VoxelPerChunk == (stepY > 0 ? 0 : VoxelPerChunk - 1))
						{
							cx = Block.GetChunkIdFromVoxel(x, y, z);
						}
					}
				}
				else
				{
					z += stepZ;
					tMaxZ += tDeltaZ;
					if (z < 0)
					{
						Block = Block[1, 1, 0] as TerrainBlock;
						if (Block == null)
							return false;
						z = VoxelCount-1;
						cx = Block.GetChunkIdFromVoxel(x, y, z);
					}
					else if (z >= VoxelCount)
					{
						Block = Block[1, 1, 2] as TerrainBlock;
						if (Block == null)
							return false;
						z = 0;
						cx = Block.GetChunkIdFromVoxel(x, y, z);
					}
					else
					{
						if (z % VoxelPerChunk == (stepZ > 0 ? 0 : VoxelPerChunk - 1))
						{
							cx = Block.GetChunkIdFromVoxel(x, y, z);
						}
					}
				}

				// Type and Volume are written for every visited voxel, so after a miss Hit holds
				// the last voxel's values while Block and the coordinates keep their earlier
				// contents.
				Block.Voxels.GetTypeAndVolume(x, y, z,cx, ref Hit.Type, ref Hit.Volume);

				if (Hit.Type != (byte)0)
				{
					if (Hit.Volume >= MinVolume)
					{
						// Non-empty voxels at or above MinVolume count as hits unless the palette
						// marks them FLUID, so rays pass through fluids.
						if ((Hit.VoxelType = TerrainManager.Instance.Palette.GetType(Hit.Type)) != VoxelTypes.FLUID)
						{
							Hit.Block = Block;
							Hit.x = x;
							Hit.y = y;
							Hit.z = z;
							return true;
						}
					}
				}
			}

			return false;
		}
	}

	public class CombinedChunks
	{
		public System.Collections.Generic.List<int> Chunks = new System.Collections.Generic.List<int>();

		public TerrainCombinedScript Script;
		public Material[] Materials;
	}
}
