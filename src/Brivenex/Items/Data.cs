/*
 * Holds the record for one database item, filled from a field dictionary, by index through
 * SetData, or by copying another record. It carries cost, type, influence, resource path, removal
 * and rank values. ObjectType is excluded from XML and marked not to be serialized. GetMaterial
 * loads a Material from the path, but only for surface item types.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Brivenex;
using Brivenex.Utility;

namespace Brivenex.Items
{
    [Serializable]
    [XmlRoot("ItemData")]
    public class Data
    {
        // The unique identifier for the item.
        [SerializeField]
        [XmlAttribute("Key")]
        public int Key = 0;
        [SerializeField]
        public string Name;
        [SerializeField]
        public int Value = 0;
        [SerializeField]
        public Brivenex.Items.ItemType ItemType;
        [SerializeField]
        public int Subtype;
        [SerializeField]
        public InfluenceType InfluenceType;
        [SerializeField]
        public int Influence = 0;
        /// <summary>
        /// Nullable so that null can mean not set; no constructor or SetData fills it.
        /// </summary>
        [DoNotSerialize]
        [XmlIgnore]
        public ObjectType? ObjectType = null;
        [SerializeField]
        public string Path;
        [SerializeField]
        public int Removal = 0;
        [SerializeField]
        public int Rank = 0;

        #region Constructors
        public Data() { }
        /// <summary>
        /// Reads fixed keys; the Cost entry goes into Value and Type into ItemType. A missing key
        /// throws KeyNotFoundException, and non-numeric text or an unknown enum name throws from
        /// int.Parse or Enum.Parse. Rank is not read, so it stays 0.
        /// </summary>
        public Data(Dictionary<string, string> dictionary)
        {
            this.Key = int.Parse(dictionary["Key"]);
            this.Name = dictionary["Name"];
            this.Value = int.Parse(dictionary["Cost"]);
            this.ItemType = (Brivenex.Items.ItemType)System.Enum.Parse(typeof(Brivenex.Items.ItemType), dictionary["Type"].ToString());
            this.Subtype = int.Parse(dictionary["Subtype"]);
            this.InfluenceType = (InfluenceType)System.Enum.Parse(typeof(InfluenceType), dictionary["InfluenceType"].ToString());
            this.Influence = int.Parse(dictionary["Influence"]);
            this.Path = dictionary["Path"];
            this.Removal = int.Parse(dictionary["Removal"]);
        }

        /// <summary>
        /// Copies every field except Rank and ObjectType, which keep their defaults of 0 and null.
        /// </summary>
        public Data(Data data)
        {
            this.Key = data.Key;
            this.Name = data.Name;
            this.Value = data.Value;
            this.ItemType = data.ItemType;
            this.Subtype = data.Subtype;
            this.InfluenceType = data.InfluenceType;
            this.Influence = data.Influence;
            this.Path = data.Path;
            this.Removal = data.Removal;
        }

        #endregion
        #region Functions
        /// <summary>
        /// Index order matches the dictionary constructor, with Rank added at 9: 0 Key, 1 Name, 2
        /// Value, 3 ItemType, 4 Subtype, 5 InfluenceType, 6 Influence, 7 Path, 8 Removal. Any other
        /// index is ignored; bad numbers or enum names throw as in the constructor.
        /// </summary>
        public void SetData(int index, string value)
        {
            switch(index)
            {
                case 0:
                    this.Key = int.Parse(value);
                    break;

                case 1:
                    this.Name = value;
                    break;

                case 2:
                    this.Value = int.Parse(value);
                    break;

                case 3:
                    this.ItemType = (Brivenex.Items.ItemType)System.Enum.Parse(typeof(Brivenex.Items.ItemType), value);
                    break;

                case 4:
                    this.Subtype = int.Parse(value);
                    break;

                case 5:
                    this.InfluenceType = (InfluenceType)System.Enum.Parse(typeof(InfluenceType), value);
                    break;

                case 6:
                    this.Influence = int.Parse(value);
                    break;

                case 7:
                    this.Path = value;
                    break;

                case 8:
                    this.Removal = int.Parse(value);
                    break;
                case 9:
                    this.Rank = int.Parse(value);
                    break;
                default:

                break;
            }
        }
        /// <summary>
        /// Only flooring, walls, roofing and dormers items are treated as materials, with Path used
        /// as a Resources path; any other type returns null without loading.
        /// </summary>
        public Material GetMaterial()
        {
            if (this.ItemType == Brivenex.Items.ItemType.FLOORING || this.ItemType == Brivenex.Items.ItemType.WALLS || this.ItemType == Brivenex.Items.ItemType.ROOFING || this.ItemType == Brivenex.Items.ItemType.DORMERS)
                return Resources.Load(this.Path, typeof(Material)) as Material;
            else
                return null;
        }
        #endregion
    }
}
