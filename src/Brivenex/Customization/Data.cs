/*
 * Flat serializable summary of one option, copied from either a Clothing piece or a
 * ClothingMaterial, which Container.GetData produces in bulk; Cost becomes Value and Owned is not
 * carried over.
 */
using UnityEngine;

namespace Brivenex.Customization
{
    [System.Serializable]
    public class Data
    {
        [SerializeField]
        public int              Key;
        [SerializeField]
        public string           Name;
        [SerializeField]
        public int              Value;
        [SerializeField]
        public ClothingType     ClothingType;
        /// <summary>
        /// Set from ClothingType as 1 to 6, equal to the enum's value and to Clothing.GetTypeIndex.
        /// </summary>
        [SerializeField]
        public int              Subtype;
        [SerializeField]
        public int              Rank;

        public void Initialize(Clothing clothing)
        {
            Key = clothing.Key;
            Name = clothing.Name;
            Value = clothing.Cost;
            ClothingType = clothing.Type;
            // Must follow the ClothingType assignment, which it reads.
            SetSubtype();
            Rank = clothing.Rank;
        }

        public void Initialize(ClothingMaterial clothingMaterial)
        {
            Key = clothingMaterial.Key;
            Name = clothingMaterial.Name;
            Value = clothingMaterial.Cost;
            ClothingType = clothingMaterial.Type;
            SetSubtype();
            Rank = clothingMaterial.Rank;
        }

        // Set sybtype.
        private void SetSubtype()
        {
            // INVALID matches no case and leaves Subtype as it was, which is 0 on a fresh record.
            switch(ClothingType)
            {
                case ClothingType.HAT:      { Subtype = 1; break; }
                case ClothingType.HEAD:     { Subtype = 2; break; }
                case ClothingType.FACE:     { Subtype = 3; break; }
                case ClothingType.SKIN:     { Subtype = 4; break; }
                case ClothingType.BODY:     { Subtype = 5; break; }
                case ClothingType.BELT:     { Subtype = 6; break; }
            }
        }
    }
}
