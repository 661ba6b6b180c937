/*
 * IAlgorithm has an empty body. IVoxelArray is a poolable per-chunk voxel buffer base: Init
 * records the dimensions, ActiveMaterial counts which palette entries a chunk uses, and Clear
 * resets that state for reuse. The voxel load, access and Generate methods do nothing here.
 */
using System;

namespace TerrainEngine
{
	public class IAlgorithm
	{
		public IAlgorithm ()
		{
		}
	}

	public class IVoxelArray : IPoolable
	{
		public IVoxelPalette Palette;

		public UnityEngine.Vector3 ChunkWorldPosition;
		public MeshDataStates State;

		public int SizeX;
		public int SizeY;
		public int SizeZ;
		public int BorderSize;

		public int PaletteCount;
		public bool[] ActiveSubMesh; //Count = PaletteCount
		public int MaterialCount;
		public bool IsValidChunk;

		public IVoxelArray ()
		{
		}

		public virtual void Init(int SizeX,int SizeY, int SizeZ,int BorderSize,int PaletteCount)
		{
			this.SizeX = SizeX;
			this.SizeY = SizeY;
			this.SizeZ = SizeZ;
			this.BorderSize = BorderSize;
			this.MaterialCount = 0;
			// The flag array is reallocated only when missing or when the palette size changes;
			// otherwise the existing array is reused.
			if (ActiveSubMesh == null || PaletteCount != this.PaletteCount)
			{
				this.PaletteCount = PaletteCount;
				ActiveSubMesh = new bool[PaletteCount];
			}
		}

		public virtual void LoadVoxels(TerrainBlock Block,int m_lod, int StartX, int StartY, int StartZ)
		{
		}

		public virtual void GetTypeAndVolume(int x,int y, int z,ref byte Type , ref float Volume)
		{}

		public virtual void SetTypeAndVolume(int x,int y, int z,byte Type, float Volume)
		{}

		/// <summary>
		/// Counts each palette type once, however many voxels use it; Type must be below
		/// PaletteCount.
		/// </summary>
		public void ActiveMaterial(int Type)
		{
			if (ActiveSubMesh[Type] == false)
			{
				ActiveSubMesh[Type] = true;
				MaterialCount++;
			}
		}

		public virtual void Generate(ActionThread Thread, IVoxelArray VoxelData, TerrainInformation Information, UnityEngine.Vector3 WorldPosition, ref TempMeshData Info, ref IMeshData MData)
		{
		}

		/// <summary>
		/// Resets the flags but keeps the array, so a pooled instance can be initialized again
		/// without allocating.
		/// </summary>
		public override void Clear()
		{
			IsValidChunk = false;
			MaterialCount = 0;
			if (ActiveSubMesh != null)
			{
				for (int i = ActiveSubMesh.Length-1; i >= 0; i--)
				{
					ActiveSubMesh[i] = false;
				}
			}
		}
	}
}
