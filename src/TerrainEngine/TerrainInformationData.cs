/*
 * Copies a TerrainInformation's scale, size choices, derived chunk and block extents, compression
 * mode and numeric seed into a value type, and repeats its position and chunk conversions over
 * those copies. The source should have run Init first, because the derived fields are copied as
 * they stand. The copy does not follow later changes to the source, and assigning the struct
 * duplicates all these fields. Name, the Seed string, ranges, ground levels, data type, pool and
 * callback are not carried over.
 */
namespace TerrainEngine
{
    using UnityEngine;
    using System;
    using System.Xml.Serialization;

    public struct TerrainInformationData
    {
        public CompressionModes CompressionMode;
        /// <summary>
        /// Set only by the copy constructor from the source's IntSeed; a default-constructed struct
        /// holds 0.
        /// </summary>
        int _Seed;
        public float Scale;
        public VoxelSizes VoxelPerChunkXYZ;
        public VoxelSizes ChunkPerBlockXYZ;
        public int VoxelPerChunk;
        public int ChunkPerBlock;
        public int TotalVoxelsPerChunk;
        public int TotalChunksPerBlock;
        public long TotalVoxelsPerBlock;
        public int VoxelsPerAxis;
        public float ChunkSizeX;
        public float ChunkSizeY;
        public float ChunkSizeZ;
        public float BlockSizeX;
        public float BlockSizeY;
        public float BlockSizeZ;
        public Vector3 ChunkSizeOffset;
        [NonSerialized]
        public Vector3 WorldChunkSize;

        /*
         * Constructor
         */
        #region Constructor / Destructor

        /*
         * Copy Constructor
         */
        public TerrainInformationData(TerrainInformation Information)
        {
            // Reading IntSeed also hashes and caches the seed on the source if it had not been
            // computed yet.
            this._Seed = Information.IntSeed;

            Scale = Information.Scale;

            VoxelPerChunkXYZ = Information.VoxelPerChunkXYZ;
            ChunkPerBlockXYZ = Information.ChunkPerBlockXYZ;
            VoxelPerChunk = Information.VoxelPerChunk;
            ChunkPerBlock = Information.ChunkPerBlock;
            TotalVoxelsPerChunk = Information.TotalVoxelsPerChunk;
            TotalChunksPerBlock = Information.TotalChunksPerBlock;
            TotalVoxelsPerBlock = Information.TotalVoxelsPerBlock;
            VoxelsPerAxis = Information.VoxelsPerAxis;
            ChunkSizeX = Information.ChunkSizeX;
            ChunkSizeY = Information.ChunkSizeY;
            ChunkSizeZ = Information.ChunkSizeZ;
            BlockSizeX = Information.BlockSizeX;
            BlockSizeY = Information.BlockSizeY;
            BlockSizeZ = Information.BlockSizeZ;
            ChunkSizeOffset = Information.ChunkSizeOffset;
            WorldChunkSize = Information.WorldChunkSize;
            CompressionMode = Information.CompressionMode;
        }
        #endregion

        /*
         * Properties
         */

        #region Properties

        public int IntSeed
        {
            get
            {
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
        public Vector3 WorldBlockSize { get { return new Vector3(BlockSizeX, BlockSizeY, BlockSizeZ); } }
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
        /// Same step table as TerrainInformation.GetMinimumSize: the step above the largest one
        /// Size reaches, SIZE_4 below the table and SIZE_128 from SIZE_64 upward.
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
            // Removes the remainder modulo Scale, moving each axis toward zero; with Scale 0.25,
            // 1.3 becomes 1.25.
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

            // Truncating division, corrected down by one for negative coordinates off a block
            // boundary, so the result floors: with BlockSizeX 64, -1 gives block -1 and -64 also
            // gives -1.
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
            // Vector3 form of the same floor conversion.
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
            // Negatives are shifted by VoxelsPerAxis - 1 so that the truncating division floors:
            // with 64 voxels per axis, -65 becomes -128 and gives block -2.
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
        public Vector3 GetVoxelWorldPosition(VectorI3 BlockPostion, int vx, int vy, int vz)
        {
            // Block origin plus the offset of the block-local voxel.
            return GetBlockWorldPosition(BlockPostion) + GetVoxelWorldPosition(vx, vy, vz);
        }
        public Vector3 GetVoxelWorldPosition(int x, int y, int z)
        {
            // Scale cancels but must be nonzero, leaving index * BlockSize / VoxelsPerAxis; with a
            // block extent of 64 and 64 voxels per axis, index 3 maps to 3.
            return new Vector3(
                (float)(BlockSizeX * x * Scale) / (VoxelsPerAxis * Scale),
                (float)(BlockSizeY * y * Scale) / (VoxelsPerAxis * Scale),
                (float)(BlockSizeZ * z * Scale) / (VoxelsPerAxis * Scale));
        }
        public VectorI3 GetWorldVoxel(VectorI3 BlockPosition, int vx, int vy, int vz)
        {
            // Global voxel index = block * VoxelsPerAxis + local index; with 64 per axis, block -1
            // and local 5 give -59.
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
            // Only 0..ChunkPerBlock-1 is accepted on each axis.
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
            VectorI3 LocalPos = new VectorI3(
                WorldPosition.x / ChunkSizeX,
                WorldPosition.y / ChunkSizeY,
                WorldPosition.z / ChunkSizeZ);

            // Here every negative coordinate is lowered by one, without the boundary test that
            // TerrainInformation applies; with ChunkSizeX 8, -5 gives chunk -1.
            if (WorldPosition.x < 0)
                LocalPos.x--;
            if (WorldPosition.y < 0)
                LocalPos.y--;
            if (WorldPosition.z < 0)
                LocalPos.z--;

            return LocalPos;
        }
        public void GetChunkGlobalPosition(ref int x, ref int y, ref int z, float px, float py, float pz)
        {
            // Truncates toward zero, then lowers any negative result by one: with ChunkSizeX 8, px
            // 20 gives 2 and px -5 gives -1.
            x = (int)(px / ChunkSizeX);
            y = (int)(py / ChunkSizeY);
            z = (int)(pz / ChunkSizeZ);

            if (px < 0)
                x--;
            if (py < 0)
                y--;
            if (pz < 0)
                z--;
        }

        public Vector3 GetWorldVoxelPosition(Vector3 WorldPosition)
        {
            // Truncates in voxel units and scales back, so positions snap toward zero: with Scale
            // 2, x 5 gives 4 and x -5 gives -4.
            WorldPosition /= Scale;

            WorldPosition.x = (int)WorldPosition.x;
            WorldPosition.y = (int)WorldPosition.y;
            WorldPosition.z = (int)WorldPosition.z;

            WorldPosition *= Scale;

            return WorldPosition;
        }
        public int GetChunkId(int ChunkX, int ChunkY, int ChunkZ)
        {
            // Z varies fastest, then Y, then X: with 8 chunks per block, (2, 1, 5) gives 5 + 8 +
            // 128 = 141.
            return ChunkZ + (ChunkY * ChunkPerBlock) + (ChunkX * ChunkPerBlock * ChunkPerBlock);
        }
        public int GetChunkIdFromVoxels(int x, int y, int z)
        {
            // Voxel coordinates divided by VoxelPerChunk become chunk coordinates, packed as in
            // GetChunkId; with 8 voxels and 8 chunks, voxel (17, 9, 40) is chunk (2, 1, 5), id
            // 141.
            return (x / VoxelPerChunk * ChunkPerBlock * ChunkPerBlock) +
                (y / VoxelPerChunk * ChunkPerBlock) +
                (z / VoxelPerChunk);
        }
        public void GetChunkPositionFromChunkId(int ChunkId, ref int ChunkX, ref int ChunkY, ref int ChunkZ)
        {
            // ChunkZ briefly holds ChunkPerBlock squared as the X divisor; with 8 chunks, id 141
            // gives X = 141 / 64 = 2 with remainder 13, then Y = 1 and Z = 5.
            ChunkZ = (ChunkPerBlock * ChunkPerBlock);

            ChunkX = ChunkId / ChunkZ;
            ChunkId -= ChunkX * ChunkZ;
            ChunkY = ChunkId / ChunkPerBlock;
            ChunkId -= ChunkY * ChunkPerBlock;

            ChunkZ = ChunkId;
        }
        #endregion

        /*
         * Voxel Methods
         */
        #region Voxel Methods
        public int GetVoxelFlatten(int x, int y, int z)
        {
            // Position inside the chunk with Z fastest, each axis taken modulo VoxelPerChunk; with
            // 8 voxels, (17, 9, 40) becomes (1, 1, 0) and 1 * 64 + 1 * 8 + 0 = 72. Negative
            // coordinates give negative remainders.
            return (x % VoxelPerChunk * VoxelPerChunk * VoxelPerChunk) + (y % VoxelPerChunk * VoxelPerChunk) + z % VoxelPerChunk;
        }
        #endregion
    }
}
