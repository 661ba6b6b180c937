/*
 * Runs the pause menu's tab strip. Initialize rebuilds the strip from the configured tab items and
 * opens the tab named by the user interface's reference index, or the first tab when that index is
 * out of range. Changing tabs tells the pause menu which page to show and passes the open index to
 * every tab item.
 */
namespace Brivenex.UserInterface.PauseMenu.MenuSelection.Filter
{
    using System.Collections.Generic;

    using UnityEngine;

    using Brivenex.UserInterface.Item;

    public class Filter : Interface
    {
        [SerializeField]    public PauseMenu PauseMenu;

        [SerializeField]    public UIScrollList ScrollList;
        /// <summary>
        /// Index of the open tab. SetFilter acts only when asked for a different one.
        /// </summary>
        [SerializeField]    public int FilterIndex;

        [SerializeField]    public ListItem[] FilterItems_Menu;
        [SerializeField]    public List<ListItem> FilterItems = new List<ListItem>();

        public Filter() : base() { }
        
        public void Initialize()
        {
            Clear();

            // No tab is current yet, so the first SetFilter below always switches the page.
            FilterIndex = FilterItems_Menu.Length > 0 ? -1 : 0;

            Populate(FilterItems_Menu);

            if (UserInterface.Instance.ReferenceIndex >= 0 && UserInterface.Instance.ReferenceIndex < FilterItems.Count)
            {
                SetFilter(UserInterface.Instance.ReferenceIndex);
            }
            else
            {
                SetFilter(0);
            }
        }

        /// <summary>
        /// Adds each tab item to FilterItems and to the scroll list in the same order, so list
        /// positions and FilterIndex line up.
        /// </summary>
        private void Populate(ListItem[] items)
        {
            if (items.Length <= 0) { return; }

            for (int i = 0; i < items.Length; i++)
            {
                FilterItems.Add(items[i]);
                ScrollList.AddItem(items[i].gameObject);
            }
        }



        //Update
        public void SetFilter(int index)
        {
            if (FilterIndex != index)
            {
                //cache index
                FilterIndex = index;
                
                PauseMenu.SetMenu(FilterIndex);

                Select();
            }
        }

        /// <summary>
        /// Next and previous stop at the ends of the scroll list instead of wrapping.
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



        //Graphics
        private void Select()
        {
            // Every tab item gets the open index first, then the scroll list and the one-argument
            // Select overload are pointed at the open tab.
            for (int i = 0; i < FilterItems.Count; i++)
            {
                FilterItems[i].Select(FilterIndex);
            }

            ScrollList.SetSelectedItem(FilterIndex);
            Select(FilterItems[FilterIndex]);
        }

        //Clear
        public void Clear()
        {
            // Returns each tab item rather than destroying it, then empties the list. When nothing
            // is present, it does nothing.
            if (FilterItems.Count > 0 || ScrollList.Count > 0)
            {
                if (ScrollList != null) { ScrollList.ClearList(false); }

                for (int i = 0; i < FilterItems.Count; i++)
                {
                    FilterItems[i].Return();
                }

                FilterItems.Clear();
            }
        }

        public string Localize(int key)
        {
            string localized = string.Empty;
            // Keys of zero or below are not looked up and give an empty string.
            if (key > 0) { localized = Data.DataManager.GetText(key); }

            return localized;
        }
    }
}
