/*
 * Holds serializable terrain settings and the sizes derived from them, and converts between world
 * positions, block indices, chunk indices and voxel indices. Init turns the voxel and chunk count
 * choices, Scale and ChunkSizeOffset into chunk and block extents, so it must run before any
 * converter or size property is used; until then those derived fields are zero. GetData takes a
 * pooled TerrainDatas object of the kind chosen by DataType, initializes it with this instance and
 * a position, and passes it to the OnDataCreate callback.
 */
namespace TerrainEngine
{
    using UnityEngine;
    using System;
    using System.Xml.Serialization;
    
    [Serializable]
    public class TerrainInformation
    {
        public const float Isolevel = 0.5f;
        public const float Isofix = 0.499999f; 

        /// <summary>
        /// Signature of the callback that GetData invokes, inside its lock, after each new data
        /// object has been initialized; the callback field itself is left out of XML serialization.
        /// </summary>
        public delegate void OnDataCreateDelegate(TerrainDatas Data);

        /*
         * Plugins and callbacks
         */
        [XmlIgnore]
        public OnDataCreateDelegate OnDataCreate;

        /*
         * Terrain Info
         */
        public string Name = "New Terrain";
        public string FolderName = "New Folder";
        public DateTime CreatedTime = DateTime.Now;

        /*
         * Terrain Datas
         */
        public TerrainDataType DataType = TerrainDataType.TYPE_VOLUME_DATA;
        public CompressionModes CompressionMode = CompressionModes.BEST_COMPRESSION;
        public bool LoadEnabled;
        public bool SaveEnabled;
        public string Seed = "0";
        /// <summary>
        /// Cached numeric seed; any value at or below zero, including the initial -1, means IntSeed
        /// has not computed it yet.
        /// </summary>
        int _Seed = -1;

        public float Scale = 1;
        public Vector3 MinRange = new Vector3(-1, 0, -1);
        public Vector3 MaxRange = new Vector3(1, 0, 1);
        public Vector3 MinLimit = new Vector3(0, 0, 0);
        public Vector3 MaxLimit = new Vector3(0, 0, 0);
        /// <summary>
        /// WorldGroundLevel is in world units; Init derives LocalGroundLevel from it in voxel
        /// units.
        /// </summary>
        public int WorldGroundLevel;
        public int LocalGroundLevel;

        /*
         * World Data
         */
        public VoxelSizes VoxelPerChunkXYZ = VoxelSizes.SIZE_16;
        public VoxelSizes ChunkPerBlockXYZ = VoxelSizes.SIZE_16;
        /// <summary>
        /// Plain integer mirrors of the two size enums above; Init overwrites both from the enums,
        /// so values written directly here are replaced on the next Init.
        /// </summary>
        [HideInInspector]
        public int VoxelPerChunk = (byte)VoxelSizes.SIZE_16;
        [HideInInspector]
        public int ChunkPerBlock = (byte)VoxelSizes.SIZE_16;
        [HideInInspector]
        public int TotalVoxelsPerChunk;
        [XmlIgnore,NonSerialized]
        public int TotalChunksPerBlock;
        [XmlIgnore, NonSerialized]
        public long TotalVoxelsPerBlock;

        /*
         * Terrain Size
         */
        [XmlIgnore,NonSerialized]
        public int VoxelsPerAxis;
        [XmlIgnore, NonSerialized]
        public float ChunkSizeX;
        [XmlIgnore, NonSerialized]
        public float ChunkSizeY;
        [XmlIgnore, NonSerialized]
        public float ChunkSizeZ;
        [XmlIgnore, NonSerialized]
        public float BlockSizeX;
        [XmlIgnore, NonSerialized]
        public float BlockSizeY;
        [XmlIgnore, NonSerialized]
        public float BlockSizeZ;
        /// <summary>
        /// Added to the voxel count on each axis before scaling, so it changes chunk and block
        /// extents but not how many voxels a chunk holds.
        /// </summary>
        [XmlIgnore, NonSerialized]
        public Vector3 ChunkSizeOffset = new Vector3(0, 0, 0);
        [NonSerialized]
        public Vector3 WorldChunkSize;

        /*
         * Pools
         */
        public PoolInfoRef TerrainDatasPool;

        /*
         * Constructor
         */
        public TerrainInformation()
        {

        }

        #region Properties
        /// <summary>
        /// Hashes Seed once with h = h * 31 + c over its characters, takes the absolute value, adds
        /// one and caches the result; the default "0" has character code 48 and gives 49, and an
        /// empty Seed gives 1. The running hash wraps on overflow in the default unchecked context.
        /// Because the cache is only recomputed while _Seed is at or below zero, changing Seed
        /// after the first read does not change IntSeed.
        /// </summary>
        public int IntSeed
        {
            get
            {
                if (_Seed <= 0)
                    _Seed = Math.Abs(System.Linq.Enumerable.Aggregate(Seed, 0, (h, c) => h * 31 + c)) + 1;

                return _Seed;
            }
        }

        public Vector3 DemiScale
        {
            get
            {
                return new Vector3(Scale * 0.5f, Scale * 0.5f, Scale * 0.5f);
            }
        }

        /// <summary>
        /// Recomputes every derived size from the stored settings, so call it after loading or
        /// after changing Scale, the size enums or ChunkSizeOffset. Example with 16 voxels per
        /// chunk, 16 chunks per block, Scale 0.5 and no offset: VoxelsPerAxis 256, chunk extent 8,
        /// block extent 128, 4096 chunks and 16,777,216 voxels per block.
        /// </summary>
        public void Init()
        {
            // Truncates toward zero: WorldGroundLevel 10 with Scale 0.5 gives 20, and with Scale 3
            // gives 3.
            LocalGroundLevel = (int)(WorldGroundLevel / Scale);

            // The enum values pass through a byte cast, so they must fit in 0..255 to arrive
            // unchanged.
            VoxelPerChunk = (byte)VoxelPerChunkXYZ;
            ChunkPerBlock = (byte)ChunkPerBlockXYZ;
            VoxelsPerAxis = VoxelPerChunk * ChunkPerBlock;

            TotalChunksPerBlock = ChunkPerBlock * ChunkPerBlock * ChunkPerBlock;
            // Widened to long before multiplying because cubing a per-axis voxel count above 1290
            // would overflow int.
            TotalVoxelsPerBlock = (long)VoxelsPerAxis * (long)VoxelsPerAxis * (long)VoxelsPerAxis;

            // The offset is added in voxel units and then scaled: an offset of 1 with 16 voxels
            // and Scale 0.5 gives a chunk extent of 8.5.
            ChunkSizeX = (VoxelPerChunk + ChunkSizeOffset.x) * Scale;
            ChunkSizeY = (VoxelPerChunk + ChunkSizeOffset.y) * Scale;
            ChunkSizeZ = (VoxelPerChunk + ChunkSizeOffset.z) * Scale;

            BlockSizeX = ChunkSizeX * ChunkPerBlock;
            BlockSizeY = ChunkSizeY * ChunkPerBlock;
            BlockSizeZ = ChunkSizeZ * ChunkPerBlock;

            WorldChunkSize = new Vector3(ChunkSizeX, ChunkSizeY, ChunkSizeZ);

            TotalVoxelsPerChunk = VoxelPerChunk * VoxelPerChunk * VoxelPerChunk;
        }
        public Vector3 WorldBlockSize { get { return new Vector3(BlockSizeX, BlockSizeY, BlockSizeZ); } }
        /// <summary>
        /// Centred at half the chunk size with the full chunk size as extent, so the box spans from
        /// the local origin to WorldChunkSize.
        /// </summary>
        public Bounds ChunkBounds { get { return new Bounds(WorldChunkSize * 0.5f, WorldChunkSize); } }

        public float MaxBlockSize
        {
            get
            {
                return Mathf.Max(Mathf.Max(BlockSizeX, BlockSizeY), BlockSizeZ);
            }
        }
        public float MaxChunkSize
        {
            get
            {
                return Mathf.Max(Mathf.Max(ChunkSizeX, ChunkSizeY), ChunkSizeZ);
            }
        }
        public float MinChunkSize
        {
            get
            {
                return Mathf.Min(Mathf.Min(ChunkSizeX, ChunkSizeY), ChunkSizeZ);
            }
        }
        #endregion
        /// <summary>
        /// Returns the size step one above the largest step that Size reaches: anything at or above
        /// SIZE_64 gives SIZE_128, and anything below SIZE_4, including zero and negatives, gives
        /// SIZE_4.
        /// </summary>
        public static int GetMinimumSize(int Size)
        {
            if (Size >= (int)VoxelSizes.SIZE_64)
                return (int)VoxelSizes.SIZE_128;
            else if (Size >= (int)VoxelSizes.SIZE_32)
                return (int)VoxelSizes.SIZE_64;
            else if (Size >= (int)VoxelSizes.SIZE_16)
                return (int)VoxelSizes.SIZE_32;
            else if (Size >= (int)VoxelSizes.SIZE_8)
                return (int)VoxelSizes.SIZE_16;
            else if (Size >= (int)VoxelSizes.SIZE_4)
                return (int)VoxelSizes.SIZE_8;
            else
                return (int)VoxelSizes.SIZE_4;
        }
        /*
         * Block Methdos
         */
        #region Position Converter
        public Vector3 GetStrictVoxelPosition(Vector3 WorldPosition)
        {
            // Removes the remainder modulo Scale on each axis; float % keeps the sign of the
            // dividend, so values move toward zero: with Scale 1, 2.7 becomes 2 and -2.7 becomes
            // -2.
            float ModX = WorldPosition.x % Scale;
            float ModY = WorldPosition.y % Scale;
            float ModZ = WorldPosition.z % Scale;

            WorldPosition.x -= ModX;
            WorldPosition.y -= ModY;
            WorldPosition.z -= ModZ;

            return WorldPosition;
        }
        public Vector3 GetBlockWorldPosition(VectorI3 LocalPosition)
        {
            return new Vector3(LocalPosition.x * BlockSizeX, LocalPosition.y * BlockSizeY, LocalPosition.z * BlockSizeZ);
        }

        public VectorI3 GetBlockFromWorldPosition(float WorldX, float WorldY, float WorldZ)
        {
            VectorI3 LocalPos = (VectorI3)new Vector3(WorldX, WorldY, WorldZ);

            // The division truncates toward zero, then the next step lowers negative coordinates
            // that are not exactly on a block boundary by one, so the result floors. With
            // BlockSizeX 256: 300 gives 1, -10 gives 0 and then -1, and -256 stays -1.
            LocalPos.x = (int)(LocalPos.x / BlockSizeX);
            LocalPos.y = (int)(LocalPos.y / BlockSizeY);
            LocalPos.z = (int)(LocalPos.z / BlockSizeZ);

            LocalPos.x -= (int)(WorldX < 0 && LocalPos.x * BlockSizeX != WorldX ? 1 : 0);
            LocalPos.y -= (int)(WorldY < 0 && LocalPos.y * BlockSizeY != WorldY ? 1 : 0);
            LocalPos.z -= (int)(WorldZ < 0 && LocalPos.z * BlockSizeZ != WorldZ ? 1 : 0);

            return LocalPos;
        }
        public VectorI3 GetBlockFromWorldPosition(Vector3 WorldPosition)
        {
            // Same floor conversion as the overload above, reading the coordinates from a Vector3.
            VectorI3 LocalPos = (VectorI3)WorldPosition;

            LocalPos.x = (int)(LocalPos.x / BlockSizeX);
            LocalPos.y = (int)(LocalPos.y / BlockSizeY);
            LocalPos.z = (int)(LocalPos.z / BlockSizeZ);

            LocalPos.x -= (int)(WorldPosition.x < 0 && LocalPos.x * BlockSizeX != WorldPosition.x ? 1 : 0);
            LocalPos.y -= (int)(WorldPosition.y < 0 && LocalPos.y * BlockSizeY != WorldPosition.y ? 1 : 0);
            LocalPos.z -= (int)(WorldPosition.z < 0 && LocalPos.z * BlockSizeZ != WorldPosition.z ? 1 : 0);

            return LocalPos;
        }
        public VectorI3 GetBlockFromVoxelPosition(VectorI3 VoxelPositon)
        {
            // Integer division truncates toward zero, so negative coordinates are first shifted
            // down by VoxelsPerAxis - 1 to make it floor. With 256 voxels per axis: -1 becomes
            // -256 and gives block -1, -256 becomes -511 and still gives -1, -257 becomes -512 and
            // gives -2.
            VoxelPositon.x -= (int)(VoxelPositon.x < 0 ? VoxelsPerAxis - 1 : 0);
            VoxelPositon.y -= (int)(VoxelPositon.y < 0 ? VoxelsPerAxis - 1 : 0);
            VoxelPositon.z -= (int)(VoxelPositon.z < 0 ? VoxelsPerAxis - 1 : 0);

            VoxelPositon.x = VoxelPositon.x / VoxelsPerAxis;
            VoxelPositon.y = VoxelPositon.y / VoxelsPerAxis;
            VoxelPositon.z = VoxelPositon.z / VoxelsPerAxis;

            return VoxelPositon;
        }
        public Vector3 GetBlockMiddlePosition(VectorI3 LocalPosition)
        {
            return new Vector3(LocalPosition.x * BlockSizeX, LocalPosition.y * BlockSizeY, LocalPosition.z * BlockSizeZ) +
                new Vector3(BlockSizeX / 2, BlockSizeY / 2, BlockSizeZ / 2);
        }
        /// <summary>
        /// Block origin plus the voxel's offset inside that block; vx, vy and vz are block-local
        /// voxel indices.
        /// </summary>
        public Vector3 GetVoxelWorldPosition(VectorI3 BlockPostion, int vx, int vy, int vz)
        {
            return GetBlockWorldPosition(BlockPostion) + GetVoxelWorldPosition(vx, vy, vz);
        }
        public Vector3 GetVoxelWorldPosition(int x, int y, int z)
        {
            // Scale appears above and below the division and cancels, but it must be nonzero; the
            // result is index * BlockSize / VoxelsPerAxis. With Scale 0.5, 16 voxels and 16 chunks
            // (block 128, 256 voxels per axis), voxel 10 lands at 5.
            return new Vector3(
                (float)(BlockSizeX * x * Scale) / (VoxelsPerAxis * Scale),
                (float)(BlockSizeY * y * Scale) / (VoxelsPerAxis * Scale),
                (float)(BlockSizeZ * z * Scale) / (VoxelsPerAxis * Scale));
        }
        public VectorI3 GetWorldVoxel(VectorI3 BlockPosition, int vx, int vy, int vz)
        {
            // Turns a block index and a block-local voxel index into a global voxel index; for
            // local indices in 0..VoxelsPerAxis-1, GetBlockFromVoxelPosition maps the result back
            // to the same block.
            BlockPosition.x = BlockPosition.x * VoxelsPerAxis + vx;
            BlockPosition.y = BlockPosition.y * VoxelsPerAxis + vy;
            BlockPosition.z = BlockPosition.z * VoxelsPerAxis + vz;

            return BlockPosition;
        }
        #endregion

        /*
         * Chunk Methods
         */
        #region Chunk Methods
        public bool IsValidChunkPositon(VectorI3 LocalPosition)
        {
            // Every axis must lie in 0..ChunkPerBlock-1, the range of chunk indices inside one
            // block.
            if (LocalPosition.x < 0 || LocalPosition.x >= ChunkPerBlock)
                return false;
            if (LocalPosition.y < 0 || LocalPosition.y >= ChunkPerBlock)
                return false;
            if (LocalPosition.z < 0 || LocalPosition.z >= ChunkPerBlock)
                return false;

            return true;
        }

        public VectorI3 GetChunkGlobalPosition(Vector3 WorldPosition)
        {
            // Builds the chunk index from the quotients, then applies the same correction as the
            // ref overload below to negative coordinates that are off a chunk boundary.
            VectorI3 LocalPos = new VectorI3(
                WorldPosition.x / ChunkSizeX,
                WorldPosition.y / ChunkSizeY,
                WorldPosition.z / ChunkSizeZ);

            if (WorldPosition.x < 0 && LocalPos.x * ChunkSizeX != WorldPosition.x)
                LocalPos.x--;
            if (WorldPosition.y < 0 && LocalPos.y * ChunkSizeY != WorldPosition.y)
                LocalPos.y--;
            if (WorldPosition.z < 0 && LocalPos.z * ChunkSizeZ != WorldPosition.z)
                LocalPos.z--;

            return LocalPos;
        }
        public void GetChunkGlobalPosition(ref int x, ref int y, ref int z, float px, float py, float pz)
        {
            // Truncates toward zero, then lowers negative results off a chunk boundary by one.
            // With ChunkSizeX 8: px 20 gives 2, px -5 gives 0 and then -1, and px -8 stays -1.
            x = (int)(px / ChunkSizeX);
            y = (int)(py / ChunkSizeY);
            z = (int)(pz / ChunkSizeZ);

            if (px < 0 && x * ChunkSizeX != px)
                x--;
            if (py < 0 && y * ChunkSizeY != py)
                y--;
            if (pz < 0 && z * ChunkSizeZ != pz)
                z--;
        }

        public Vector3 GetWorldVoxelPosition(Vector3 WorldPosition)
        {
            // Snaps to the voxel grid by truncating in voxel units and scaling back, so positions
            // move toward zero: with Scale 0.5, 1.3 gives 1.0 and -1.3 gives -1.0.
            WorldPosition /= Scale;

            WorldPosition.x = (int)WorldPosition.x;
            WorldPosition.y = (int)WorldPosition.y;
            WorldPosition.z = (int)WorldPosition.z;

            WorldPosition *= Scale;

            return WorldPosition;
        }
        public int GetChunkId(int ChunkX, int ChunkY, int ChunkZ)
        {
            // Z varies fastest, then Y, then X. With 16 chunks per block, chunk (1, 2, 3) gets 3 +
            // 2 * 16 + 1 * 256 = 291; GetChunkPositionFromChunkId reverses this.
            return ChunkZ + (ChunkY * ChunkPerBlock) + (ChunkX * ChunkPerBlock * ChunkPerBlock);
        }
        public int GetChunkIdFromVoxels(int x, int y, int z)
        {
            // Block-local voxel coordinates are divided by VoxelPerChunk to give chunk
            // coordinates, which are packed as in GetChunkId: with 16 voxels and 16 chunks, voxel
            // (20, 40, 50) is chunk (1, 2, 3), id 291.
            return (x / VoxelPerChunk * ChunkPerBlock * ChunkPerBlock) +
                (y / VoxelPerChunk * ChunkPerBlock) +
                (z / VoxelPerChunk);
        }
        public void GetChunkPositionFromChunkId(int ChunkId, ref int ChunkX, ref int ChunkY, ref int ChunkZ)
        {
            // ChunkZ briefly holds the size of one X slab, ChunkPerBlock squared, as the divisor
            // before it receives its own value. For id 291 with 16 chunks: X = 291 / 256 = 1 with
            // remainder 35, Y = 35 / 16 = 2 with remainder 3, which becomes Z.
            ChunkZ = (ChunkPerBlock * ChunkPerBlock);

            ChunkX = ChunkId / ChunkZ;
            ChunkId -= ChunkX * ChunkZ;
            ChunkY = ChunkId / ChunkPerBlock;
            ChunkId -= ChunkY * ChunkPerBlock;

            ChunkZ = ChunkId;
        }

        public int GetVoxelFlatten(int x, int y, int z)
        {
            // Index of a voxel inside its chunk with Z fastest; each coordinate is first reduced
            // modulo VoxelPerChunk. With 16 voxels, (20, 40, 50) becomes (4, 8, 2) and index 4 *
            // 256 + 8 * 16 + 2 = 1154. % keeps the sign of the dividend, so a negative coordinate
            // gives a negative term.
            return (x % VoxelPerChunk * VoxelPerChunk * VoxelPerChunk) +
                (y % VoxelPerChunk * VoxelPerChunk) +
                z % VoxelPerChunk;
        }
        #endregion

        /*
         * To String
         */
        public override string ToString()
        {
            // VoxelPerChunk and ChunkPerBlock are each printed three times because the same count
            // applies to every axis.
            string Infos = "TerrainInformations : \n";

            Infos += "Name : " + this.Name + "\n";
            Infos += "Seed : " + this.Seed + "\n";
            Infos += "Scale : " + this.Scale + "\n";
            Infos += "MinRange : " + this.MinRange + "\n";
            Infos += "MaxRange : " + this.MaxRange + "\n";
            Infos += "VoxelPerChunk : " + this.VoxelPerChunk + "," + this.VoxelPerChunk + "," + this.VoxelPerChunk + "\n";
            Infos += "ChunkCount : " + this.ChunkPerBlock + "," + this.ChunkPerBlock + "," + this.ChunkPerBlock;

            return Infos;
        }

        public TerrainDatas GetData(VectorI3 Position)
        {
            // A pool Index of 0 is treated as not yet looked up; the TerrainDatas pool is then
            // fetched by name and its CanFreeMemory flag is cleared.
            if (TerrainDatasPool.Index == 0)
            {
                TerrainDatasPool = PoolManager.Pool.GetPool("TerrainDatas");
                PoolManager.Pools.array[TerrainDatasPool.Index].CanFreeMemory = false;
            }

            TerrainDatas Datas = null;


            // The lock on this instance covers taking the object from the pool, Init and the
            // callback, so the callback runs while the lock is held.
            lock (this)
            {
                switch (this.DataType)
                {
                    case TerrainDataType.TYPE_DATA:
                        {
                            Datas = (TerrainDatasPool.GetData<TypeTerrainData>());

                            break;
                        }
                    case TerrainDataType.TYPE_VOLUME_DATA:
                        {
                            Datas = (TerrainDatasPool.GetData<TypeVolumeTerrainData>());

                            break;
                        }
                    // Any DataType other than the two handled values logs an error and falls back
                    // to volume data.
                    default:

                        Debug.LogError("Invalid Data Type : Please set a Data Type in TerrainManager.Information");
                        Datas = (TerrainDatasPool.GetData<TypeVolumeTerrainData>());

                        break;
                }
            
                // Init runs before OnDataCreate, so subscribers receive data that is already set
                // up for this configuration and position.
                Datas.Init(this, Position);

                if (OnDataCreate != null)
                    OnDataCreate(Datas);
            }

            return Datas;
        }
    }
}
