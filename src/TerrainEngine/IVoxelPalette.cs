using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// IVoxel palette.
    /// 
    /// The voxel palette is an object who contains all voxel datas or in other words, informations about blocks.
    /// 
    /// Add it to a scene, and all prefabs will use it. You can have more than one voxel palette but in this case, garanteed your voxel palette Name variable is different. 
    /// 
    /// To start, you will have to add a voxel palette and then create your voxel data class. 
    /// 
    /// ## Creating your own IVoxelData quickly
    /// 
    /// An IVoxelData class cannot be serialized as it is an external class. To do this, you will have to wrap your voxel informations in a class. You can do this by following these instructions : 
    /// 
    /// 1. Creating you Palette class
    /// 
    /// Name it the way you want will, but at least you could name it 'VoxelPaletteManager'.
    /// 
    /// Paste the following code into your new class (after you named it) : 
    /// 
    /// <code>
    /// using UnityEngine;
    /// using System.Collections;
    /// using TerrainEngine;
    /// 
    /// public class VoxelPaletteManager : IVoxelPalette
    /// {
    ///     public override T GetVoxelData<T> (byte Type)
    ///     {
    ///         if (Type >= Voxels.Length)
    ///             return null;
    ///         return Voxels [Type] as T;
    ///     }
    /// 
    ///     public override int GetDataCount()
    ///     {
    ///         return Voxels.Length;
    ///     }
    /// }
    /// </code>
    /// 
    /// 2. Creating you voxel data class
    /// 
    /// Name it the way you want will, but at least you could name it 'MyVoxelData'.
    /// 
    /// Use the following code, by changing the closing variable by your variables you need.
    /// <code>
    /// using TerrainEngine;
    /// using System;
    /// 
    /// [System.Serializable]
    /// public class MyVoxelData : VoxelInformation
    /// {
    ///     public float RandomSpriteSize;//one of your additional variable
    /// }
    /// </code>
    /// 
    /// 3. Adding the voxels informations
    /// 
    /// And then paste the following code into the Voxel palette (in VoxelPaletteManager in the example)
    /// 
    /// <code>
    /// public MyVoxelData[] Voxels;
    /// </code>
    /// 
    /// You can then modify all the values by going in your Scene at the end, in the VoxelPaletteManager section. You can then use your variables in your Visual Scripts (All the prefabs are using your palette when directly downloaded from internet)
    /// </summary>
    public abstract class IVoxelPalette : MonoBehaviour
    {
        public string Name;//name of the voxel script. should be the same as the one in the prefab list!
        /// <summary>
        /// Not serialized, so it is empty after loading. GetVoxels must run before GetType reads
        /// it.
        /// </summary>
        [System.NonSerialized] public VoxelInformation[] GenericPalette;

        /// <summary>
        /// Gets the voxel data.
        /// </summary>
        /// <returns>The voxel data.</returns>
        /// <param name="Type">Type of the block to get.</param>
        public abstract T GetVoxelData<T>(byte Type) where T : VoxelInformation;

        /// <summary>
        /// Gets the number of voxel data.
        /// </summary>
        /// <returns>The voxel data count.</returns>
        public abstract int GetDataCount();

        /// <summary>
        /// -1 means not yet computed.
        /// </summary>
        private int dataCount = -1;
        /// <summary>
        /// Gets the voxel data count.
        /// </summary>
        /// <returns>The voxel data count.</returns>
        public int DataCount
        {
            get
            {
                // Cached after the first read. Later changes to the data count are not seen
                // through DataCount, while GetDataCount and GetVoxels query it again.
                if (dataCount == -1)
                    dataCount = GetDataCount();
                return dataCount;
            }
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        public virtual void Init()
        {

        }
        /// <summary>
        /// Gets the voxel data.
        /// </summary>
        /// <returns>The voxel data.</returns>
        /// <param name="Name">Voxel Name.</param>
        public virtual T GetVoxelData<T>(string Name) where T : VoxelInformation
        {
            // Returns the first voxel whose Name matches, or null when none does.
            for (int i = 0; i < GetDataCount(); i++)
            {
                if (GetVoxelData<VoxelInformation>((byte)i).Name == Name)
                    return (GetVoxelData<VoxelInformation>((byte)i) as T);
            }
            return null;
        }
        /// <summary>
        /// Gets the voxel identifier from its name
        /// </summary>
        /// <returns>The voxel identifier.</returns>
        /// <param name="Name">Name.</param>
        public virtual byte GetVoxelId(string Name)
        {
            // Returns 0 both when nothing matches and when id 0 matches, so callers cannot tell
            // the two apart.
            for (int i = 0; i < GetDataCount(); i++)
            {
                if (GetVoxelData<VoxelInformation>((byte)i).Name == Name)
                    return (byte)i;
            }
            return 0;
        }
        /// <summary>
        /// Gets the first id of a voxel by its type
        /// </summary>
        /// <returns>The voxel type.</returns>
        /// <param name="Type">Type.</param>
        public virtual byte GetVoxelType(VoxelTypes Type)
        {
            // Returns the lowest id with that type. It returns 0 if no id has it, the same as a
            // match at id 0.
            for (int i = 0; i < DataCount; i++)
            {
                if (GetType((byte)i) == Type)
                    return (byte)i;
            }
            return 0;
        }
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <returns>The type.</returns>
        /// <param name="Type">Type.</param>
        public virtual VoxelTypes GetType(byte Type)
        {
            // Ids at or past the palette length are treated as OPAQUE, not rejected.
            if (Type >= GenericPalette.Length)
                return VoxelTypes.OPAQUE;
            return GenericPalette[Type].VoxelType;
        }
        /// <summary>
        /// Gets the local material (the material used for blocks)
        /// </summary>
        /// <returns>The local material.</returns>
        /// <param name="Mat">Mat.</param>
        public virtual Material GetLocalMaterial(Material Mat)
        {
            return Mat;
        }
        /// <summary>
        /// Gets the voxels datas as VoxelInformation array
        /// This is the server palette.
        /// </summary>
        /// <returns>The voxels.</returns>
        public virtual VoxelInformation[] GetVoxels()
        {
            // Rebuilt only when missing or when its length no longer equals GetDataCount. A
            // same-length change in the data is not picked up.
            if (GenericPalette == null || GenericPalette.Length != GetDataCount())
            {
                GenericPalette = new VoxelInformation[GetDataCount()];
                for (int i = 0; i < GenericPalette.Length; i++)
                {
                    var Prefab = GetVoxelData<VoxelInformation>((byte)i);
                    // Fresh objects holding only Name and VoxelType. Other fields of the derived
                    // voxel data are not carried into this array.
                    var New = new VoxelInformation();
                    New.Name = Prefab.Name;
                    New.VoxelType = Prefab.VoxelType;
                    GenericPalette[i] = New;
                }
            }
            return GenericPalette;
        }

        /// <summary>
        /// Determines whether the specified voxel is block or not
        /// </summary>
        /// <returns><c>true</c> if this instance is block the specified Type VoxelType; otherwise, <c>false</c>.</returns>
        /// <param name="Type">Type.</param>
        /// <param name="VoxelType">Voxel type.</param>
        public virtual bool IsBlock(byte Type, VoxelTypes VoxelType)
        {
            return GetVoxelData<VoxelInformation>(Type).VoxelType == VoxelType;
        }
        public virtual bool IsBlock(byte Type, VoxelTypes[] VoxelType)
        {
            // True if the voxel matches any listed type. An empty array gives false.
            foreach (var V in VoxelType)
            {
                if (IsBlock(Type, V))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Default returns (0,0) for every vertex.
        /// </summary>
        public virtual Vector2 GetUv(int Type, int Face, int Vertex)
        {
            return new Vector2();
        }
    }
}
