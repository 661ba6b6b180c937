/*
 * A serializable record that pairs a material's key and data with the Section that renders it.
 * Section is kept out of the XML, so it must be attached again through Initialize.
 */
namespace Brivenex.City.Design
{
    using System;
    using UnityEngine;
    using Brivenex.Items;

    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("SectionData")]
    public class SectionData
    {
		[SerializeField]
		[XmlAttribute("Key")]
		public int Key;

		[SerializeField]
		public Data Material;

        [SerializeField]
        [XmlIgnore]
        public Section Section;

        /// <summary>
        /// Copies the key from the material and sets up the section without drawing it.
        /// </summary>
        public void Initialize(Data data, Section section)
        {
			this.Key = data.Key;
            this.Material = data;

            this.Section = section;
            this.Section.Initialize(this.Material);
        }

		/// <summary>
		/// Uses the Material already stored, for example after XML loading, and draws the mesh at
		/// once.
		/// </summary>
		public void Initialize(Section section)
		{
			this.Section = section;
			this.Section.Initialize(this.Material);
			this.Section.UpdateMesh();
		}
    }
}
