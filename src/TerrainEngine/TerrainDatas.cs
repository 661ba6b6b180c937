/*
 * Stores the voxels of one block and answers reads even where nothing was written. Writes go
 * through GetOrInitChunk, which creates a chunk on first touch and fills it from the height map,
 * so an edited chunk keeps the generated ground around the edit. Reads fall back to the height
 * map, then to empty. In this base the Volume methods map a voxel's type to 1 or 0 and only clear
 * types below half volume; subclasses override them to keep real volumes. Init and Clear bracket
 * each use of an instance, and Save writes only the height map here.
 */
using System;
using System.IO;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Voxel store of one block. Voxels live in chunks created on first write; a voxel of a chunk
    /// that does not exist yet is read from the height map (solid below the surface). Custom datas
    /// of the processors are registered by name and keep the same slot in every block. This base
    /// stores types only (a typed voxel is full); TypeVolumeTerrainData adds volumes.
    /// </summary>
    public abstract class TerrainDatas : ITerrainDataSave
    {
        /// <summary>
        /// Built in Init from the TerrainInformation passed in.
        /// </summary>
        public TerrainInformationData Information;
        public ushort BlockId;
        /// <summary>
        /// Voxel origin of the block in the world: Position (2,-1,0) with 64 voxels per axis gives
        /// 128, -64, 0.
        /// </summary>
        public int WorldX, WorldY, WorldZ;
        public VectorI3 Position;
        public int VoxelsPerAxis;
        public bool IsUsedByServer;
        public bool IsUsedByClient;
        /// <summary>
        /// Fetched once per instance and named after the runtime type, so each subclass draws its
        /// chunks from its own pool. Index 0 means it has not been fetched yet.
        /// </summary>
        public PoolInfoRef VoxelsPool;
        /// <summary>
        /// Keyed by chunk id and holds only chunks written since Init or Clear. CloseChunks swaps
        /// in a new dictionary rather than emptying this one.
        /// </summary>
        public FastDictionary<int, ChunkTerrainData> Chunks = new FastDictionary<int, ChunkTerrainData>(16);
        public TerrainHeightMap HeightMap;
        public FList<ICustomTerrainData> Customs = new FList<ICustomTerrainData>(4);

        /// <summary>
        /// Survives Clear, which only drops HeightMap, so InitHeight can reuse its arrays for the
        /// next block of the same size.
        /// </summary>
        private TerrainHeightMap CachedHeightMap;
        /// <summary>
        /// Taken only by InitHeight and CloseChunks.
        /// </summary>
        private readonly object ChunksSync = new object();

        protected TerrainDatas()
        {
        }

        public virtual void Init(TerrainInformation Info, VectorI3 Position)
        {
            this.Information = new TerrainInformationData(Info);
            this.Position = Position;
            this.VoxelsPerAxis = Information.VoxelsPerAxis;
            this.WorldX = Position.x * VoxelsPerAxis;
            this.WorldY = Position.y * VoxelsPerAxis;
            this.WorldZ = Position.z * VoxelsPerAxis;
            this.IsUsedByServer = true;
            this.IsUsedByClient = false;
            // A worker still flushing when the block was closed may have written chunks into it
            // after Clear; a block starts from its height map alone, so they are dropped here.
            CloseChunks();
            // An instance that already has a pool keeps it.
            if (VoxelsPool.Index == 0)
                VoxelsPool = PoolManager.Pool.GetPool(GetType().Name + "Chunks");
        }

        #region Custom datas

        /// <summary>
        /// Linear search: the first data with the name wins, and null comes back when none matches.
        /// </summary>
        public T GetCustomData<T>(string Name) where T : ICustomTerrainData
        {
            for (int i = 0; i < Customs.Count; i++)
            {
                if (Customs.array[i] != null && Customs.array[i].Name == Name)
                    return Customs.array[i] as T;
            }
            return null;
        }

        /// <summary>
        /// Matches by runtime type, so a data deriving from T is returned too; the first match in
        /// slot order wins.
        /// </summary>
        public T GetCustomData<T>() where T : ICustomTerrainData
        {
            for (int i = 0; i < Customs.Count; i++)
            {
                if (Customs.array[i] is T)
                    return Customs.array[i] as T;
            }
            return null;
        }

        public int GetCustomDataIndex(string Name)
        {
            for (int i = 0; i < Customs.Count; i++)
            {
                if (Customs.array[i] != null && Customs.array[i].Name == Name)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A name registered twice replaces the first data in the same slot.
        /// </summary>
        public void RegisterCustomData(string Name, ICustomTerrainData Data)
        {
            // Registrations are serialized on Customs itself; the lookups above do not take this
            // lock. CustomIndex ends equal to the data's position in Customs.
            lock (Customs)
            {
                Data.Name = Name;
                Data.Init(this);
                int Index = GetCustomDataIndex(Name);
                if (Index < 0)
                {
                    Index = Customs.Count;
                    Customs.Add(Data);
                }
                else
                    Customs.array[Index] = Data;
                Data.CustomIndex = Index;
            }
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Fixed point with 8 fractional bits and an offset of 128: -128 maps to 0 and 0 maps to
        /// 32768. 128 would be 65536, so it clamps to 65535, which reads back as 127.99609375.
        /// </summary>
        public static ushort ConvertToUshort(float Volume)
        {
            float v = (Volume + 128f) * 256f;
            if (v <= 0f)
                return 0;
            if (v >= 65535f)
                return 65535;
            // Rounds to nearest: 1.3 gives 129.3 * 256 = 33100.8, which is stored as 33101 and
            // read back as 1.30078125.
            return (ushort)(v + 0.5f);
        }

        public static float ConvertFromUshort(ushort Volume)
        {
            return Volume / 256f - 128f;
        }

        /// <summary>
        /// Clamps to [-128,128] and rounds to the stored precision.
        /// </summary>
        public static float CheckVolume(float Volume)
        {
            return ConvertFromUshort(ConvertToUshort(Volume));
        }

        /// <summary>
        /// Uses the same layout as TerrainChunk's chunk ids. With V = 16 and C = 4, voxel (20,5,37)
        /// is in local chunk (1,0,2), so its id is 1*16 + 0*4 + 2 = 18. Coordinates must lie inside
        /// the block, as IsValid checks.
        /// </summary>
        public int GetChunkIdFromVoxel(int x, int y, int z)
        {
            int V = Information.VoxelPerChunk, C = Information.ChunkPerBlock;
            return x / V * C * C + y / V * C + z / V;
        }

        /// <summary>
        /// For the same voxel: (20%16)*256 + (5%16)*16 + 37%16 = 1024 + 80 + 5 = 1109.
        /// </summary>
        public int GetLocalIndex(int x, int y, int z)
        {
            int V = Information.VoxelPerChunk;
            return x % V * V * V + y % V * V + z % V;
        }

        public bool IsValid(int x, int y, int z)
        {
            return x >= 0 && y >= 0 && z >= 0 && x < VoxelsPerAxis && y < VoxelsPerAxis && z < VoxelsPerAxis;
        }

        #endregion

        #region Chunks

        /// <summary>
        /// Overridable so a subclass can pool a different chunk type.
        /// </summary>
        public virtual ChunkTerrainData CreateNewChunk()
        {
            return VoxelsPool.GetData<ChunkTerrainData>();
        }

        public ChunkTerrainData GetOrInitChunk(int x, int y, int z, int ChunkId)
        {
            ChunkTerrainData Chunk;
            if (!Chunks.TryGetValue(ChunkId, out Chunk))
                Chunk = InitChunk(x, y, z, ChunkId);
            return Chunk;
        }

        /// <summary>
        /// Creates the chunk holding voxel (x,y,z) and fills its types from the height map.
        /// </summary>
        public virtual ChunkTerrainData InitChunk(int x, int y, int z, int ChunkId)
        {
            // The chunk is added to Chunks before it is filled. Its Types array is allocated anew
            // each time, even for a chunk taken from the pool.
            int V = Information.VoxelPerChunk;
            ChunkTerrainData Chunk = CreateNewChunk();
            byte[] Types = Chunk.Types = new byte[Information.TotalVoxelsPerChunk];
            Chunks.Add(ChunkId, Chunk);
            if (HeightMap != null)
            {
                // (x,y,z) may be any voxel of the chunk; these lines round it down to the chunk's
                // first voxel.
                int NX = x / V * V, NY = y / V * V, NZ = z / V * V;
                byte Type = 0;
                for (int i = 0; i < V; i++)
                    for (int k = 0; k < V; k++)
                    {
                        float h = HeightMap.GetLocalHeight(NX + i, NZ + k, ref Type);
                        // A voxel is solid when the column's local height is at least half a voxel
                        // above it. With height 10.3 and NY = 0, j = 9 gives 1.3 and takes the
                        // column's type, while j = 10 gives 0.3 and stays 0.
                        for (int j = 0; j < V; j++)
                            Types[i * V * V + j * V + k] = h - (NY + j) >= 0.5f ? Type : (byte)0;
                    }
            }
            return Chunk;
        }

        #endregion

        #region Types

        public byte GetType(int x, int y, int z)
        {
            ChunkTerrainData Chunk;
            if (Chunks.TryGetValue(GetChunkIdFromVoxel(x, y, z), out Chunk))
                return Chunk.Types[GetLocalIndex(x, y, z)];
            // With no chunk yet, the column's type from the height map is returned; without a
            // height map the voxel reads as 0.
            if (HeightMap != null)
            {
                byte Type = 0;
                float Volume = 0;
                HeightMap.GetHeight(x, y, z, ref Type, ref Volume);
                return Type;
            }
            return 0;
        }

        public void SetType(int x, int y, int z, byte Type)
        {
            // Creating the chunk first fills it from the height map, so only this voxel differs
            // from the generated ground.
            GetOrInitChunk(x, y, z, GetChunkIdFromVoxel(x, y, z)).Types[GetLocalIndex(x, y, z)] = Type;
            Dirty = true;
        }

        /// <summary>
        /// Unchecked variants: a voxel outside the block reads as 0 and is not written.
        /// </summary>
        public byte GetTypeU(int x, int y, int z)
        {
            return IsValid(x, y, z) ? GetType(x, y, z) : (byte)0;
        }

        public void SetTypeU(int x, int y, int z, byte Type)
        {
            if (IsValid(x, y, z))
                SetType(x, y, z, Type);
        }

        /// <summary>
        /// Cached write for loops over neighbouring voxels. The caller keeps LastChunkId and Chunk
        /// between calls, and the dictionary is consulted only when ChunkId changes. LastChunkId
        /// must start at a value no chunk id takes, such as -1, so the first call loads Chunk.
        /// </summary>
        public virtual void SetType(int x, int y, int z, int ChunkId, ref int LastChunkId, ref ChunkTerrainData Chunk, byte Type)
        {
            if (ChunkId != LastChunkId)
            {
                Chunk = GetOrInitChunk(x, y, z, ChunkId);
                LastChunkId = ChunkId;
            }
            Chunk.Types[GetLocalIndex(x, y, z)] = Type;
            Dirty = true;
        }

        #endregion

        #region Volumes (type-only defaults)

        /// <summary>
        /// Type-only volumes: a typed voxel is 1 and an empty one 0. The overloads taking ChunkId
        /// or Index ignore those arguments here.
        /// </summary>
        public virtual float GetVolume(int x, int y, int z)
        {
            return GetType(x, y, z) != 0 ? 1f : 0f;
        }

        public virtual float GetVolume(int x, int y, int z, int ChunkId)
        {
            return GetVolume(x, y, z);
        }

        public virtual float GetVolume(int x, int y, int z, int ChunkId, int Index)
        {
            return GetVolume(x, y, z);
        }

        public virtual void SetVolume(int x, int y, int z, float Volume)
        {
            // Without a type to write, a volume can only empty a voxel: 0.3 clears it, while 0.8
            // leaves its type as it is.
            if (Volume < 0.5f)
                SetType(x, y, z, 0);
        }

        public virtual void SetVolume(int x, int y, int z, int ChunkId, float Volume)
        {
            SetVolume(x, y, z, Volume);
        }

        public virtual void SetVolume(int x, int y, int z, int ChunkId, int Index, float Volume)
        {
            SetVolume(x, y, z, Volume);
        }

        public virtual void SetVolume(int x, int y, int z, int ChunkId, ref int LastChunkId, ref ChunkTerrainData Chunk, float Volume)
        {
            if (Volume < 0.5f)
                SetType(x, y, z, ChunkId, ref LastChunkId, ref Chunk, 0);
        }

        public virtual void SetTypeAndVolume(int x, int y, int z, byte Type, float Volume)
        {
            // (Type 3, Volume 0.4) writes 0, and (3, 0.6) writes 3.
            SetType(x, y, z, Volume >= 0.5f ? Type : (byte)0);
        }

        public virtual void SetTypeAndVolume(int x, int y, int z, int ChunkId, byte Type, float Volume)
        {
            SetTypeAndVolume(x, y, z, Type, Volume);
        }

        public virtual void SetTypeAndVolume(int x, int y, int z, int ChunkId, int Index, byte Type, float Volume)
        {
            SetTypeAndVolume(x, y, z, Type, Volume);
        }

        public virtual void SetTypeAndVolume(int x, int y, int z, int ChunkId, ref int LastChunkId, ref ChunkTerrainData Chunk, byte Type, float Volume)
        {
            SetType(x, y, z, ChunkId, ref LastChunkId, ref Chunk, Volume >= 0.5f ? Type : (byte)0);
        }

        public virtual void GetTypeAndVolume(int x, int y, int z, ref byte Type, ref float Volume)
        {
            Type = GetType(x, y, z);
            Volume = Type != 0 ? 1f : 0f;
        }

        public virtual void GetTypeAndVolume(int x, int y, int z, int ChunkId, ref byte Type, ref float Volume)
        {
            GetTypeAndVolume(x, y, z, ref Type, ref Volume);
        }

        public virtual void GetTypeAndVolume(int x, int y, int z, int ChunkId, int Index, ref byte Type, ref float Volume)
        {
            GetTypeAndVolume(x, y, z, ref Type, ref Volume);
        }

        public virtual byte GetTypeAndVolumeHeight(int x, int y, int z, ref float Volume)
        {
            byte Type = 0;
            GetTypeAndVolume(x, y, z, ref Type, ref Volume);
            return Type;
        }

        /// <summary>
        /// Index is GetLocalIndex of the voxel inside Chunk, which the caller already holds, so
        /// nothing is looked up.
        /// </summary>
        public virtual byte GetTypeAndVolumeFromChunk(int x, int y, int z, ChunkTerrainData Chunk, int Index, ref float Volume)
        {
            Volume = Chunk.Types[Index] != 0 ? 1f : 0f;
            return Chunk.Types[Index];
        }

        /// <summary>
        /// Reads a voxel whose y may lie outside the block: the height map answers for it, or it
        /// reads as empty without one.
        /// </summary>
        public void GetTypeAndVolumeU(int x, int y, int z, ref byte Type, ref float Volume)
        {
            // When the column is inside the block but y is not, the height map gives the column
            // type and the depth below the surface as the volume, which is negative above ground.
            if (IsValid(x, y, z))
                GetTypeAndVolume(x, y, z, ref Type, ref Volume);
            else if (HeightMap != null && x >= 0 && z >= 0 && x < VoxelsPerAxis && z < VoxelsPerAxis)
                HeightMap.GetHeight(x, y, z, ref Type, ref Volume);
            else
            {
                Type = 0;
                Volume = 0;
            }
        }

        public bool HasVolume(int x, int y, int z, float MinVolume)
        {
            byte Type = 0;
            float Volume = 0;
            GetTypeAndVolume(x, y, z, ref Type, ref Volume);
            // In this base the volume is 1 or 0, so any MinVolume up to 1 just asks whether the
            // voxel is typed.
            return Type != 0 && Volume >= MinVolume;
        }

        /// <summary>
        /// Below the height-map surface, or solid when there is no height map.
        /// </summary>
        public bool IsUnderGround(int x, int y, int z)
        {
            // The comparison is strict: with a local height of 10.3, y = 10 is underground and y =
            // 11 is not.
            if (HeightMap != null)
                return y < HeightMap.GetLocalHeight(x, z);
            return HasVolume(x, y, z, 0.5f);
        }

        #endregion

        #region Height map

        /// <summary>
        /// Creates the height map of this block once; later calls keep the heights already set.
        /// </summary>
        public void InitHeight()
        {
            // Checked once without the lock for the common case and again inside it, so two
            // threads cannot both set the map up.
            if (HeightMap != null)
                return;
            lock (ChunksSync)
            {
                if (HeightMap != null)
                    return;
                if (CachedHeightMap == null)
                    CachedHeightMap = new TerrainHeightMap();
                // Init zeroes reused arrays, so every column starts at world height 0. HeightMap
                // is assigned only after that.
                CachedHeightMap.Init(VoxelsPerAxis, WorldY);
                HeightMap = CachedHeightMap;
            }
        }

        #endregion

        public virtual void GenerateGroundPoints(BiomeData Data, TerrainDatas Terrain, ITerrainWorldGenerator Generator, int ChunkX, int ChunkZ)
        {
            // Forwards to every registered custom data in slot order.
            for (int i = 0; i < Customs.Count; i++)
            {
                if (Customs.array[i] != null)
                    Customs.array[i].GenerateGroundPoints(Data, Terrain, Generator, ChunkX, ChunkZ);
            }
        }

        /// <summary>
        /// Writes the height map (a flag, then heights and types); subclasses append their chunks.
        /// </summary>
        public override void Save(BinaryWriter Writer)
        {
            // Layout: a bool, then Size*Size floats, then Size*Size type bytes with no length
            // prefix. For 64 voxels per axis that is 1 + 16384 + 4096 = 20481 bytes.
            Writer.Write(HeightMap != null);
            if (HeightMap != null)
                HeightMap.Write(Writer);
        }

        public override void Read(int SaveVersion, BinaryReader Reader)
        {
            if (Reader.ReadBoolean())
            {
                // InitHeight sizes the arrays from VoxelsPerAxis, which must match the saved
                // block. An existing map is overwritten in place.
                InitHeight();
                HeightMap.Read(Reader);
            }
        }

        public override void Clear()
        {
            // Chunks go back to the pool and custom datas are closed before the list is emptied.
            // CachedHeightMap stays for reuse.
            base.Clear();
            CloseChunks();
            for (int i = 0; i < Customs.Count; i++)
            {
                if (Customs.array[i] != null)
                    Customs.array[i].Close();
            }
            Customs.Clear();
            HeightMap = null;
            BlockId = 0;
            IsUsedByClient = false;
        }

        /// <summary>
        /// A flush on a worker may still be reading the chunks: they go to the pool whole, and the
        /// block takes a new dictionary rather than emptying the one being read.
        /// </summary>
        private void CloseChunks()
        {
            lock (ChunksSync)
            {
                for (int i = 0; i < Chunks.Count; i++)
                {
                    if (Chunks.entries[i].value != null)
                        Chunks.entries[i].value.Close();
                }
                Chunks = new FastDictionary<int, ChunkTerrainData>(16);
            }
        }

        /// <summary>
        /// One chunk of voxel types, indexed x*V*V + y*V + z.
        /// </summary>
        public class ChunkTerrainData : IPoolable
        {
            /// <summary>
            /// TotalVoxelsPerChunk bytes, allocated by InitChunk. Read fills the array in place, so
            /// it must already exist.
            /// </summary>
            public byte[] Types;

            public ChunkTerrainData()
            {
            }

            public virtual void Write(int ChunkId, BinaryWriter Writer)
            {
                // Chunk id, then the raw type bytes with no length, so the reader must already
                // know the chunk size.
                Writer.Write(ChunkId);
                Writer.Write(Types);
            }

            public virtual void Read(BinaryReader Reader)
            {
                Reader.Read(Types, 0, Types.Length);
            }
        }

        /// <summary>
        /// Ground height (in world voxels) and surface type per column of the block, indexed
        /// x*Size + z. Local heights are relative to the block's bottom.
        /// </summary>
        public class TerrainHeightMap
        {
            /// <summary>
            /// World heights; the local getters subtract WorldY.
            /// </summary>
            public float[] Heights;
            public byte[] Types;
            public int Size;
            public int WorldY;

            /// <summary>
            /// For the same size the arrays are kept and zeroed; any other size gets new arrays.
            /// </summary>
            public void Init(int Size, int WorldY)
            {
                this.Size = Size;
                this.WorldY = WorldY;
                if (Heights == null || Heights.Length != Size * Size)
                {
                    Heights = new float[Size * Size];
                    Types = new byte[Size * Size];
                }
                else
                {
                    Array.Clear(Heights, 0, Heights.Length);
                    Array.Clear(Types, 0, Types.Length);
                }
            }

            /// <summary>
            /// Unlike the other height getters, this returns the stored world height, not the local
            /// one.
            /// </summary>
            public float GetHeight(int x, int z)
            {
                return Heights[x * Size + z];
            }

            /// <summary>
            /// Local height of the column at index x*Size + z.
            /// </summary>
            public float GetHeight(int index)
            {
                return Heights[index] - WorldY;
            }

            public float GetLocalHeight(int x, int z)
            {
                return Heights[x * Size + z] - WorldY;
            }

            public float GetLocalHeight(int x, int z, ref byte Type)
            {
                Type = Types[x * Size + z];
                return Heights[x * Size + z] - WorldY;
            }

            /// <summary>
            /// Type of the column and volume of voxel y: its depth below the surface, clamped to
            /// [-128,128].
            /// </summary>
            public void GetHeight(int x, int y, int z, ref byte Type, ref float Volume)
            {
                int i = x * Size + z;
                Type = Types[i];
                // With a stored height of 74.5, WorldY 64 and y 8, the volume is 2.5. y 20 gives
                // -9.5, and depths past 128 clamp.
                Volume = CheckVolume(Mathf.Clamp(Heights[i] - WorldY - y, -128f, 128f));
            }

            public void SetHeight(int x, int z, float Height, byte Type)
            {
                // Takes a world height and stores it as given.
                Heights[x * Size + z] = Height;
                Types[x * Size + z] = Type;
            }

            public void SetHeight(int x, int z, float Height)
            {
                Heights[x * Size + z] = Height;
            }

            public byte GetVoxelType(int x, int z)
            {
                return Types[x * Size + z];
            }

            public void SetVoxelType(int x, int z, byte Type)
            {
                Types[x * Size + z] = Type;
            }

            public void Write(BinaryWriter Writer)
            {
                for (int i = 0; i < Heights.Length; i++)
                    Writer.Write(Heights[i]);
                Writer.Write(Types);
            }

            public void Read(BinaryReader Reader)
            {
                // Expects arrays already sized by Init to the saved size; values are read in the
                // order Write put them.
                for (int i = 0; i < Heights.Length; i++)
                    Heights[i] = Reader.ReadSingle();
                Reader.Read(Types, 0, Types.Length);
            }
        }
    }
}
