/*
 * A voxel module that looks up the id for VoxelName once in InitPalette, then returns that same id
 * for every biome, ignoring the biome data.
 */
using System;
using System.Xml.Serialization;
using TerrainEngine;

namespace LibNoise
{
    public class SedimentMap : IVoxelModule
    {        
        public String VoxelName;
        public byte VoxelId;

        public SedimentMap()
        {

        }

        public override void InitPalette(IVoxelModule.GetVoxelIdFromName Function)
        {
            VoxelId = Function.Invoke(VoxelName);
        }

        public override byte GetVoxelId(BiomeData Biomes)
        {
            return VoxelId;
        }
    }
}
