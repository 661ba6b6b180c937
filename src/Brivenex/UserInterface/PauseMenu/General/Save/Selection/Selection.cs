using System.Collections.Generic;
using Brivenex.Data;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Save.Selection
{
    /// <summary>
    /// Scrollable list of the saves that can be overwritten or deleted; the chosen one is shown in
    /// Preview. Items and ScrollList hold the same rows in the same order, indexed by ListIndex.
    /// </summary>
    public class Selection : Interface
    {
        [SerializeField]
        public Save Save = null;

        [SerializeField]
        public Preview.Preview Preview = null;

        [SerializeField]
        public UIScrollList ScrollList = null;
        public int ListIndex = 0;

        public List<Item> Items = new List<Item>();

        [SerializeField]
        public Item SelectionItem = null;

        [SerializeField]
        public UISlider ScrollBar = null;

        /// <summary>
        /// One row per save folder, then the first row is chosen.
        /// </summary>
        public void Populate()
        {
            Data[] dataList = DataManager.GetSavedData();

            for (int i = 0; i < dataList.Length; i++)
            {
                Item item = (Item)GameObject.Instantiate(SelectionItem);
                item.Initialize(this, dataList[i]);
                Items.Add(item);
            }

            ScrollList.ClearList(true);

            for (int i = 0; i < Items.Count; i++)
            {
                ScrollList.AddItem(Items[i].gameObject);
            }

            ListIndex = -1;

            if (Items.Count > 0)
            {
                Select(0);
            }
            else
            {
                Preview.Display(null);
            }
        }

        public override void OnDisable()
        {
            base.OnDisable();
            Clear();
        }

        /// <summary>
        /// Drops the chosen row (its save was deleted) and chooses the one before it, so the preview
        /// never keeps a deleted save.
        /// </summary>
        public void RemoveItem()
        {
            if (Items.Count <= 0)
            {
                return;
            }

            int index = Mathf.Clamp(ListIndex, 0, Items.Count - 1);

            Items.RemoveAt(index);
            ScrollList.RemoveItem(index, true);

            ListIndex = -1;

            if (Items.Count > 0)
            {
                Select(Mathf.Clamp(index - 1, 0, Items.Count - 1));
            }
            else
            {
                Preview.Display(null);
            }
        }

        public override void NavigateUp(bool state)
        {
            if (state && ListIndex > 0)
            {
                Select(ListIndex - 1);
            }
        }

        public override void NavigateDown(bool state)
        {
            if (state && ListIndex < Items.Count - 1)
            {
                Select(ListIndex + 1);
            }
        }

        public void Select(UIListItem listItem)
        {
            Select(listItem.Index);
        }

        private void Select(int listIndex)
        {
            listIndex = Mathf.Clamp(listIndex, 0, Items.Count - 1);

            if (listIndex != ListIndex)
            {
                ListIndex = listIndex;

                ScrollList.SetSelectedItem(ListIndex);

                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Select(ListIndex);
                }
            }

            // The bar runs from 0 at the first row to 1 at the last.
            if (ScrollBar != null)
            {
                ScrollBar.Value = Items.Count > 1 ? ListIndex / (float)(Items.Count - 1) : 0.0f;
            }
        }

        public void Clear()
        {
            ScrollList.ClearList(false);

            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (Items[i] != null)
                {
                    GameObject.Destroy(Items[i].gameObject);
                }
            }

            Items.Clear();
            ListIndex = 0;
        }
    }
}
