/*
 * Serializable settings for each fluid: a mesh builder, the palette voxel name, and the ocean
 * level the generator records per chunk. VoxelId is hidden in the inspector and filled in from the
 * name during generation; the container holds the list.
 */
using System;

using UnityEngine;

namespace TerrainEngine
{
    [Serializable]
    public class FastFluidInformation
    {
        public IFluidMeshBuilder Builder = new IFluidMeshBuilder();

        [HideInInspector]
        public byte VoxelId;

        public string VoxelName = "Water";
        public float OceanLevel = 50f;

        public FastFluidInformation()
        {
        }
    }

    [Serializable]
    public class FastFluidInformationContainer
    {
        public FastFluidInformation[] Fluids;

        public FastFluidInformationContainer()
        {
        }
    }
}
