/*
 * Stores terrain as a dictionary of chunks, each holding a byte type and a ushort-encoded volume
 * per voxel. Get and set requests arrive by voxel coordinate, by chunk id or by in-chunk index. A
 * chunk id is x/VoxelPerChunk*ChunkPerBlock² + y/VoxelPerChunk*ChunkPerBlock + z/VoxelPerChunk,
 * and the in-chunk index uses local coordinates with x stride VoxelPerChunk², y stride
 * VoxelPerChunk and z stride 1. Setters build a missing chunk through InitChunk and mark the data
 * Dirty, while getters never create chunks and fall back to the height map or zero. Save and Read
 * serialize the chunk set, and GenerateGroundPoints scans vertical columns for where solid ground
 * starts and ends.
 */
using UnityEngine;
using System.IO;
using System;

namespace TerrainEngine
{
    public class TypeVolumeTerrainData : TerrainDatas
    {
		public TypeVolumeTerrainData()
		{

		}

		/// <summary>
		/// Chunks come from VoxelsPool; every caller in this class allocates fresh Types and
		/// Volumes arrays right after taking one.
		/// </summary>
		public override ChunkTerrainData CreateNewChunk()
		{
			return VoxelsPool.GetData<VolumeChunkTerrainData> ();
		}
		public override void Clear()
		{
			base.Clear ();
		}

		/// <summary>
		/// Writes the base data, then the entry count, then one record per non-null entry through
		/// the chunk's own Write with its key. Read's version 2 branch reads this back as a count
		/// followed, per chunk, by an Int32 position and the chunk's payload.
		/// </summary>
		public override void Save(BinaryWriter Stream)
		{
			base.Save (Stream);
			if (Chunks.Count == 0)
				Stream.Write (0);
			else 
			{
				Stream.Write (Chunks.Count);
				for (int i = 0; i < Chunks.Count; i++) 
				{
					// Slots in the entries array can be empty; those are skipped.
					if (Chunks.entries[i].value == null) continue;
					Chunks.entries [i].value.Write (Chunks.entries [i].key, Stream);
				}
			}
		}
		/// <summary>
		/// Two formats. Version 1 is a run-length-encoded dense grid covering every chunk slot, and
		/// version 2 is a sparse list of keyed chunks; other versions read only the base data.
		/// </summary>
		public override void Read(int SaveVersion, BinaryReader Stream)
		{
			base.Read (SaveVersion, Stream);
			if (SaveVersion == 1)
			{
				// FirstVoxel is the voxel count of one chunk, the length of both arrays.
				int FirstVoxel = Information.TotalVoxelsPerChunk;
				int ChunkId = 0;
				VolumeChunkTerrainData Chunk = null;
				int i = 0, j = 0;
				byte Repeat = 0, Type = 0;
				ushort Volume = 0;
				// ChunkId counts every slot in loop order, y outermost and z innermost, so absent
				// slots still use up an id.
				for ( int y=0; y<Information.ChunkPerBlock; y++)
				{
					for ( int x=0; x<Information.ChunkPerBlock; x++)
					{
						for ( int z=0; z<Information.ChunkPerBlock; z++)
						{
							// A leading bool per slot tells whether chunk data follows.
							if (Stream.ReadBoolean ())
							{
								Chunk = CreateNewChunk() as VolumeChunkTerrainData;
								Chunk.Types = new byte[ FirstVoxel ];
								Chunk.Volumes = new ushort[ FirstVoxel ];
								Chunks.Add(ChunkId, Chunk);
								i = 0;
								// Types come as runs of (count byte, type byte). For example, runs
								// (3,7),(2,0) fill voxels 0-2 with type 7 and 3-4 with type 0,
								// leaving i at 5; a single run covers at most 255 voxels.
								while (i<FirstVoxel)
								{
									Repeat = Stream.ReadByte ();
									Type = Stream.ReadByte ();
									for (j=0; j<Repeat; j++)
									{
										Chunk.Types[i+j] = Type;
									}
									i+=Repeat;
								}
								i = 0;
								// Volumes use the same run scheme, but each run's value is a
								// ushort read after its count byte.
								while (i<FirstVoxel)
								{
									Repeat = Stream.ReadByte ();
									Volume = Stream.ReadUInt16 ();
									for (j=0; j<Repeat; j++)
									{
										Chunk.Volumes[i+j] = Volume;
									}
									i+=Repeat;
								}
							}
							ChunkId++;
						}
					}
				}
			}
			else if (SaveVersion == 2)
			{
				// Version 2 starts with an Int32 chunk count; each chunk then has an Int32 key and
				// its own payload.
				int newSize = Stream.ReadInt32();
				
				for (int i = 0; i < newSize; i++)
				{
					int position = Stream.ReadInt32();
					
					VolumeChunkTerrainData newData = CreateNewChunk() as VolumeChunkTerrainData;
					// Both arrays are allocated before newData.Read because
					// VolumeChunkTerrainData.Read sizes its loop from Volumes.Length.
					newData.Types = new byte[ Information.TotalVoxelsPerChunk ];
					newData.Volumes = new ushort[ Information.TotalVoxelsPerChunk ];
					newData.Read(Stream);
					
					Chunks.Add(position, newData);
				}
			}
		}

		/// <summary>
		/// Creates a chunk for the voxel (x, y, z) and registers it under ChunkId. When a height
		/// map exists, every voxel is filled from it; without one, both arrays keep their default
		/// zeros.
		/// </summary>
		public override ChunkTerrainData InitChunk (int x, int y, int z, int ChunkId)
		{
			int FirstVoxel = Information.TotalVoxelsPerChunk;
			VolumeChunkTerrainData Chunk = CreateNewChunk() as VolumeChunkTerrainData;
			byte[] Types = Chunk.Types = new byte[ FirstVoxel ];
			ushort[] Volumes = Chunk.Volumes = new ushort[ FirstVoxel ];
			// The chunk is registered with its arrays allocated but before it is filled, so a
			// later lookup with the same id finds this instance and never a null array.
			Chunks.Add(ChunkId, Chunk);
			int index = 0;
			if (HeightMap != null)
			{
				byte Type = 0;
				float Volume = 0;
				// NX, NY and NZ round the voxel coordinates down to the chunk's first voxel. For
				// example, with VoxelPerChunk 16, x 37 gives NX 32 and MaxX 48.
				int NX = x/Information.VoxelPerChunk*Information.VoxelPerChunk;
				int NY = y/Information.VoxelPerChunk*Information.VoxelPerChunk;
				int NZ = z/Information.VoxelPerChunk*Information.VoxelPerChunk;
				int MaxX = NX+Information.VoxelPerChunk;
				int MaxY = NY+Information.VoxelPerChunk;
				int MaxZ = NZ+Information.VoxelPerChunk;
				index = 0;
				int i, j, nz;
				int idx =0;
				float LocalHeight = 0;
				for (i=NX; i<MaxX; i++)
				{
					idx = i*Information.VoxelsPerAxis+NZ;
					nz = NZ;
					while (nz<MaxZ)
					{
						// One height-map lookup per (x, z) column supplies both the height and the
						// type used for every voxel in that column.
						LocalHeight = HeightMap.GetLocalHeight(i, nz, ref Type);
						// index starts at the column's bottom voxel (local y 0) and then steps by
						// VoxelPerChunk per y, matching the layout the accessors use.
						index = (i-NX)*Information.VoxelPerChunk*Information.VoxelPerChunk+(nz-NZ);
						j = NY;
						while (j<MaxY)
						{
							// Volume is the height above this voxel, clamped to [-128, 128]. For
							// example, height 10.3 gives 2.3 at y 8 and -128 at y 200.
							Volume = LocalHeight - j;
							if (Volume < -128)
								Volume = -128;
							if (Volume > 128)
								Volume = 128;
							Types[index] = Type;
							Volumes[index] = ConvertToUshort(Volume);
							j++;
							index+=Information.VoxelPerChunk;
						}
						nz++;
						idx++;
					}
				}
			}
			return Chunk;
		}

		/// <summary>
		/// Finds the chunk from absolute voxel coordinates and builds it from the height map if it
		/// is missing, then stores the converted volume. Types is left untouched.
		/// </summary>
		public override void SetVolume(int x, int y, int z, float Volume)
		{
			// For example, with VoxelPerChunk 16 and ChunkPerBlock 8, voxel (37, 5, 18) lies in
			// chunk 2*64 + 0*8 + 1 = 129.
			int PosX = x/Information.VoxelPerChunk*Information.ChunkPerBlock*Information.ChunkPerBlock + y/Information.VoxelPerChunk*Information.ChunkPerBlock + z/Information.VoxelPerChunk;
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (PosX, out Chunk))
			{
				Chunk = InitChunk(x,y,z, PosX);
			}
			// x is reused to hold the local index; for the same voxel (37, 5, 18) this is 5*256 +
			// 5*16 + 2 = 1362.
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk + y%Information.VoxelPerChunk*Information.VoxelPerChunk + z%Information.VoxelPerChunk;
			(Chunk as VolumeChunkTerrainData).Volumes[x] = ConvertToUshort (Volume);
			Dirty = true;
		}
		/// <summary>
		/// The caller supplies the chunk id, which must agree with x, y and z, since those still
		/// pick the in-chunk index and seed InitChunk.
		/// </summary>
		public override void SetVolume(int x, int y, int z, int ChunkId, float Volume)
		{	
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				Chunk = InitChunk(x,y,z, ChunkId);
			}
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk + y%Information.VoxelPerChunk*Information.VoxelPerChunk + z%Information.VoxelPerChunk;
			(Chunk as VolumeChunkTerrainData).Volumes[x] = ConvertToUshort (Volume);
			Dirty = true;
		}
		/// <summary>
		/// The write goes to Index; x, y and z only matter when the chunk is missing and InitChunk
		/// has to build it.
		/// </summary>
		public override void SetVolume(int x, int y, int z, int ChunkId, int Index, float Volume)
		{
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				Chunk = InitChunk(x, y, z, ChunkId);
			}
			x = x%Information.VoxelPerChunk * Information.VoxelPerChunk * Information.VoxelPerChunk + y%Information.VoxelPerChunk * Information.VoxelPerChunk + z%Information.VoxelPerChunk;
			(Chunk as VolumeChunkTerrainData).Volumes[Index] = ConvertToUshort (Volume);
			Dirty = true;
		}
		/// <summary>
		/// Like SetVolume, but also writes the type at the same local index.
		/// </summary>
		public override void SetTypeAndVolume(int x, int y, int z, byte Type, float Volume)
		{
			int PosX = x/Information.VoxelPerChunk*Information.ChunkPerBlock*Information.ChunkPerBlock + y/Information.VoxelPerChunk*Information.ChunkPerBlock + z/Information.VoxelPerChunk;
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (PosX, out Chunk))
			{
				Chunk = InitChunk (x,y,z, PosX);
			}
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk+y%Information.VoxelPerChunk*Information.VoxelPerChunk+z%Information.VoxelPerChunk;
			Chunk.Types[x] = Type;
			(Chunk as VolumeChunkTerrainData).Volumes[x] = ConvertToUshort (Volume);
			Dirty = true;
		}
		public override void SetTypeAndVolume(int x, int y, int z, int ChunkId, byte Type, float Volume)
		{
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				Chunk = InitChunk (x,y,z, ChunkId);
			}
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk+y%Information.VoxelPerChunk*Information.VoxelPerChunk+z%Information.VoxelPerChunk;
			Chunk.Types[x] = Type;
			(Chunk as VolumeChunkTerrainData).Volumes[x] = ConvertToUshort (Volume);
			Dirty = true;
		}
		/// <summary>
		/// Both arrays are written at the caller's Index; x, y and z only seed InitChunk for a
		/// missing chunk.
		/// </summary>
		public override void SetTypeAndVolume(int x, int y, int z, int ChunkId, int Index, byte Type, float Volume)
		{
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				Chunk = InitChunk (x,y,z, ChunkId);
			}
			Chunk.Types[Index] = Type;
			(Chunk as VolumeChunkTerrainData).Volumes[Index] = ConvertToUshort (Volume);
			Dirty = true;
		}
		/// <summary>
		/// Cached variant for loops: the caller carries Chunk and LastChunkId, and a lookup happens
		/// only when ChunkId changes. When the ids match, the passed Chunk is used as is, so the
		/// two must always change together. A starting LastChunkId that no chunk uses forces the
		/// first lookup.
		/// </summary>
		public override void SetType(int x, int y, int z, int ChunkId, ref int LastChunkId, ref ChunkTerrainData Chunk, byte Type)
		{
			if (ChunkId != LastChunkId)
			{
				if (!Chunks.TryGetValue (ChunkId, out Chunk))
				{
					Chunk = InitChunk (x,y,z, ChunkId);
				}
				LastChunkId = ChunkId;
			}
			Chunk.Types[x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk+y%Information.VoxelPerChunk*Information.VoxelPerChunk+z%Information.VoxelPerChunk] = Type;
			Dirty = true;
		}
		public override void SetVolume(int x, int y, int z, int ChunkId, ref int LastChunkId, ref ChunkTerrainData Chunk, float Volume)
		{
			if (ChunkId != LastChunkId)
			{
				if (!Chunks.TryGetValue (ChunkId, out Chunk))
				{
					Chunk = InitChunk (x, y, z, ChunkId);
				}
				LastChunkId = ChunkId;
			}
			// This variant clamps the volume to [-128, 128] before conversion, as InitChunk does.
			if (Volume > 128)
				Volume = 128;
			if (Volume < -128)
				Volume = -128;
			(Chunk as VolumeChunkTerrainData).Volumes[x%Information.VoxelPerChunk * Information.VoxelPerChunk * Information.VoxelPerChunk + y%Information.VoxelPerChunk * Information.VoxelPerChunk + z%Information.VoxelPerChunk] = ConvertToUshort (Volume);
			Dirty = true;
		}
		public override void SetTypeAndVolume(int x, int y, int z, int ChunkId, ref int LastChunkId, ref ChunkTerrainData Chunk, byte Type, float Volume)
		{
			if (ChunkId != LastChunkId)
			{
				if (!Chunks.TryGetValue (ChunkId, out Chunk))
				{
					Chunk = InitChunk(x, y, z, ChunkId);
				}
				LastChunkId = ChunkId;
			}
			if (Volume > 128)
				Volume = 128;
			if (Volume < -128)
				Volume = -128;
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk + y%Information.VoxelPerChunk*Information.VoxelPerChunk + z%Information.VoxelPerChunk;
			Chunk.Types[x] = Type;
			(Chunk as VolumeChunkTerrainData).Volumes[x] = ConvertToUshort (Volume);
			Dirty = true;
		}
		/// <summary>
		/// A missing chunk is not created. Its volume is derived from the height map as height
		/// minus y: below -128 it returns -128 directly, otherwise it is capped at 128 and passed
		/// through CheckVolume. With no height map it returns 0.
		/// </summary>
		public override float GetVolume(int x, int y, int z)
		{
			int PosX = x/Information.VoxelPerChunk*Information.ChunkPerBlock*Information.ChunkPerBlock + y/Information.VoxelPerChunk*Information.ChunkPerBlock + z/Information.VoxelPerChunk;
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (PosX, out Chunk))
			{
				if (HeightMap != null)
				{
					// For example, height 5.5 at y 3 gives 2.5, which then goes through
					// CheckVolume.
					float Volume = HeightMap.GetLocalHeight(x,z) - y;
					if (Volume < -128)
					{
						Volume = -128;
						return Volume;
					}
					if (Volume > 128)
						Volume = 128;
					Volume = CheckVolume(Volume);
					return Volume;
				}
				return 0;
			}
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk+y%Information.VoxelPerChunk*Information.VoxelPerChunk+z%Information.VoxelPerChunk;
			return ConvertFromUshort((Chunk as VolumeChunkTerrainData).Volumes[x]);
		}

		public override float GetVolume(int x, int y, int z, int ChunkId)
		{
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				if (HeightMap != null)
				{
					float Volume = HeightMap.GetLocalHeight(x,z) - y;
					if (Volume < -128)
					{
						Volume = -128;
						return Volume;
					}
					if (Volume > 128)
						Volume = 128;
					Volume = CheckVolume(Volume);
					return Volume;
				}
				return 0;
			}
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk+y%Information.VoxelPerChunk*Information.VoxelPerChunk+z%Information.VoxelPerChunk;
			return ConvertFromUshort((Chunk as VolumeChunkTerrainData).Volumes[x]);
		}
		/// <summary>
		/// Index addresses the chunk directly; x, y and z serve only the height-map fallback.
		/// </summary>
		public override float GetVolume(int x, int y, int z, int ChunkId, int Index)
		{
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				if (HeightMap != null)
				{
					float Volume = HeightMap.GetLocalHeight(x,z) - y;
					if (Volume < -128)
					{
						Volume = -128;
						return Volume;
					}
					if (Volume > 128)
						Volume = 128;
					Volume = CheckVolume(Volume);
					return Volume;
				}
				return 0;
			}
			return ConvertFromUshort ((Chunk as VolumeChunkTerrainData).Volumes [Index]);
		}
		/// <summary>
		/// A missing chunk is answered by HeightMap.GetHeight, which fills both ref values; with no
		/// height map both become 0.
		/// </summary>
		public override void GetTypeAndVolume(int x, int y, int z, ref byte Type, ref float Volume)
		{
			int PosX = x/Information.VoxelPerChunk*Information.ChunkPerBlock*Information.ChunkPerBlock + y/Information.VoxelPerChunk*Information.ChunkPerBlock + z/Information.VoxelPerChunk;
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (PosX, out Chunk))
			{
				if (HeightMap != null)
				{
					HeightMap.GetHeight(x,y,z, ref Type, ref Volume);
					return;
				}
				Type = 0;
				Volume = 0;
				return;
			}
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk+y%Information.VoxelPerChunk*Information.VoxelPerChunk+z%Information.VoxelPerChunk;
			Type = Chunk.Types[x];
			Volume = ConvertFromUshort((Chunk as VolumeChunkTerrainData).Volumes[x]);
		}

		public override void GetTypeAndVolume(int x, int y, int z, int ChunkId, ref byte Type, ref float Volume)
		{
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				if (HeightMap != null)
				{
					HeightMap.GetHeight(x,y,z, ref Type, ref Volume);
					return;
				}
				Type = 0;
				Volume = 0;
				return;
			}
			x = x%Information.VoxelPerChunk*Information.VoxelPerChunk*Information.VoxelPerChunk+y%Information.VoxelPerChunk*Information.VoxelPerChunk+z%Information.VoxelPerChunk;
			Type = Chunk.Types[x];
			Volume = ConvertFromUshort((Chunk as VolumeChunkTerrainData).Volumes[x]);
		}
		public override void GetTypeAndVolume(int x, int y, int z, int ChunkId, int Index, ref byte Type, ref float Volume)
		{
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue (ChunkId, out Chunk))
			{
				if (HeightMap != null)
				{
					HeightMap.GetHeight(x,y,z, ref Type, ref Volume);
					return;
				}
				Type = 0;
				Volume = 0;
				return;
			}
			Type = Chunk.Types[Index];
			Volume = ConvertFromUshort((Chunk as VolumeChunkTerrainData).Volumes[Index]);
		}

		/// <summary>
		/// Returns the type and sets Volume; a missing chunk is answered by HeightMap.GetHeight.
		/// </summary>
		public override byte GetTypeAndVolumeHeight (int x, int y, int z, ref float Volume)
		{
			int PosX = x / Information.VoxelPerChunk * Information.ChunkPerBlock * Information.ChunkPerBlock + y / Information.VoxelPerChunk * Information.ChunkPerBlock + z / Information.VoxelPerChunk;
			ChunkTerrainData Chunk = null;
			if (!Chunks.TryGetValue(PosX, out Chunk))
			{
				byte Type = 0;
				HeightMap.GetHeight(x, y, z, ref Type, ref Volume);
				return Type;
			}
			x = x % Information.VoxelPerChunk * Information.VoxelPerChunk * Information.VoxelPerChunk + y % Information.VoxelPerChunk * Information.VoxelPerChunk + z % Information.VoxelPerChunk;
			Volume = ConvertFromUshort((Chunk as VolumeChunkTerrainData).Volumes [x]);
			return Chunk.Types [x];
		}
		/// <summary>
		/// x, y and z are not read here. Chunk must be a VolumeChunkTerrainData, and Index must be
		/// its local voxel index.
		/// </summary>
		public override byte GetTypeAndVolumeFromChunk(int x, int y, int z, ChunkTerrainData Chunk, int Index, ref float Volume)
		{
			Volume = ConvertFromUshort((Chunk as VolumeChunkTerrainData).Volumes [Index]);
			return Chunk.Types [Index];
		}
		/// <summary>
		/// Walks every vertical voxel column of chunk column (ChunkX, ChunkZ) from bottom to top,
		/// treating a voxel as solid when its type is non-zero and its volume is at least 0.5.
		/// Where solid follows non-solid, the solid voxel goes to GroundPoints[1]. Where non-solid
		/// follows solid, the voxel one below goes to GroundPoints[0] with the last solid type.
		/// Point x and z are local to the chunk, while y is absolute.
		/// </summary>
		public override void GenerateGroundPoints(BiomeData Data, TerrainDatas Terrain, ITerrainWorldGenerator Generator, int ChunkX, int ChunkZ)
		{
			bool IsFull = false;
			int i = 0;
			// Here ChunkPerBlock holds Information.VoxelPerChunk and Blocks holds
			// Information.ChunkPerBlock; every loop below relies on these meanings.
			int ChunkPerBlock = Information.VoxelPerChunk;
			int Blocks = Information.ChunkPerBlock;
			int VoxelsPerAxis = Information.VoxelsPerAxis;
			int x, l, z, Index, j, k, ly;
			VolumeChunkTerrainData Chunk = null;
			int RealX = ChunkX*ChunkPerBlock;
			int RealZ = ChunkZ*ChunkPerBlock;
			int StartY;
			byte LastType = 0, CurrentType = 0, LastMapType = 0;
			float Volume, LastMapVolume;
			bool HasMap = HeightMap != null;

			// HasChunks is kept across calls once allocated. Every slot is overwritten below, with
			// null for layers that have no chunk.
			if (Data.HasChunks == null) Data.HasChunks = new ChunkTerrainData[Blocks];
			for (i=0; i<Blocks; i++)
			{
				// Slot i is vertical chunk layer i of this column, using the same id layout as the
				// accessors.
				Chunks.TryGetValue (ChunkX * Blocks * Blocks + i * Blocks + ChunkZ, out Data.HasChunks [i]);
			}

			GroundPoint Ground;
			Ground = new GroundPoint ();
			if (HasMap)
			{
				for (j=0; j<ChunkPerBlock; j++)
				{
					x = j+ChunkX*ChunkPerBlock;
					for (l=0; l<ChunkPerBlock; l++)
					{
						z = l+ChunkZ*ChunkPerBlock;
						// Map height and type are read once per column; ly is the voxel holding
						// the surface, so height 10.7 gives ly 10.
						LastMapVolume = HeightMap.GetLocalHeight(x,z, ref LastMapType);
						ly = (int)LastMapVolume;
						for (i =0; i<Blocks; i++)
						{
							// A layer without a chunk is judged from the height map alone, and
							// only the surface voxel ly and the one above it are tested.
							if (Data.HasChunks[i] == null)
							{
								StartY = i * ChunkPerBlock;
								// Layer 0 seeds the solid state from the map when it has no chunk;
								// when it has one, the chunk branch's i == 0 case seeds it
								// instead.
								if (i==0)
								{
									if (LastMapType != 0 && LastMapVolume >= 0.5f)
									{
										IsFull = true;
									}
									else
									{
										IsFull = false;
									}
									LastType = LastMapType;
								}
								if (ly >= StartY && ly < StartY + ChunkPerBlock)
								{
									// The fractional part decides the surface voxel. Height 10.7
									// leaves 0.7 at ly 10, so that voxel is solid; height 10.3
									// leaves 0.3, so it is not, and a solid run from below ends
									// with a top point at 9.
									if (LastMapType != 0 && (LastMapVolume - ly) >= 0.5f)
									{
										if(!IsFull)
										{
											Ground.x = (byte)j;
											Ground.y = (ushort)ly;
											Ground.z = (byte)l;
											Ground.Type = LastMapType;
											Data.GroundPoints[1].Add(Ground);
										}
										IsFull = true;
									}
									else
									{
										if(IsFull)
										{
											Ground.x = (byte)j;
											Ground.y = (ushort)(ly-1);
											Ground.z = (byte)l;
											Ground.Type = LastType;
											Data.GroundPoints[0].Add(Ground);
										}
										IsFull = false;
									}
									LastType = LastMapType;
									if (ly != VoxelsPerAxis-2)
									{
										// Continuing with height 10.7, voxel 11 gets -0.3 and is
										// not solid, so the run that became solid at 10 ends with
										// a top point at 10.
										if (LastMapType != 0 && (LastMapVolume - (ly+1)) >= 0.5f)
										{
											if(!IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)(ly+1);
												Ground.z = (byte)l;
												Ground.Type = LastMapType;
												Data.GroundPoints[1].Add(Ground);
											}
											IsFull = true;
										}
										else
										{
											if(IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)(ly-1+1);
												Ground.z = (byte)l;
												Ground.Type = LastType;
												Data.GroundPoints[0].Add(Ground);
											}
											IsFull = false;
										}
										LastType = LastMapType;
									}
								}
							}
							else
							{
								Chunk = Data.HasChunks[i] as VolumeChunkTerrainData;
								ly = i * ChunkPerBlock;
								k = 0;
							
								Index = j*ChunkPerBlock*ChunkPerBlock+l;
								byte[] Chunk_Types = Chunk.Types;
								ushort[] Chunk_Volumes = Chunk.Volumes;
								// In the top layer only VoxelPerChunk-1 voxels are scanned, so the
								// highest voxel of the column is never compared.
								if (i == Blocks - 1)
								{
									for (k=0; k<ChunkPerBlock -1; k++)
									{
										CurrentType = Chunk_Types[Index];
										Volume = ConvertFromUshort (Chunk_Volumes [Index]);

										if(CurrentType != 0 && Volume >= 0.5f)
										{
											if(!IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)ly;
												Ground.z = (byte)l;
												Ground.Type = CurrentType;
												Data.GroundPoints[1].Add(Ground);
											}
											IsFull = true;
										}
										else
										{
											if(IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)(ly-1);
												Ground.z = (byte)l;
												Ground.Type = LastType;
												Data.GroundPoints[0].Add(Ground);
											}
											IsFull = false;
										}
										LastType = CurrentType;
										ly++;
										Index += ChunkPerBlock;
									}
								}
								else
								{
									// At layer 0 the bottom voxel only seeds LastType and IsFull.
									// No transition is recorded at y 0, so the ly-1 below never
									// goes negative.
									if (i == 0)
									{
										LastType = Chunk_Types[Index];
										IsFull = LastType != 0 && ConvertFromUshort (Chunk_Volumes [Index]) >= 0.5f;
										Index += ChunkPerBlock;
										k = 1;
										ly++;
									}
									for (; k<ChunkPerBlock; k++)
									{
										CurrentType = Chunk_Types[Index];
										Volume = ConvertFromUshort (Chunk_Volumes [Index]);

										if(CurrentType != 0 && Volume >= 0.5f)
										{
											if(!IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)ly;
												Ground.z = (byte)l;
												Ground.Type = CurrentType;
												Data.GroundPoints[1].Add(Ground);
											}
											IsFull = true;
										}
										else
										{
											if(IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)(ly-1);
												Ground.z = (byte)l;
												Ground.Type = LastType;
												Data.GroundPoints[0].Add(Ground);
											}
											IsFull = false;
										}
										LastType = CurrentType;
										ly++;
										Index += ChunkPerBlock;
									}
								}
								// ly served as the running y inside this chunk; it is reset to the
								// map's surface voxel for any later map-only layers.
								ly = (int)LastMapVolume;
							}
						}
					}
				}
			}
			else
			{
				for (j=0; j<ChunkPerBlock; j++)
				{
					x = j+ChunkX*ChunkPerBlock;
					for (l=0; l<ChunkPerBlock; l++)
					{
						z = l+ChunkZ*ChunkPerBlock;

						// Without a height map, the state resets per column and layers with no
						// chunk are skipped, so the run state carries across a missing layer.
						IsFull = false;
						LastType = 0;
						for (i =0; i<Blocks; i++)
						{
							if (Data.HasChunks[i] != null)
							{
								Chunk = Data.HasChunks[i] as VolumeChunkTerrainData;
								ly = i * ChunkPerBlock;
								k = 0;
							
								Index = j*ChunkPerBlock*ChunkPerBlock+l;
								byte[] Chunk_Types = Chunk.Types;
								ushort[] Chunk_Volumes = Chunk.Volumes;
								if (i == Blocks - 1)
								{
									for (k=0; k<ChunkPerBlock -1; k++)
									{
										CurrentType = Chunk_Types[Index];
										Volume = ConvertFromUshort (Chunk_Volumes [Index]);

										if(CurrentType != 0 && Volume >= 0.5f)
										{
											if(!IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)ly;
												Ground.z = (byte)l;
												Ground.Type = CurrentType;
												Data.GroundPoints[1].Add(Ground);
											}
											IsFull = true;
										}
										else
										{
											if(IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)(ly-1);
												Ground.z = (byte)l;
												Ground.Type = LastType;
												Data.GroundPoints[0].Add(Ground);
											}
											IsFull = false;
										}
										LastType = CurrentType;
										ly++;
										Index += ChunkPerBlock;
									}
								}
								else
								{
									if (i == 0)
									{
										LastType = Chunk_Types[Index];
										IsFull = LastType != 0 && ConvertFromUshort (Chunk_Volumes [Index]) >= 0.5f;
										Index += ChunkPerBlock;
										k = 1;
										ly++;
									}
									for (; k<ChunkPerBlock; k++)
									{
										CurrentType = Chunk_Types[Index];
										Volume = ConvertFromUshort (Chunk_Volumes [Index]);

										if(CurrentType != 0 && Volume >= 0.5f)
										{
											if(!IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)ly;
												Ground.z = (byte)l;
												Ground.Type = CurrentType;
												Data.GroundPoints[1].Add(Ground);
											}
											IsFull = true;
										}
										else
										{
											if(IsFull)
											{
												Ground.x = (byte)j;
												Ground.y = (ushort)(ly-1);
												Ground.z = (byte)l;
												Ground.Type = LastType;
												Data.GroundPoints[0].Add(Ground);
											}
											IsFull = false;
										}
										LastType = CurrentType;
										ly++;
										Index += ChunkPerBlock;
									}
								}
							}
						}
					}
				}
			}
			// Runs after all points for this column are added, passing this instance as the
			// terrain.
			base.GenerateGroundPoints (Data, this, Generator, ChunkX, ChunkZ);
		}

		/// <summary>
		/// Applies the loops' solid and transition rule to a single voxel, keeping the run state in
		/// the ref arguments between calls.
		/// </summary>
		public void AddPoint(BiomeData Data, ITerrainWorldGenerator Generator, byte x, ushort y, byte z, byte Type, float Volume, ref bool LastIsFull, ref byte LastType, ref VoxelTypes LastVoxelType)
		{
			if (Type != 0 && Volume >= 0.5f)
			{
				if(!LastIsFull)
				{
					GroundPoint Ground = new GroundPoint ();
					Ground.x = x;
					Ground.y = y;
					Ground.z = z;
					Ground.Type = Type;
					Data.GroundPoints[1].Add(Ground);
				}
				LastIsFull = true;
			}
			else
			{
				if(LastIsFull)
				{
					GroundPoint Ground = new GroundPoint ();
					Ground.x = x;
					Ground.y = (ushort)(y-1);
					Ground.z = z;
					Ground.Type = LastType;
					Data.GroundPoints[0].Add(Ground);
				}
				LastIsFull = false;
			}
			LastType = Type;
		}
		/// <summary>
		/// A chunk that keeps per-voxel volumes in Volumes beside the base class's Types.
		/// </summary>
		public class VolumeChunkTerrainData : ChunkTerrainData
		{
			public ushort[] Volumes;

			public VolumeChunkTerrainData ()
			{

			}
			/// <summary>
			/// After the base data, volumes are written from the last index to the first. Read
			/// walks the same order, so the array comes back unchanged.
			/// </summary>
			public override void Write (int ChunkId, BinaryWriter Writer)
			{
				base.Write (ChunkId, Writer);
				for (int i = Volumes.Length - 1; i >= 0; i--) 
				{
					Writer.Write (Volumes [i]);
				}
			}
			/// <summary>
			/// Volumes must already be allocated to the chunk's voxel count, since its length sets
			/// how many values are read.
			/// </summary>
			public override void Read (BinaryReader Reader)
			{
				base.Read (Reader);
				for (int i = Volumes.Length - 1; i >= 0; i--) 
				{
					Volumes [i] = Reader.ReadUInt16 ();
				}
			}
		}
    }
}
