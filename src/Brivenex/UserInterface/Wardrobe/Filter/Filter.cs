/*
 * Wardrobe filter bar that fills a scroll list with filter items from a configured set and tracks
 * the chosen index. On each index change it repopulates the wardrobe's selection and tells every
 * item which index is current. Initialize has to run first, since it clears old items, resets the
 * index to 0 and sets the localised label.
 */
using System.Collections.Generic;
using UnityEngine;

using Brivenex.UserInterface.Item;
using Brivenex.UserInterface.ItemMenu.Filter;

using Brivenex.Data;
using DarkTonic.MasterAudio;
using Brivenex.Input;
using Brivenex;

namespace Brivenex.UserInterface.Wardrobe.Filter
{
    public class Filter : Interface
    {
        [SerializeField]
        public Wardrobe Wardrobe;
        [SerializeField]
        public SpriteText Label;
        [SerializeField]
        public UIScrollList ScrollList;
        [SerializeField]
        public int FilterIndex;

        [SerializeField]
        public Brivenex.UserInterface.ItemMenu.Filter.Items FilterItems_Wardrobe;

        
        [SerializeField]
        public List<Brivenex.UserInterface.Item.ListItem> FilterItems = new List<Brivenex.UserInterface.Item.ListItem>();

        public void Initialize()
        {
            Clear();

            FilterIndex = 0;

            Label.Text = Localize(FilterItems_Wardrobe.LabelKey);

            Populate(FilterItems_Wardrobe.FilterItems);
        }

        /// <summary>
        /// An empty array leaves the list empty. Each item is both tracked in FilterItems and added
        /// to the scroll list, so the two keep the same order.
        /// </summary>
        void Populate(ListItem[] items)
        {
            if (items.Length <= 0)
            {
                return;
            }

            for (int index = 0; index < items.Length; index++)
            {
                FilterItems.Add(items[index]);
                ScrollList.AddItem(items[index].gameObject);
            }
        }

        /// <summary>
        /// Repeating the current index does nothing, so the selection is not repopulated without a
        /// change.
        /// </summary>
        public void SetFilter(int index)
        {
            if (FilterIndex != index)
            {
                FilterIndex = index;
                Wardrobe.Selection.Populate(FilterIndex);
                Select();
            }
        }

        /// <summary>
        /// Bounded by the scroll list's count: with 4 items the index stops at 3, and
        /// FilterPrevious stops at 0.
        /// </summary>
        public void FilterNext()
        {
            if (FilterIndex < ScrollList.Count - 1)
            {
                SetFilter(FilterIndex + 1);
            }
        }

        public void FilterPrevious()
        {
            if (FilterIndex > 0)
            {
                SetFilter(FilterIndex - 1);
            }
        }

        void Select()
        {
            for (int index = 0; index < FilterItems.Count; index++)
            {
                FilterItems[index].Select(FilterIndex);
            }
        }

        /// <summary>
        /// Each tracked item is handed back through Return before the tracking list is emptied.
        /// </summary>
        public void Clear()
        {
            if (FilterItems.Count > 0 || ScrollList.Count > 0)
            {
                if (ScrollList != null)
                {
                    this.ScrollList.ClearList(false);
                }

                for (int index = 0; index < FilterItems.Count; index++)
                {
                    FilterItems[index].Return();
                }
                FilterItems.Clear();
            }
        }

        /// <summary>
        /// Keys of 0 or less give an empty string without a lookup.
        /// </summary>
        public string Localize( int key )
        {
            string text = string.Empty;

            if (key > 0)
            {
                text = DataManager.GetText(key);
            }

            return text;
        }
    }

    /// <summary>
    /// Serializable pair of a label localisation key and the filter items shown under that label.
    /// </summary>
    [System.Serializable]
    public class Items
    {
        [SerializeField]
        public int LabelKey;
        [SerializeField]
        public ListItem[] FilterItems;
    }
}
