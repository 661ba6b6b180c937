using System;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Chunk id helpers. A chunk id is x*C*C + y*C + z for chunk coordinates inside a block of C
    /// chunks per axis.
    /// </summary>
    public static class TerrainChunk
    {
        public delegate void ChunkIterationDelegate(TerrainChunkRef ChunkRef);

        public static void GetChunkLocal(int ChunkPerBlock, ref int x, ref int y, ref int z, int ChunkId)
        {
            z = ChunkId % ChunkPerBlock;
            y = ChunkId / ChunkPerBlock % ChunkPerBlock;
            x = ChunkId / (ChunkPerBlock * ChunkPerBlock);
        }

        public static void GetChunkStart(int ChunkPerBlock, int VoxelPerChunk, ref int x, ref int y, ref int z, int ChunkId)
        {
            GetChunkLocal(ChunkPerBlock, ref x, ref y, ref z, ChunkId);
            x *= VoxelPerChunk;
            y *= VoxelPerChunk;
            z *= VoxelPerChunk;
        }

        /// <summary>
        /// True for a chunk on one of the six faces of its block.
        /// </summary>
        public static bool IsBorder(int ChunkPerBlock, int ChunkId)
        {
            int x = 0, y = 0, z = 0;
            GetChunkLocal(ChunkPerBlock, ref x, ref y, ref z, ChunkId);
            int m = ChunkPerBlock - 1;
            return x == 0 || y == 0 || z == 0 || x == m || y == m || z == m;
        }

        public static Vector3 GetLocalWorldPosition(TerrainBlock Block, int ChunkId)
        {
            int x = 0, y = 0, z = 0;
            GetChunkLocal(Block.Information.ChunkPerBlock, ref x, ref y, ref z, ChunkId);
            return new Vector3(x * Block.Information.ChunkSizeX, y * Block.Information.ChunkSizeY, z * Block.Information.ChunkSizeZ);
        }

        public static Vector3 GetWorldPosition(TerrainBlock Block, int ChunkId)
        {
            return Block.WorldPosition + GetLocalWorldPosition(Block, ChunkId);
        }

        /// <summary>
        /// Calls Callback for every chunk within Distance chunks (per axis) of local chunk
        /// (cx,cy,cz) of Block, crossing into loaded neighbour blocks, nearest rings first. With
        /// Spherical, chunks whose centre is farther than Distance chunk sizes from Position are
        /// skipped. Resolution groups chunks: only the first chunk of each aligned group is given.
        /// </summary>
        public static void GetChunksIteration(TerrainBlock Block, int cx, int cy, int cz, Vector3 Position, int Distance, ChunkIterationDelegate Callback, bool Spherical, byte Resolution = 1)
        {
            if (Block == null || Callback == null)
                return;
            int Res = Math.Max(1, (int)Resolution);
            int D = (Distance + Res - 1) / Res;
            int gx = FloorDiv(cx, Res), gy = FloorDiv(cy, Res), gz = FloorDiv(cz, Res);
            float MaxDist = Distance * Block.Information.MaxChunkSize;
            TerrainChunkRef Ref = new TerrainChunkRef();
            for (int r = 0; r <= D; r++)
            {
                for (int x = -r; x <= r; x++)
                    for (int y = -r; y <= r; y++)
                        for (int z = -r; z <= r; z++)
                        {
                            if (Math.Max(Math.Abs(x), Math.Max(Math.Abs(y), Math.Abs(z))) != r)
                                continue;
                            TerrainBlock Owner = null;
                            int ChunkId = 0;
                            if (!Block.GetChunkId((gx + x) * Res, (gy + y) * Res, (gz + z) * Res, ref Owner, ref ChunkId) || Owner == null)
                                continue;
                            if (Spherical)
                            {
                                Vector3 Center = GetWorldPosition(Owner, ChunkId) + Owner.Information.WorldChunkSize * 0.5f;
                                if (Vector3.Distance(Center, Position) > MaxDist + Owner.Information.MaxChunkSize)
                                    continue;
                            }
                            Ref.Init(Owner.BlockId, ChunkId);
                            Callback(Ref);
                        }
            }
        }

        private static int FloorDiv(int v, int Res)
        {
            return v >= 0 ? v / Res : -((-v + Res - 1) / Res);
        }
    }
}
