/*
 * Represents one wearable piece on a character: a component that carries its metadata (name, key,
 * cost, type, rank) and the renderers it paints. Container gathers these from its holder objects,
 * renumbers Key by position, and calls ApplySkin and SetMaterial to push skin and face materials
 * onto them. Data copies the metadata into plain records.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.Customization
{
    [System.Serializable]
    public class Clothing : MonoBehaviour
    {
        // Variables.
        [SerializeField]
        private string              m_DisplayName;
        [SerializeField]
        private int                 m_Key;
        [SerializeField]
        private int                 m_Cost;
        [SerializeField]
        private ClothingType        m_Type;
        [SerializeField]
        private int                 m_Rank;

        [SerializeField]
        private SkinnedMeshRenderer m_SkinnedMeshRenderer;  // Clothes other than body.
        /// <summary>
        /// ApplySkin gives each renderer here the same skin material.
        /// </summary>
        [SerializeField]
        private SkinnedMeshRenderer[] m_SkinRenderer;       // Body renderers.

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

        public int Rank
        {
            get { return m_Rank; }
            set { m_Rank = value; }
        }

        public SkinnedMeshRenderer SkinnedMeshRenderer
        {
            get { return m_SkinnedMeshRenderer; }
            set { m_SkinnedMeshRenderer = value; }
        }
        
        public SkinnedMeshRenderer[] SkinRenderer
        {
            get { return m_SkinRenderer; }
            set { m_SkinRenderer = value; }
        }

        /// <summary>
        /// Apply a skin material to all parts which have to use skin
        /// </summary>
        /// <param name="material">The material which contain skin color</param>
        public void ApplySkin(Material material)
        {
            // Expects the array to be set; a piece with no skin parts should hold an empty array,
            // so this loop does nothing.
            for (int i=0; i<SkinRenderer.Length; i++)
                SkinRenderer[i].material = material;
        }

        /// <summary>
        /// Assign the material.
        /// Note that the number of surfaces in the mesh must the same with the array length,
        /// so we have to build a new material array and pass the other materials along.
        /// </summary>
        public void SetMaterial (int index, Material material)
        {
            // Expects exactly three material slots and reads slots 0 to 2, so a mesh with fewer
            // slots makes the reads throw. Index 0 or 1 replaces that slot; any other value,
            // negatives included, replaces slot 2. For example, index 1 yields {old slot 0, new
            // material, old slot 2}.
            if (SkinnedMeshRenderer != null)
            {
                List<Material> materialList = new List<Material>();

                if (index == 0)
                {
                    materialList.Add(material);
                    materialList.Add(SkinnedMeshRenderer.materials[1]);
                    materialList.Add(SkinnedMeshRenderer.materials[2]);
                }
                else if (index == 1)
                {
                    materialList.Add(SkinnedMeshRenderer.materials[0]);
                    materialList.Add(material);
                    materialList.Add(SkinnedMeshRenderer.materials[2]);
                }
                else
                {
                    materialList.Add(SkinnedMeshRenderer.materials[0]);
                    materialList.Add(SkinnedMeshRenderer.materials[1]);
                    materialList.Add(material);
                }

                // The rebuilt three-entry array replaces the renderer's whole material list in one
                // assignment.
                SkinnedMeshRenderer.materials = materialList.ToArray();
            }
        }

        // Get the type index.
        public int GetTypeIndex()
        {
            // Returns 1 to 6, equal to the enum's own values and to Data.Subtype; INVALID or any
            // undefined value gives 0.
            switch(Type)
            {
                case ClothingType.HAT:      { return 1; }
                case ClothingType.HEAD:     { return 2; }
                case ClothingType.FACE:     { return 3; }
                case ClothingType.SKIN:     { return 4; }
                case ClothingType.BODY:     { return 5; }
                case ClothingType.BELT:     { return 6; }
            }

            return 0;
        }
    }
}
