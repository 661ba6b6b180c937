/*
 * Keeps every block in three views at once: the Blocks list, BlocksArray indexed by block id, and
 * Positions keyed by local position. Every write and every lookup by position takes the lock on
 * Blocks. GetBlock by id reads a snapshot of BlocksArray without locking, and AddBlock publishes a
 * grown array only after copying into it. GetNewBlockId only picks an id; the id is taken once
 * AddBlock stores a block there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Blocks by position and by id. Ids start at 1 and are not reused until they wrap, so a block
    /// id of the server stays unique while its client copy still exists.
    /// </summary>
    public class ITerrainContainer
    {
        public List<ITerrainBlock> Blocks = new List<ITerrainBlock>();
        public ITerrainBlock[] BlocksArray = new ITerrainBlock[256];
        private Dictionary<VectorI3, ITerrainBlock> Positions = new Dictionary<VectorI3, ITerrainBlock>(new VectorI3Comparer());
        /// <summary>
        /// NextId cycles through 1 to 65534, so 0 and 65535 are never handed out.
        /// </summary>
        private ushort NextId = 1;

        public ITerrainContainer()
        {
        }

        public ITerrainBlock GetBlock(VectorI3 Position)
        {
            ITerrainBlock Block;
            lock (Blocks)
            {
                Positions.TryGetValue(Position, out Block);
            }
            return Block;
        }

        public ITerrainBlock GetBlock(ushort BlockId)
        {
            // Reads the array reference once, so a resize in AddBlock cannot swap it between the
            // bounds check and the read.
            ITerrainBlock[] Array = BlocksArray;
            return BlockId < Array.Length ? Array[BlockId] : null;
        }

        public bool GetBlockXY(int x, int y, out ITerrainBlock Block)
        {
            // Blocks are addressed here by x and y, with z always 0.
            Block = GetBlock(new VectorI3(x, y, 0));
            return Block != null;
        }

        public ushort GetNewBlockId()
        {
            lock (Blocks)
            {
                // Tries at most 65534 ids, one full cycle: NextId 65534 returns 65534 when free
                // and wraps the next try to 1. Two picks before an AddBlock still get different
                // ids because NextId has moved on.
                for (int i = 0; i < ushort.MaxValue - 1; i++)
                {
                    ushort Id = NextId;
                    NextId = (ushort)(NextId >= ushort.MaxValue - 1 ? 1 : NextId + 1);
                    if (GetBlock(Id) == null)
                        return Id;
                }
            }
            throw new InvalidOperationException("No free block id");
        }

        public virtual void AddBlock(ITerrainBlock Block, ushort BlockId)
        {
            lock (Blocks)
            {
                if (BlockId >= BlocksArray.Length)
                {
                    ITerrainBlock[] Array = BlocksArray;
                    // Grows to the larger of BlockId + 1 and twice the old size: 256 slots and id
                    // 300 give 512.
                    System.Array.Resize(ref Array, Math.Max(BlockId + 1, Array.Length * 2));
                    BlocksArray = Array;
                }
                BlocksArray[BlockId] = Block;
                // A block at an already used position replaces the older one in Positions only;
                // the Blocks list keeps both.
                Positions[Block.LocalPosition] = Block;
                if (!Blocks.Contains(Block))
                    Blocks.Add(Block);
            }
        }

        public virtual bool RemoveBlock(ITerrainBlock Block, ushort BlockId)
        {
            lock (Blocks)
            {
                // The array slot and position entry are cleared only if they still point to this
                // block, since another block may already hold that id or position.
                if (!Blocks.Remove(Block))
                    return false;
                if (BlockId < BlocksArray.Length && BlocksArray[BlockId] == Block)
                    BlocksArray[BlockId] = null;
                ITerrainBlock Other;
                if (Positions.TryGetValue(Block.LocalPosition, out Other) && Other == Block)
                    Positions.Remove(Block.LocalPosition);
                return true;
            }
        }

        public void GetBlocks(List<ITerrainBlock> Result)
        {
            lock (Blocks)
            {
                Result.AddRange(Blocks);
            }
        }

        public void GetAllBlocks(ref HashSet<VectorI3> Result)
        {
            if (Result == null)
                Result = new HashSet<VectorI3>();
            lock (Blocks)
            {
                for (int i = 0; i < Blocks.Count; i++)
                    Result.Add(Blocks[i].LocalPosition);
            }
        }

        /// <summary>
        /// Blocks sorted by the distance of their centre to Position, nearest first.
        /// </summary>
        public void GetBlocksByDistance(List<ITerrainBlock> Result, Vector3 Position)
        {
            // Only the entries this call appends are sorted; whatever Result held before keeps its
            // place.
            int Start = Result.Count;
            GetBlocks(Result);
            Result.Sort(Start, Result.Count - Start, Comparer<ITerrainBlock>.Create((a, b) =>
                Vector3.Distance(a.CenterPosition, Position).CompareTo(Vector3.Distance(b.CenterPosition, Position))));
        }
    }
}
