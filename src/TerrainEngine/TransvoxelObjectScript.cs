/*
 * Sets up one standalone terrain block at the origin. Start fills the terrain information first,
 * then derives the transvoxel sizes and octree from it. It then creates the container, builder,
 * block and volume data, registers the block as its own centre neighbour, and relocates its
 * chunks.
 */
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
    public class TransvoxelObjectScript
    {
        public TerrainInformation Information;
        public TransvoxelInformation TransvoxelInfo;
        public TerrainContainer Container;

        public TransvoxelBlock Block;
        public TypeVolumeTerrainData Data;
        public LibNoise.IModule Generator;
        public TerrainBlockBuilder Builder;

        public void Start()
        {
            // init info
            if (TransvoxelInfo == null)
            {
                // Created only when none is assigned, so an existing instance is reused.
                TransvoxelInfo = new TransvoxelInformation();
            }
            Information.Init();
            
            // Must follow Information.Init, since it reads the chunk sizes; BuildOctree defaults
            // to true here.
            TransvoxelInfo.Init(Information.VoxelPerChunk, Information.ChunkPerBlock);

            Container = new TerrainContainer(TerrainManager.Instance, Information);
            Builder = new TerrainBlockBuilder(Container, Information);

            // Receives TransvoxelInfo, so it comes after that info is initialised.
            Block = new TransvoxelBlock(Information, TransvoxelInfo);
            Data = new TypeVolumeTerrainData();
            Data.Init(Information, VectorI3.zero);
           
            // from terrain block init
            Block.Init(Information, VectorI3.zero, 0);

            // neighbor block
            Block[1, 1, 1] = Block;

            // do everything for us
            Block.RelocateChunks();
        }
    }
}
