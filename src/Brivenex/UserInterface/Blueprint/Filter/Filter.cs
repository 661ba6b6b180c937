/*
 * Holds the filter list for the blueprint picker. Initialize loads the configured filter items
 * into a scroll list and resets the index to 0. Moving to another index asks the picker's
 * Selection to repopulate for that index and then marks the matching filter item as selected.
 * Clear hands the items back through ListItem.Return.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivenex.Data;
using Brivenex.UserInterface.Item;

namespace Brivenex.UserInterface.Blueprint.Filter
{
    public class Filter : Interface
    {
        [SerializeField]
        public Blueprint Blueprint;
        [SerializeField]
        public SpriteText Label;
        [SerializeField]
        public UIScrollList ScrollList;
        /// <summary>
        /// This is a zero-based position in the scroll list. It is changed only through SetFilter
        /// and Initialize.
        /// </summary>
        [SerializeField]
        public int FilterIndex;
        [SerializeField]
        public ItemMenu.Filter.Items FilterItems_Blueprint;
        [SerializeField]
        public List<ListItem> FilterItems = new List<ListItem>();

        public void Initialize()
        {
            // Clearing first stops a repeated Initialize from adding the configured items a second
            // time.
            Clear();
            FilterIndex = 0;
            Label.Text = Localize(FilterItems_Blueprint.LabelKey);
            Populate(FilterItems_Blueprint.FilterItems);
        }

        private void Populate(ListItem[] items)
        {
            if (items.Length <= 0)
            {
                return;
            }

            for (int i = 0; i < items.Length; i++)
            {
                FilterItems.Add(items[i]);
                ScrollList.AddItem(items[i].gameObject);
            }
        }

        public void SetFilter(int index)
        {
            // Work happens only when the index changes, so requesting the current filter again
            // does not repopulate the selection.
            if(FilterIndex != index)
            {
                FilterIndex = index;
                Blueprint.Selection.Populate(FilterIndex);
                Select();
            }
        }

        public void FilterNext()
        {
            // With 4 entries the largest index is 3. At index 3 this does nothing, and there is no
            // wrap-around to 0.
            if(FilterIndex < ScrollList.Count - 1)
            {
                SetFilter(FilterIndex + 1);
            }
        }

        public void FilterPrevious()
        {
            if(FilterIndex > 0)
            {
                SetFilter(FilterIndex - 1);
            }
        }

        private void Select()
        {
            for (int i = 0; i < FilterItems.Count; i++)
            {
                FilterItems[i].Select(FilterIndex);
            }
            ScrollList.SetSelectedItem(FilterIndex);
        }

        public void Clear()
        {
            if (FilterItems.Count > 0 || ScrollList.Count > 0)
            {
                if (ScrollList != null)
                {
                    // The scroll list is emptied before each item is returned. FilterItems is then
                    // cleared so every item gets Return only once.
                    ScrollList.ClearList(false);
                }

                for (int i = 0; i < FilterItems.Count; i++)
                {
                    FilterItems[i].Return();
                }

                FilterItems.Clear();
            }
        }

        public string Localize(int key)
        {
            string value = string.Empty;
            // A key of 0 or below skips the lookup and gives an empty string.
            if (key > 0)
            {
                value = DataManager.GetText(key);
            }
            return value;
        }
    }

    [System.Serializable]
    public class Items
    {
        [SerializeField]
        public int LabelKey;
        [SerializeField]
        public ListItem[] FilterItems;
    }
}
