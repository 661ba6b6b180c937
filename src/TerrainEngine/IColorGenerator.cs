using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// I color generator.
    /// 
    /// Cette classe sert de base pour l'implementation d'un generateur de couleur pour le terrain.
    /// Elle peut être utilisé pour deux choses : 
    /// 1. Ajouter un contour de couleur aux chunks (type de termrain (VoxelTypes) SIMPLE et AMBIENT). Dans ce cas l'utilisateur devra surcharger la méthode GenerateColor(float vx, float vy, float vz, Vector3 Normal), et ajouter ce script au meme GameObject que le TerrainManager
    /// 
    /// 2. Ajouter des couleurs à certains VoxelTypes (VoxelTypes.OPAQUE, VoxelTypes.SPRITE, VoxelTypes.COLORED).
    /// 
    /// ## Ajouter des couleurs aux VoxelTypes
    /// 
    /// Pour cela, il faut surchager la méthode 
    /// 
    /// Et la fonction suivante : 
    /// <code>
    /// public override bool IsAllowedFace(BlockHelper.BlockFace Face)
    /// {
    /// }
    /// </code>
    /// Elle doit retourner vrai pour chaque Faces sur lesquels l'utilisateur voudra generer des couleurs.
    /// 
    /// 
    /// </summary>
    public abstract class IColorGenerator : MonoBehaviour
    {
        /// <summary>
        /// Looked up against the prefab list by this string, so it must match the entry there
        /// exactly.
        /// </summary>
        public string Name;//name of the color generator. should be the same as the one in the prefab list!
        public BlockHelper.BlockFace[] AllowedFaces;
        public delegate Color GenerateColorDelegate(float vx, float vy, float vz, Vector3 Normal);

        /// <summary>
        /// Init the specified Palette.
        /// </summary>
        public virtual void Init(IVoxelPalette Palette)
        {
        }
        /// <summary>
        /// Determines whether this instance is allowed face the specified Face.
        /// </summary>
        public virtual bool IsAllowedFace(BlockHelper.BlockFace Face)
        {
            // AllowedFaces must be assigned before this runs. An empty array allows no face.
            foreach (BlockHelper.BlockFace QFace in AllowedFaces)
            {
                if (QFace == Face)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Generates the color.
        /// </summary>
        public virtual Color GenerateColor(float vx, float vy, float vz, int Face, Color AmbientColor)
        {
            // Default leaves the ambient colour unchanged, so a generator that only overrides
            // other overloads has no effect here.
            return AmbientColor;
        }
        /// <summary>
        /// Generates the color for AMBIENT lighting. You should use it with ITerrainGeneratorSettings linked.
        /// </summary>
        public virtual Color GenerateColor(float vx, float vy, float vz, Vector3 Normal)
        {
            // White is the neutral factor when the result is multiplied into a colour.
            return Color.white;
        }
        /// <summary>
        /// Generates the color.
        /// </summary>
        public virtual float GenerateColor(float vx, float vy, float vz)
        {
            // Default index value for generators that do not override the scalar overload.
            return 0;
        }
    }
}
