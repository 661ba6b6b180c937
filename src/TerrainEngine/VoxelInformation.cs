using System;

namespace TerrainEngine
{
    /// <summary>
    /// One palette entry: its name, kind and index in the palette.
    /// </summary>
    [Serializable]
    public class VoxelInformation
    {
        public string Name = "";
        public VoxelTypes VoxelType = VoxelTypes.OPAQUE;
        [NonSerialized]
        public int Type;

        public VoxelInformation()
        {
        }

        public virtual void Clear()
        {
        }
    }

    /// <summary>
    /// A material and its instance id, the key that groups submeshes by material.
    /// </summary>
    public class MaterialIdInformation
    {
        public UnityEngine.Material Mat;
        public int InstanceId = -1;
    }
}
