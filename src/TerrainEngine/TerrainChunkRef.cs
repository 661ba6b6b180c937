/*
 * Names one chunk by a pair of ids and turns that pair back into a live block on demand. The ids
 * are plain values, so equality, hashing and dictionary use never touch the container. Only
 * IsValid looks the block up through TerrainManager.Instance.Container and checks that the block
 * is open and that the chunk id fits it.
 */
using System;

namespace TerrainEngine
{
    /// <summary>
    /// A chunk named by its block id and chunk id. ushort.MaxValue / int.MaxValue mean none. The
    /// block is resolved through the client container, so a ref of a closed block is not valid.
    /// </summary>
    public struct TerrainChunkRef : IEquatable<TerrainChunkRef>
    {
        /// <summary>
        /// The sentinel pair: IsValidID fails on it, and TerrainContainer.CloseChunk resets pooled
        /// scripts to it.
        /// </summary>
        public static readonly TerrainChunkRef Null = new TerrainChunkRef(ushort.MaxValue, int.MaxValue);

        public ushort BlockId;
        public int ChunkId;

        public TerrainChunkRef(ushort BlockId, int ChunkId)
        {
            this.BlockId = BlockId;
            this.ChunkId = ChunkId;
        }

        public TerrainChunkRef(ITerrainObject Block, int ChunkId)
        {
            this.BlockId = Block.BlockId;
            this.ChunkId = ChunkId;
        }

        /// <summary>
        /// Lets one value be refilled in place. TerrainChunk.GetChunksIteration reuses a single ref
        /// this way and passes each callback a copy, since the struct goes by value.
        /// </summary>
        public void Init(ushort BlockId, int ChunkId)
        {
            this.BlockId = BlockId;
            this.ChunkId = ChunkId;
        }

        public void Init(ITerrainObject Block, int ChunkId)
        {
            this.BlockId = Block.BlockId;
            this.ChunkId = ChunkId;
        }

        public bool IsValidID()
        {
            return BlockId != ushort.MaxValue && ChunkId != int.MaxValue;
        }

        /// <summary>
        /// Block is null on every false return. ChunkId must lie in [0, TotalChunksPerBlock) of the
        /// resolved block, and the block must not be CLOSED.
        /// </summary>
        public bool IsValid(ref TerrainBlock Block)
        {
            Block = null;
            if (!IsValidID() || TerrainManager.Instance == null || TerrainManager.Instance.Container == null)
                return false;
            Block = TerrainManager.Instance.Container.GetBlock(BlockId) as TerrainBlock;
            if (Block == null || Block.HasState(TerrainBlockStates.CLOSED) || ChunkId < 0 || ChunkId >= Block.Information.TotalChunksPerBlock)
            {
                Block = null;
                return false;
            }
            return true;
        }

        public bool IsValid()
        {
            TerrainBlock Block = null;
            return IsValid(ref Block);
        }

        public bool Equals(TerrainChunkRef Other)
        {
            return BlockId == Other.BlockId && ChunkId == Other.ChunkId;
        }

        public override bool Equals(object Obj)
        {
            return Obj is TerrainChunkRef && Equals((TerrainChunkRef)Obj);
        }

        public override int GetHashCode()
        {
            // BlockId 3 with ChunkId 5 gives (3 << 20) ^ 5 = 3145733; the shift is done in int.
            return (BlockId << 20) ^ ChunkId;
        }

        public static bool operator ==(TerrainChunkRef a, TerrainChunkRef b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(TerrainChunkRef a, TerrainChunkRef b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return "[" + BlockId + ":" + ChunkId + "]";
        }
    }
}
