/*
 * Abstract base for an extra per-chunk data layer. Init copies the chunk's world coordinates,
 * Position and Information from a TerrainDatas. The typed getters return zero or false, and the
 * setters ignore writes, until a subclass overrides them.
 */
using System;
using UnityEngine;



namespace TerrainEngine
{
	public abstract class ICustomTerrainData : ITerrainDataSave
	{

		public int CustomIndex = 0;
		public int WorldX;
		public int WorldY;
		public int WorldZ;

		public VectorI3 Position;
		public TerrainInformationData Information;

		protected ICustomTerrainData()
		{
		}

		public virtual Vector3 GetWorldPosition()
		{
			return new Vector3(WorldX, WorldY, WorldZ);
		}

		public virtual void Init(TerrainEngine.TerrainDatas Terrain)
		{
			this.WorldX = Terrain.WorldX;
			this.WorldY = Terrain.WorldY;
			this.WorldZ = Terrain.WorldZ;
			this.Position = Terrain.Position;
			this.Information = Terrain.Information;
		}

		public virtual byte GetByte(int x, int y, int z)
		{
			return 0;
		}

		public virtual int GetInt(int x, int y, int z)
		{
			return 0;
		}

		public virtual float GetFloat(int x, int y, int z)
		{
			return 0;
		}

		public virtual bool GetBool(int x, int y, int z)
		{
			return false;
		}


		public virtual void SetByte(int x, int y, int z, byte Value)
		{
		}

		public virtual void SetInt(int x, int y, int z, int Value)
		{
		}

		public virtual void SetFloat(int x, int y, int z, float Value)
		{
		}

		public virtual void SetBool(int x, int y, int z, bool Value)
		{
		}

		/// <summary>
		/// Forwards only Byte and Float to the virtual setters; Int is not passed on.
		/// </summary>
		public virtual void SetByteIntFloat(int x, int y, int z, byte Byte, int Int, float Float)
		{
			SetByte(x, y, z, Byte);
			SetFloat(x, y, z, Float);
		}

		public virtual void GetByteAndFloat(int x, int y, int z, ref byte Byte, ref float Float)
		{
			// Reads through the virtual getters, the float first.
			Float = this.GetFloat(x, y, z);
			Byte = this.GetByte(x, y, z);
		}

		/// <summary>
		/// Does nothing unless overridden.
		/// </summary>
		public virtual void GenerateGroundPoints(BiomeData Data, TerrainDatas Terrain, ITerrainWorldGenerator Generator, int ChunkX, int ChunkZ)
		{

		}


		public float GetScale(int x, int y, int z)
		{
			return 0;
		}

		public virtual float GetOrientation(int x, int y, int z)
		{
			return 0;
		}
	}
}
