/*
 * Seeds each terrain block with ocean fluid data. OnTerrainDataCreate makes sure the block's data
 * holds an AdvancedFastFluidData under DataName, tagged with this generator's UID. OnGenerate then
 * goes through each configured fluid: it looks up the fluid's voxel id in the palette by name,
 * records the fluid's ocean level for the chunk and sets the fluid type on every column of the
 * chunk. Last, it marks the data dirty so the processor picks it up.
 */
using System.Threading;

using UnityEngine;

namespace TerrainEngine
{
    public class AdvancedFastFluidGenerator : IWorldGenerator
    {
        public FastFluidInformationContainer FluidsInformation;

        public AdvancedFastFluidGenerator()
        {
        }
        public override void OnTerrainDataCreate(TerrainDatas Data)
        {
            AdvancedFastFluidData fluidData = Data.GetCustomData<AdvancedFastFluidData>(DataName);
            if (fluidData == null)
            {
                fluidData = new AdvancedFastFluidData();
                Data.RegisterCustomData(DataName, fluidData);
            }
            // The UID is written whether the data was just created or already registered.
            fluidData.UID = UID;
        }
        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            AdvancedFastFluidData data = Block.GetCustomData<AdvancedFastFluidData>(DataName);

            int voxelPerChunk = Block.Information.VoxelPerChunk;
            int blockX = ChunkX * voxelPerChunk;
            int blockZ = ChunkZ * voxelPerChunk;
            byte type;
            for (int i = 0; i < FluidsInformation.Fluids.Length; i++)
            {
                // The resolved id is also stored back into the shared fluid settings. With several
                // fluids, each later fluid overwrites the same columns, so the last fluid's type
                // is the one that stays.
                type = FluidsInformation.Fluids[i].VoxelId = TerrainManager.Instance.Palette.GetVoxelId(FluidsInformation.Fluids[i].VoxelName);
                data.SetOceanLevel(ChunkX, ChunkZ, FluidsInformation.Fluids[i].OceanLevel);
                for (int x = 0; x < data.VoxelPerChunk; x++)
                {
                    for (int z = 0; z < data.VoxelPerChunk; z++)
                    {
                        data.SetOceanType(blockX + x, blockZ + z, type);
                    }
                }
            }
            data.Dirty = true;
            return true;
        }
    }
}
