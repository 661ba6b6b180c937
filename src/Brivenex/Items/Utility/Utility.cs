/*
 * An edit-mode helper for an item prefab. When Execute is ticked and the component is enabled, it
 * assigns the Item's Key by matching the GameObject name against the linked EditorUtility
 * database. It then points every child ItemCollider at that Item.
 */
using System;

using UnityEngine;

namespace Brivenex.Items.Utility
{
    [ExecuteInEditMode]
    public class Utility : MonoBehaviour
    {
        [SerializeField]
        private EditorUtility m_EditorUtility;
        [SerializeField]
        private bool m_Execute;
        [DoNotSerialize]
        public EditorUtility EditorUtility
        {
            get { return m_EditorUtility; }
            private set { m_EditorUtility = value; }
        }
        [DoNotSerialize]
        public bool Execute
        {
            get { return m_Execute; }
            private set { m_Execute = value; }
        }
        #region Unity Member-Functions

        private void OnEnable()
        {
            if (this.Execute)
            {
                this.Execute = false;
                this.Action();
                this.GetColliders();
            }
        }

        #endregion
        #region Functions
        
        /// <summary>
        /// A -1 key is written to the item before being logged, so an unmatched name leaves the
        /// item with Key -1.
        /// </summary>
        public void Action()
        {
            Brivenex.Items.Item item = gameObject.GetComponent(typeof(Brivenex.Items.Item)) as Brivenex.Items.Item;

            if (item != null)
            {
                item.Key = this.EditorUtility.GetKey(gameObject.name);
            }
            if (item != null && item.Key == -1)
            {
                Debug.Log("<color=red>Key Not Found</color>: " + gameObject.name);
            }
        }

        /// <summary>
        /// Passing true includes inactive children, so disabled colliders also get their Parent
        /// set; Parent is null when the object has no Item component.
        /// </summary>
        public void GetColliders()
        {
            ItemCollider[] list = gameObject.GetComponentsInChildren<ItemCollider>(true);

            for (int i = 0; i < list.Length; i++)
            {
                list[i].Parent = (gameObject.GetComponent(typeof(Item)) as Item);
            }
        }

        #endregion
    }
}
