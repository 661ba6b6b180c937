/*
 * Pooled base for saveable terrain data whose Save and Read do nothing unless overridden; Clear
 * drops CompressedData and Dirty but keeps UID and Name.
 */
using System.IO;

namespace TerrainEngine
{
	public abstract class ITerrainDataSave : IPoolable
	{
		public byte UID;
		public byte[] CompressedData = null;
		public bool Dirty = false;
		public string Name = "TerrainData";

		protected ITerrainDataSave()
		{
		}


		public virtual void Save(BinaryWriter Writer)
		{

		}

		public virtual void Read(int SaveVersion, BinaryReader Reader)
		{

		}

		public override void Clear()
		{
			CompressedData = null;
			Dirty = false;
		}
	}
}
