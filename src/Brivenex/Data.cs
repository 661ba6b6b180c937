/*
 * Holds a voxel ID paired with a texture, in a class Unity can serialize, under the shovel
 * equipment namespace.
 */
using System;
using UnityEngine;

namespace Brivenex
{
    namespace Equipment
    {
        namespace Shovel
        {
            [Serializable]
            public class Data
            {
                [SerializeField]
                public int VoxelID;

                [SerializeField]
                public Texture Texture;
            }
        }
    }
}
