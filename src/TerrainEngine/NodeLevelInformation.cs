using System;

namespace TerrainEngine
{
    /// <summary>
    /// Octree levels of a block and the view distance of each: a node of level L is subdivided
    /// while the viewer is closer than DistanceFactor times its size. Level 0 is the whole block,
    /// MaxLevel a single chunk.
    /// </summary>
    [Serializable]
    public class NodeLevelInformation
    {
        public float DistanceFactor = 2f;
        public int MaxLevel;
        [NonSerialized]
        public float[] Distances;

        public NodeLevelInformation()
        {
        }

        /// <summary>
        /// Returns the level count: log2(chunks per axis) + 1.
        /// </summary>
        public int SetMaxLevel(int VoxelsPerAxis, int VoxelPerChunk)
        {
            int Chunks = Math.Max(1, VoxelsPerAxis / Math.Max(1, VoxelPerChunk));
            MaxLevel = 0;
            while ((1 << (MaxLevel + 1)) <= Chunks)
                MaxLevel++;
            return MaxLevel + 1;
        }

        /// <summary>
        /// Distance of each level in voxels. VoxelPerChunk is already in MaxLevel (SetMaxLevel), so
        /// the last level's size is one chunk.
        /// </summary>
        public void GenerateDistancePowers(int VoxelsPerAxis, int VoxelPerChunk)
        {
            Distances = new float[MaxLevel + 1];
            for (int i = 0; i <= MaxLevel; i++)
                Distances[i] = (VoxelsPerAxis >> i) * DistanceFactor;
        }
    }
}
