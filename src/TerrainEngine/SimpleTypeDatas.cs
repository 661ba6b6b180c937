/*
 * Stores one object byte per voxel of a block, split into per-chunk arrays kept in a dictionary
 * keyed by chunk id. Coordinates are checked against the block size and then mapped to a chunk id
 * and an index inside that chunk's array. GetObjects walks the arrays the other way to rebuild
 * positions. Save and Read write the arrays raw, so every array must hold TotalVoxelsPerChunk
 * bytes. DecoratorData builds an octree whose nodes carry chunk ids computed the same way.
 */
using System.Collections.Generic;
using System.IO;

namespace TerrainEngine
{
    /// <summary>
    /// One byte per voxel for simple objects (grass, details): 0 is none, otherwise the object id
    /// + 1. Stored per chunk, a chunk's array being created on its first object.
    /// </summary>
    public class SimpleTypeDatas : ICustomTerrainData
    {
        /// <summary>
        /// Only chunks that have received a non-zero byte get an entry, and an array is not dropped
        /// when it goes back to all zeros. Lookups and insertions lock this dictionary.
        /// </summary>
        public Dictionary<int, byte[]> ChunkDatas = new Dictionary<int, byte[]>();

        public SimpleTypeDatas()
        {
        }

        /// <summary>
        /// Chunk id in x, y, z order over chunks. With VoxelPerChunk 16 and ChunkPerBlock 4, voxel
        /// (20, 5, 33) lies in chunk (1, 0, 2), so its id is 1*16 + 0*4 + 2 = 18.
        /// </summary>
        private int GetChunkId(int x, int y, int z)
        {
            int V = Information.VoxelPerChunk, C = Information.ChunkPerBlock;
            return x / V * C * C + y / V * C + z / V;
        }

        /// <summary>
        /// Index inside the chunk array, in the same order at voxel level: (20, 5, 33) with V 16
        /// gives offsets (4, 5, 1), so 4*256 + 5*16 + 1 = 1105.
        /// </summary>
        private int GetIndex(int x, int y, int z)
        {
            int V = Information.VoxelPerChunk;
            return x % V * V * V + y % V * V + z % V;
        }

        private bool IsInside(int x, int y, int z)
        {
            int N = Information.VoxelsPerAxis;
            return x >= 0 && y >= 0 && z >= 0 && x < N && y < N && z < N;
        }

        public override byte GetByte(int x, int y, int z)
        {
            // Coordinates outside the block read as empty instead of failing, and so does a chunk
            // with no array.
            if (!IsInside(x, y, z))
                return 0;
            byte[] Data;
            lock (ChunkDatas)
            {
                if (!ChunkDatas.TryGetValue(GetChunkId(x, y, z), out Data))
                    return 0;
            }
            return Data[GetIndex(x, y, z)];
        }

        public override void SetByte(int x, int y, int z, byte Value)
        {
            if (!IsInside(x, y, z))
                return;
            int ChunkId = GetChunkId(x, y, z);
            lock (ChunkDatas)
            {
                byte[] Data;
                if (!ChunkDatas.TryGetValue(ChunkId, out Data))
                {
                    // Writing 0 into a chunk with no array does nothing, so it neither allocates
                    // nor marks the data dirty.
                    if (Value == 0)
                        return;
                    ChunkDatas.Add(ChunkId, Data = new byte[Information.TotalVoxelsPerChunk]);
                }
                Data[GetIndex(x, y, z)] = Value;
            }
            // Set after any write that reaches an array, including writes of 0.
            Dirty = true;
        }

        public override void SetByteIntFloat(int x, int y, int z, byte Byte, int Int, float Float)
        {
            // The int and the float are ignored; only the byte is kept.
            SetByte(x, y, z, Byte);
        }

        /// <summary>
        /// Sets the byte only where an object already is; returns the previous byte.
        /// </summary>
        public int SetByteIfExist(int x, int y, int z, byte Value)
        {
            byte Old = GetByte(x, y, z);
            // A voxel that reads 0 is left alone, so this never creates a new object.
            if (Old != 0)
                SetByte(x, y, z, Value);
            return Old;
        }

        /// <summary>
        /// Stores generated objects (ids already + 1) of chunk (ChunkX, ChunkZ); their positions are
        /// already block coordinates, so the chunk is not needed to place them.
        /// </summary>
        public void SetObjects(FList<BiomeData.SimpleTempObject> Objects, int ChunkX, int ChunkZ)
        {
            // Ids are written unchanged, so an Id of 0 removes the object at that voxel.
            for (int i = 0; i < Objects.Count; i++)
                SetByte(Objects.array[i].x, Objects.array[i].y, Objects.array[i].z, Objects.array[i].Id);
        }

        /// <summary>
        /// Adds the objects in [Start, End) to Result with their 0-based id, keeping only the ids in
        /// Allowed (all when null).
        /// </summary>
        public void GetObjects(int StartX, int StartY, int StartZ, int EndX, int EndY, int EndZ, FList<BiomeData.SimpleTempObject> Result, HashSet<int> Allowed)
        {
            int N = Information.VoxelsPerAxis;
            // Clamping to [0, VoxelsPerAxis) keeps the chunk and voxel tests below within the
            // block.
            StartX = System.Math.Max(StartX, 0);
            StartY = System.Math.Max(StartY, 0);
            StartZ = System.Math.Max(StartZ, 0);
            EndX = System.Math.Min(EndX, N);
            EndY = System.Math.Min(EndY, N);
            EndZ = System.Math.Min(EndZ, N);
            BiomeData.SimpleTempObject Obj = new BiomeData.SimpleTempObject();
            lock (ChunkDatas)
            {
                foreach (KeyValuePair<int, byte[]> Pair in ChunkDatas)
                {
                    int cx = 0, cy = 0, cz = 0;
                    TerrainChunk.GetChunkStart(Information.ChunkPerBlock, Information.VoxelPerChunk, ref cx, ref cy, ref cz, Pair.Key);
                    int V = Information.VoxelPerChunk;
                    // Skips whole chunks whose box [start, start + V) misses [Start, End) on some
                    // axis.
                    if (cx >= EndX || cy >= EndY || cz >= EndZ || cx + V <= StartX || cy + V <= StartY || cz + V <= StartZ)
                        continue;
                    byte[] Data = Pair.Value;
                    // The array is walked from its end, so results within a chunk come in
                    // descending index order, and chunks come in dictionary order.
                    for (int i = Data.Length - 1; i >= 0; i--)
                    {
                        if (Data[i] == 0)
                            continue;
                        // Reverses GetIndex: index 1105 with V 16 gives offsets (1105 / 256, 69 %
                        // 16, 1105 % 16) = (4, 5, 1) from the chunk start.
                        int x = cx + i / (V * V), y = cy + i / V % V, z = cz + i % V;
                        if (x < StartX || y < StartY || z < StartZ || x >= EndX || y >= EndY || z >= EndZ)
                            continue;
                        // Stored bytes are id + 1, so this turns them back into the 0-based ids
                        // that Allowed is checked against.
                        int Id = Data[i] - 1;
                        if (Allowed != null && !Allowed.Contains(Id))
                            continue;
                        Obj.Id = (byte)Id;
                        Obj.x = (ushort)x;
                        Obj.y = (ushort)y;
                        Obj.z = (ushort)z;
                        // Result is appended to and never cleared here.
                        Result.Add(Obj);
                    }
                }
            }
        }

        public override void Save(BinaryWriter Writer)
        {
            lock (ChunkDatas)
            {
                // Layout is the chunk count, then for each chunk its int id and its raw bytes.
                // BinaryWriter writes a byte array without a length prefix, so Read has to know
                // the size.
                Writer.Write(ChunkDatas.Count);
                foreach (KeyValuePair<int, byte[]> Pair in ChunkDatas)
                {
                    Writer.Write(Pair.Key);
                    Writer.Write(Pair.Value);
                }
            }
        }

        public override void Read(int SaveVersion, BinaryReader Reader)
        {
            lock (ChunkDatas)
            {
                // Existing chunks are discarded first, so Read replaces the data instead of
                // merging it.
                ChunkDatas.Clear();
                int Count = Reader.ReadInt32();
                for (int i = 0; i < Count; i++)
                {
                    int Id = Reader.ReadInt32();
                    ChunkDatas[Id] = Reader.ReadBytes(Information.TotalVoxelsPerChunk);
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            lock (ChunkDatas)
            {
                ChunkDatas.Clear();
            }
        }
    }

    /// <summary>
    /// Per-block decorator octree: a copy of the processor's chunk octree whose open leaves are
    /// the chunks the decorators are shown on.
    /// </summary>
    public class DecoratorData : ICustomTerrainData
    {
        public DecoratorProcessor Processor;
        public OctreeChildsArray<int> NodesArray;

        public void InitOctree(DecoratorProcessor Processor)
        {
            this.Processor = Processor;
            // One level when the processor has no octree yet, otherwise one more than its deepest
            // level.
            int Levels = Processor.NodesArray != null ? Processor.NodesArray.MaxLevel + 1 : 1;
            NodesArray = new OctreeChildsArray<int>(new OctreeNode<int>(0, 0, 0, -1), Levels);
            int C = Information.ChunkPerBlock;
            // Each node from the subdivision gets a chunk id from its start corner, using the
            // GetChunkId formula at chunk scale: chunk (1, 0, 2) with C 4 gets 18.
            NodesArray.Array[0].SubDivise(0, NodesArray, 0, 0, 0, 0, C, (Index, x, y, z, Size) => NodesArray.Array[Index].Data = x * C * C + y * C + z);
        }

        public override void Clear()
        {
            base.Clear();
            // After Clear there is no octree until InitOctree runs again.
            NodesArray = null;
        }
    }
}
