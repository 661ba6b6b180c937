/*
 * Holds a material-only option, a face or skin colour, that Container keeps in inspector-edited
 * lists and paints onto existing pieces rather than showing as its own object. It has the same
 * metadata as Clothing plus an Owned flag.
 */
using UnityEngine;

namespace Brivenex.Customization
{
    [System.Serializable]
    public class ClothingMaterial
    {
        // Variables.
        [SerializeField]
        private string          m_DisplayName;
        [SerializeField]
        private int             m_Key;
        [SerializeField]
        private int             m_Cost;
        [SerializeField]
        private ClothingType    m_Type;
        [SerializeField]
        private bool            m_Owned;
        [SerializeField]
        private int             m_Rank;

        /// <summary>
        /// Container hands this to Clothing.ApplySkin or Clothing.SetMaterial.
        /// </summary>
        [SerializeField]
        private Material        m_Material;

        // Accessors.
        public string Name
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        public int Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }

        public int Cost
        {
            get { return m_Cost; }
            set { m_Cost = value; }
        }

        public ClothingType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public bool Owned
        {
            get { return m_Owned; }
            set { m_Owned = value; }
        }

        public int Rank
        {
            get { return m_Rank; }
            set { m_Rank = value; }
        }

        public Material Material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }
    }
}
