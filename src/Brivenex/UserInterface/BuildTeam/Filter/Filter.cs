/*
 * Keeps the build team's filter strip. Initialize rebuilds the entries from the configured
 * FilterItems_BuildTeam set, sets the label and resets the index to 0. Moving to another index
 * asks the build team's Selection to repopulate for that index and passes the index to every
 * entry. The Items class at the end is a serializable pair of a label key and its entries.
 */
using System.Collections.Generic;
using UnityEngine;

using Brivenex.Data;
using Brivenex.Customization;
using Brivenex.UserInterface.Item;

namespace Brivenex.UserInterface.BuildTeam.Filter
{
	public class Filter : Interface
	{
        [SerializeField]
        public BuildTeam BuildTeam;

        [SerializeField]
        public SpriteText Label;
        [SerializeField]
        public UIScrollList ScrollList;

        [SerializeField]
        public int FilterIndex;

        [SerializeField]
        public Brivenex.UserInterface.ItemMenu.Filter.Items FilterItems_BuildTeam;
        [SerializeField]
        public List<ListItem> FilterItems = new List<ListItem>();

        public void Initialize()
        {
            Clear();

            FilterIndex = 0;

            Label.Text = Localize(FilterItems_BuildTeam.LabelKey);

            Populate(FilterItems_BuildTeam.FilterItems);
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
            Debug.Log("SetFilter: " + index);
			// Choosing the current index again does nothing, so the selection is not rebuilt.
			if (FilterIndex != index)
			{
				FilterIndex = index;


                BuildTeam.Selection.Populate(FilterIndex);

				Select();
			}
		}
		public void FilterNext()
		{
			// Steps stop at both ends without wrapping: with 4 entries, FilterNext at index 3 and
			// FilterPrevious at 0 do nothing.
			if (FilterIndex < (ScrollList.Count - 1))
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
        private void Select()
		{
			for (int i = 0; i < FilterItems.Count; i++)
			{
				FilterItems[i].Select(FilterIndex);
			}
		}
		/// <summary>
		/// Entries are handed back through Return before the list is emptied, and this happens only
		/// when something is present.
		/// </summary>
		public void Clear()
		{
			if (FilterItems.Count > 0 || ScrollList.Count > 0)
			{
				if (ScrollList != null)
				{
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
            string text = string.Empty;

            // A key of 0 or below gives an empty string without a DataManager lookup.
            if (key > 0)
            {
                text = DataManager.GetText(key);
            }
            return text;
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
