using System;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Information about the transvoxel format
    /// </summary>
    [Serializable]
    public class TransvoxelInformation : IPoolable
    {
        [HideInInspector]
        /// <summary>
        /// The count of voxel per chunk
        /// </summary>
        public int VoxelPerChunk;

        [HideInInspector]
        /// <summary>
        /// The count of chunk per block
        /// ex: 2 -> 2x2x2 chunks per block
        /// </summary>
        public int ChunkPerBlock;

        [HideInInspector]
        /// <summary>
        /// The count of voxel per axis
        /// </summary>
        public int VoxelsPerAxis;

        [HideInInspector]
        /// <summary>
        /// The length of an axis of a voxel array for normal ( default mesh creation )
        /// </summary>
        public int voxelLenghtNormal;

        [HideInInspector]
        /// <summary>
        /// The length of an axis of a voxel array for lod (also one side )
        /// </summary>
        public int vlenghtlod;

        [HideInInspector]
        /// <summary>
        /// The total voxel count of a normal mesh
        /// </summary>
        public int voxelCount;

        [HideInInspector]
        /// <summary>
        /// the voxel count in one side of a lod array
        /// </summary>
        public int vcountlod;

        [HideInInspector]
        /// <summary>
        /// the voxel count of all the side in a lod array
        /// </summary>
        public int voxelCountLodAll;

        [HideInInspector]
        /// <summary>
        /// the length of an axis of a surface (only borders) voxel array
        /// </summary>
        public int voxelLengthSurface;

        [HideInInspector]
        /// <summary>
        /// the voxel count of a surface ( only borders) voxel array
        /// </summary>
        public int voxelCountSurface;

        /// <summary>
        /// The voxels used to iterate the normal array
        /// Use voxelcount to know how many
        /// </summary>
        public VectorI3[][] toIterate;

        /// <summary>
        /// The voxels used to iterate the lod array
        /// Use voxel lod to know how many
        /// </summary>
        public VectorI3[][] toIterateLOD;

        [HideInInspector]
        /// <summary>
        /// The minimum lod level of this information
        /// </summary>
        public int MinimumLodLevel;

        [HideInInspector]
        /// <summary>
        /// The max lod level of this information
        /// </summary>
        public int MaxLodLevel;


        /// <summary>
        /// The node level infos
        /// Contains information about lod levels and distances
        /// </summary>
        public NodeLevelInformation NodeLevels;

        /// <summary>
        /// Array of chunk nodes
        /// Every leaf node in the lowest level is set to its node index
        /// </summary>
        [NonSerialized]
        public int[] ChunkNodes;

        /// <summary>
        /// Array of block nodes
        /// </summary>
        [NonSerialized]
        public OctreeChildsArray<int> NodesArray;

        /// <summary>
        /// Init the octree
        /// </summary>
        public void InitOctree()
        {
            // NodeLevels may already hold serialized settings, so it is created only when absent.
            if (NodeLevels == null)
                NodeLevels = new NodeLevelInformation();
            // The returned level count sizes the octree array, so this must run before NodesArray
            // is created.
            int levelcount = NodeLevels.SetMaxLevel(VoxelsPerAxis, VoxelPerChunk);

            NodeLevels.GenerateDistancePowers(VoxelsPerAxis, VoxelPerChunk);

            // One slot per chunk, allocated before subdividing because the callback writes into
            // it. Example: ChunkPerBlock 4 gives 64 slots.
            ChunkNodes = new int[ChunkPerBlock * ChunkPerBlock * ChunkPerBlock];
            NodesArray = new OctreeChildsArray<int>(new OctreeNode<int>(0, 0, 0, -1), levelcount);

            // Subdivide from the root over the whole block; OnNodeSubDivise fills each node's Data
            // and the leaf entries of ChunkNodes.
            NodesArray.Array[0].SubDivise(0 ,NodesArray, 0, 0, 0, 0, ChunkPerBlock,OnNodeSubDivise);

            Debug.Log("Node array Lenght:" + NodesArray.Array.Length);
        }

        /// <summary>
        /// When we subdivide a node, store its chunk id,
        /// and when we are at the max level store the node index of the chunk
        /// </summary>
        public void OnNodeSubDivise(int NodeIndex,int x,int y,int z,int Size)
        {
            // Flattened chunk index in the range 0 to ChunkPerBlock^3 - 1. Example: ChunkPerBlock
            // 4 at (1,2,3) gives 16 + 8 + 3 = 27.
            int chunkId = x * ChunkPerBlock * ChunkPerBlock + y * ChunkPerBlock + z;
            NodesArray.Array[NodeIndex].Data = chunkId;

            // Only nodes at the deepest level map to a chunk slot.
            if (NodesArray.Array[NodeIndex].m_level == NodesArray.MaxLevel)
            {

                // Zero counts as unset. A second leaf on the same chunk id is logged but still
                // overwrites the slot.
                if (ChunkNodes[chunkId] != 0)
                {
                    Debug.LogError(chunkId + ",Already set:" + ChunkNodes[chunkId] + ",New:"
                        +NodeIndex);
                }

                ChunkNodes[chunkId] = NodeIndex;

            }
        }

        /// <summary>
        /// Init the data
        /// </summary>
        /// <param name="VoxelPerChunk"></param>
        /// <param name="ChunkPerBlock"></param>
        public void Init(int VoxelPerChunk, int ChunkPerBlock,bool BuildOctree = true)
        {
            // The early return happens only when the sizes are unchanged and no octree is
            // requested. With BuildOctree false and new sizes, the fields below are recomputed but
            // the octree is left as it was.
            if (this.VoxelPerChunk == VoxelPerChunk && this.ChunkPerBlock == ChunkPerBlock && BuildOctree == false)
            {
                return;
            }
            this.VoxelPerChunk = VoxelPerChunk;
            this.ChunkPerBlock = ChunkPerBlock;

            // Example: 16 voxels per chunk and 4 chunks per block give 64 voxels per axis.
            VoxelsPerAxis = VoxelPerChunk * ChunkPerBlock;
            // With 16 voxels per chunk: normal length 19 (6859 voxels), lod length 34, one lod
            // side 1156, all six sides 6936, surface length 17 (4913 voxels).
            voxelLenghtNormal = VoxelPerChunk + 3;
            vlenghtlod = (VoxelPerChunk + 1) * 2;
            vcountlod = vlenghtlod * vlenghtlod;
            voxelCountLodAll = 6 * vcountlod;

            voxelLengthSurface = VoxelPerChunk + 1;
            voxelCount = voxelLenghtNormal * voxelLenghtNormal * voxelLenghtNormal;
            voxelCountSurface = voxelLengthSurface * voxelLengthSurface * voxelLengthSurface;

            // init voxel to iterate

            // first the regular iteration ( 2 voxels on each side )
            toIterate = new VectorI3[][] {
            new VectorI3[]{new VectorI3(0,0,0) , new VectorI3( 1,vlenghtlod,vlenghtlod)},
            new VectorI3[]{new VectorI3(vlenghtlod-2,0,0) , new VectorI3( vlenghtlod-1,vlenghtlod,vlenghtlod)},

            new VectorI3[]{new VectorI3(0,0,0) , new VectorI3( vlenghtlod,1,vlenghtlod)},
            new VectorI3[]{new VectorI3(0,vlenghtlod-2,0) , new VectorI3( vlenghtlod,vlenghtlod-1,vlenghtlod)},

            new VectorI3[]{new VectorI3(0,0,0) , new VectorI3( vlenghtlod,vlenghtlod,1)},
            new VectorI3[]{new VectorI3(0,0,vlenghtlod-2) , new VectorI3(vlenghtlod,vlenghtlod,vlenghtlod-1)},

            };

            // In the lod ranges the other two axes stop at vhalf rather than vlenghtlod. Example:
            // 16 voxels per chunk gives vhalf 32 and vend 33.
            int vhalf = vlenghtlod - 2;
            int vend = vlenghtlod - 1;

            // and next the lod
            toIterateLOD = new VectorI3[][] {
            new VectorI3[]{new VectorI3(0,0,0) , new VectorI3( 1,vhalf,vhalf)},
            new VectorI3[]{new VectorI3(vhalf,0,0) , new VectorI3( vend,vhalf,vhalf)},

            new VectorI3[]{new VectorI3(0,0,0) , new VectorI3( vhalf,1,vhalf)},
            new VectorI3[]{new VectorI3(0,vhalf,0) , new VectorI3( vhalf,vend,vhalf)},

            new VectorI3[]{new VectorI3(0,0,0) , new VectorI3( vhalf,vhalf,1)},
            new VectorI3[]{new VectorI3(0,0,vhalf) , new VectorI3(vhalf,vhalf,vend)},

            };

            if (BuildOctree)
            {
                InitOctree();
            }


        }



        /// <summary>
        /// Clear the data
        /// </summary>
        public override void Clear()
        {
        }
    }
}
