/*
 * An edit-mode tool that loads the item XML database from Resources into a Key-to-Data dictionary
 * and answers key lookups by name. Ticking Execute in the inspector triggers one load the next
 * time the component is enabled. The flag is cleared first so the load does not repeat. Utility
 * components call GetKey on an instance of this class, so its Items must be populated before they
 * run.
 */
using System;

using UnityEngine;
using System.Collections.Generic;
using System.Xml;

namespace Brivenex.Items.Utility
{
    [ExecuteInEditMode]
    public class EditorUtility : MonoBehaviour
    {
        [SerializeField]
        private bool m_Execute;
        private Dictionary<int, Data> m_Items = new Dictionary<int, Data>();
        [DoNotSerialize]
        public bool Execute
        {
            get { return m_Execute; }
            private set { m_Execute = value; }
        }
        public Dictionary<int,Data> Items
        {
            get { return m_Items; }
            set { m_Items = value; }
        }
        #region Unity Member-Functions

        /// <summary>
        /// The dictionary is cleared before repopulating, so a reload replaces earlier entries
        /// instead of merging with them.
        /// </summary>
        private void OnEnable()
        {
            if (this.Execute)
            {
                this.Execute = false;
                this.Items.Clear();
                this.PopulateItemData();
            }
        }

        #endregion
        #region Functions

        /// <summary>
        /// Returns the key of the first item whose Path contains name as a case-sensitive
        /// substring, or -1 when none does. When several match, dictionary order decides; for
        /// example, name "Bench" matches both "Props/Bench" and "Props/BenchLong".
        /// </summary>
        public int GetKey(string name)
        {
            foreach (KeyValuePair<int,Data> pair in this.Items)
            {
                if (pair.Value.Path.Contains(name))
                    return pair.Key;
            }
            return -1;
        }
        /// <summary>
        /// Number of Item elements read in the last load, duplicates included, so it can exceed
        /// Items.Count.
        /// </summary>
        public int Contents = 0;
        public void PopulateItemData()
        {
            TextAsset TextAsset = Resources.Load("Database/ItemDatabase", typeof(TextAsset)) as TextAsset;

            if (TextAsset == null)
            {
                Debug.LogError("XML Database: <color=yellow><b>ItemDatabase</b></color> - Not Found");
                return;
            }

            XmlDocument xmlDocument = new XmlDocument();
            // A null resolver stops the XmlDocument from fetching external DTDs or entities while
            // parsing.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(TextAsset.text);

            XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");

            Contents = 0;
            foreach (XmlNode node in xmlNodeList)
            {
                XmlNodeList nodeList = node.ChildNodes;
                Data dictionary = new Data();

                // Child element names select the SetData index. Unknown elements are skipped, and
                // Rank is never read here, so it stays 0. An item with no Key element gets Key 0.
                foreach (XmlNode childNode in nodeList)
                {
                    switch (childNode.Name)
                    {
                        case "Key":
                            dictionary.SetData(0, childNode.InnerText);
                            break;

                        case "Name":
                            dictionary.SetData(1, childNode.InnerText);
                            break;

                        case "Cost":
                            dictionary.SetData(2, childNode.InnerText);
                            break;

                        case "Type":
                            dictionary.SetData(3, childNode.InnerText);
                            break;

                        case "Subtype":
                            dictionary.SetData(4, childNode.InnerText);
                            break;

                        case "InfluenceType":
                            dictionary.SetData(5, childNode.InnerText);
                            break;

                        case "Influence":
                            dictionary.SetData(6, childNode.InnerText);
                            break;

                        case "Path":
                            dictionary.SetData(7, childNode.InnerText);
                            break;

                        case "Removal":
                            dictionary.SetData(8, childNode.InnerText);
                            break;
                    }
                }
                Contents++;
                // On a duplicate Key the first entry is kept and the later one is only logged.
                if (this.Items.ContainsKey(dictionary.Key))
                {
                    Debug.Log("<color=red>Items.ContainsKey</color>: " + dictionary.Name);
                    continue;
                }

                this.Items.Add(dictionary.Key, dictionary);
            }
        }
        #endregion
    }
}
