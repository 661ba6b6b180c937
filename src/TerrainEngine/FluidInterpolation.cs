/*
 * Keeps a reusable 3D grid of FluidTempBlock scratch cells in one flat array. Reset sizes the
 * grid, and builds the cells and their neighbour links only on first use or when the size changes;
 * it then clears every cell. Flow uses those links to reach a cell's neighbours.
 */
using UnityEngine;

namespace TerrainEngine
{
	public class FluidInterpolation : IPoolable
	{
		public int SizeX;

		public int SizeY;

		public int SizeZ;

		public FluidTempBlock[] Temp;

		public FluidDatas Data;

		public FluidTempBlock this[int x, int y, int z]
		{
			get
			{
				// Row-major index with z varying fastest: in a 4x3x5 grid, cell (1,2,3) is 1*15 +
				// 2*5 + 3 = 28.
				return this.Temp[x * this.SizeY * this.SizeZ + y * this.SizeZ + z];
			}
			set
			{
				this.Temp[x * this.SizeY * this.SizeZ + y * this.SizeZ + z] = value;
			}
		}

		public void Reset(int SizeX, int SizeY, int SizeZ)
		{
			// The grid is reallocated and relinked only when the size changes, so a pooled grid
			// keeps its cells; the per-cell Clear below leaves the neighbour links in place.
			if (this.Temp == null || this.SizeX != SizeX || this.SizeY != SizeY || this.SizeZ != SizeZ)
			{
				this.SizeX = SizeX;
				this.SizeY = SizeY;
				this.SizeZ = SizeZ;
				this.Temp = new FluidTempBlock[SizeX * SizeY * SizeZ];
				for (int i = this.Temp.Length - 1; i >= 0; i--)
				{
					this.Temp[i] = new FluidTempBlock();
				}
				this.RelinkBlock();
			}
			for (int j = this.Temp.Length - 1; j >= 0; j--)
			{
				this.Temp[j].Clear();
			}
		}

		/// <summary>
		/// Walks in the same order as the indexer, so index equals the index of this[i,j,k]. Cells on
		/// the grid edge keep null links, and no upward link exists.
		/// </summary>
		public void RelinkBlock()
		{
			FluidTempBlock fluidTempBlock = null;
			int index = 0;
			for (int i = 0; i < this.SizeX; i++)
			{
				for (int j = 0; j < this.SizeY; j++)
				{
					for (int k = 0; k < this.SizeZ; k++)
					{
						fluidTempBlock = this.Temp[index];
						if (i != 0)
						{
							fluidTempBlock.Left = this[i - 1, j, k];
						}
						if (i < this.SizeX - 1)
						{
							fluidTempBlock.Right = this[i + 1, j, k];
						}
						if (j != 0)
						{
							fluidTempBlock.Bottom = this[i, j - 1, k];
						}
						if (k < this.SizeZ - 1)
						{
							fluidTempBlock.Forward = this[i, j, k + 1];
						}
						if (k != 0)
						{
							fluidTempBlock.Backward = this[i, j, k - 1];
						}
						index++;
					}
				}
			}
		}

		public override void Clear()
		{
		}
	}
}
