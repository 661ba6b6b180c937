/*
 * Shows the list of filter entries for one item category and tracks which entry is selected.
 * Initialize clears what was shown and picks the serialized Items group for the given ItemType. It
 * then sets the localized label and adds that group's ListItems both to FilterItems and to the
 * scroll list, keeping the two in the same order. SetFilter, FilterNext and FilterPrevious change
 * FilterIndex, have ItemMenu.Selection repopulate for the new index, mark the selected entry and
 * move the scroll bar. Clear returns each entry and empties both collections before the next
 * category is loaded.
 */
using UnityEngine;
using System.Collections.Generic;
using Brivenex.UserInterface.Item;
using Brivenex.Data;
using Brivenex.Items;

namespace Brivenex.UserInterface.ItemMenu.Filter
{
    public class Filter : Interface
    {
        //--------------------------------------
        // Data
        //--------------------------------------

        [SerializeField]
        public float ScrollBarLength = 0.1f;

        //--------------------------------------
        // Interface
        //--------------------------------------

        [SerializeField]
        private ItemMenu m_ItemMenu;
        [SerializeField]
        private SpriteText m_Label;
        [SerializeField]
        private UIScrollList m_ScrollList;
        /// <summary>
        /// Position of the selected entry in both FilterItems and the scroll list; it is not
        /// serialized, and Initialize resets it to 0.
        /// </summary>
        private int m_FilterIndex;
        [SerializeField]
        public UISlider ScrollBar;

        /// <summary>
        /// One group per category, each pairing a label key with its ListItems; Initialize chooses
        /// among them by ItemType.
        /// </summary>
        [SerializeField]
        private Items m_FilterItems_Nature;
        [SerializeField]
        private Items m_FilterItems_TownItems;
        [SerializeField]
        private Items m_FilterItems_Lights;
        [SerializeField]
        private Items m_FilterItems_Traffic;
        [SerializeField]
        private Items m_FilterItems_Doors;
        [SerializeField]
        private Items m_FilterItems_Windows;
        [SerializeField]
        private Items m_FilterItems_Stairs;
        [SerializeField]
        private Items m_FilterItems_WallLights;
        [SerializeField]
        private Items m_FilterItems_Signs;
        [SerializeField]
        private Items m_FilterItems_Flooring;
        [SerializeField]
        private Items m_FilterItems_Walls;
        [SerializeField]
        private Items m_FilterItems_Roofing;
        [SerializeField]
        private Items m_FilterItems_Dormers;
        [SerializeField]
        private Items m_FilterItems_Customization;

        /// <summary>
        /// Entries currently shown, in the same order as the scroll list, so an index into one is
        /// an index into the other; Clear returns and empties it.
        /// </summary>
        private List<ListItem> m_FilterItems = new List<ListItem>();

        [DoNotSerialize]
        public ItemMenu ItemMenu { get { return m_ItemMenu; } set { m_ItemMenu = value; } }
        [DoNotSerialize]
        public SpriteText Label { get { return m_Label; } set { m_Label = value; } }
        [DoNotSerialize]
        public UIScrollList ScrollList { get { return m_ScrollList; } set { m_ScrollList = value; } }
        [DoNotSerialize]
        public int FilterIndex { get { return m_FilterIndex; } set { m_FilterIndex = value; } }

        [DoNotSerialize]
        public List<ListItem> FilterItems { get { return m_FilterItems; } set { m_FilterItems = value; } }

        [DoNotSerialize]
        public Items FilterItems_Nature { get { return m_FilterItems_Nature; } set { m_FilterItems_Nature = value; } }
        [DoNotSerialize]
        public Items FilterItems_TownItems { get { return m_FilterItems_TownItems; } set { m_FilterItems_TownItems = value; } }
        [DoNotSerialize]
        public Items FilterItems_Lights { get { return m_FilterItems_Lights; } set { m_FilterItems_Lights = value; } }
        [DoNotSerialize]
        public Items FilterItems_Traffic { get { return m_FilterItems_Traffic; } set { m_FilterItems_Traffic = value; } }
        [DoNotSerialize]
        public Items FilterItems_Doors { get { return m_FilterItems_Doors; } set { m_FilterItems_Doors = value; } }
        [DoNotSerialize]
        public Items FilterItems_Windows { get { return m_FilterItems_Windows; } set { m_FilterItems_Windows = value; } }
        [DoNotSerialize]
        public Items FilterItems_Stairs { get { return m_FilterItems_Stairs; } set { m_FilterItems_Stairs = value; } }
        [DoNotSerialize]
        public Items FilterItems_WallLights { get { return m_FilterItems_WallLights; } set { m_FilterItems_WallLights = value; } }
        [DoNotSerialize]
        public Items FilterItems_Signs { get { return m_FilterItems_Signs; } set { m_FilterItems_Signs = value; } }
        [DoNotSerialize]
        public Items FilterItems_Flooring { get { return m_FilterItems_Flooring; } set { m_FilterItems_Flooring = value; } }
        [DoNotSerialize]
        public Items FilterItems_Walls { get { return m_FilterItems_Walls; } set { m_FilterItems_Walls = value; } }
        [DoNotSerialize]
        public Items FilterItems_Roofing { get { return m_FilterItems_Roofing; } set { m_FilterItems_Roofing = value; } }
        [DoNotSerialize]
        public Items FilterItems_Dormers { get { return m_FilterItems_Dormers; } set { m_FilterItems_Dormers = value; } }
        [DoNotSerialize]
        public Items FilterItems_Customization { get { return m_FilterItems_Customization; } set { m_FilterItems_Customization = value; } }

        //--------------------------------------
        // Methods
        //--------------------------------------

        public void Initialize(ItemType ItemType)
        {
            // Clearing first keeps entries from an earlier category from staying in the list
            // alongside the new ones.
            Clear();
            FilterIndex = 0;

            switch (ItemType)
            {
                case ItemType.NATURE:
                    Label.Text = Localize(FilterItems_Nature.LabelKey);
                    Populate(FilterItems_Nature.FilterItems);
                    break;
                case ItemType.TOWN_ITEM:
                    Label.Text = Localize(FilterItems_TownItems.LabelKey);
                    Populate(FilterItems_TownItems.FilterItems);
                    break;
                case ItemType.LIGHT:
                    Label.Text = Localize(FilterItems_Lights.LabelKey);
                    Populate(FilterItems_Lights.FilterItems);
                    break;
                case ItemType.TRAFFIC:
                    Label.Text = Localize(FilterItems_Traffic.LabelKey);
                    Populate(FilterItems_Traffic.FilterItems);
                    break;
                case ItemType.DOORS:
                    Label.Text = Localize(FilterItems_Doors.LabelKey);
                    Populate(FilterItems_Doors.FilterItems);
                    break;
                case ItemType.WINDOWS:
                    Label.Text = Localize(FilterItems_Windows.LabelKey);
                    Populate(FilterItems_Windows.FilterItems);
                    break;
                case ItemType.STAIRS:
                    Label.Text = Localize(FilterItems_Stairs.LabelKey);
                    Populate(FilterItems_Stairs.FilterItems);
                    break;
                case ItemType.WALL_LIGHT:
                    Label.Text = Localize(FilterItems_WallLights.LabelKey);
                    Populate(FilterItems_WallLights.FilterItems);
                    break;
                // WALL_ITEM is served by the Signs group.
                case ItemType.WALL_ITEM:
                    Label.Text = Localize(FilterItems_Signs.LabelKey);
                    Populate(FilterItems_Signs.FilterItems);
                    break;
                case ItemType.FLOORING:
                    Label.Text = Localize(FilterItems_Flooring.LabelKey);
                    Populate(FilterItems_Flooring.FilterItems);
                    break;
                case ItemType.WALLS:
                    Label.Text = Localize(FilterItems_Walls.LabelKey);
                    Populate(FilterItems_Walls.FilterItems);
                    break;
                case ItemType.ROOFING:
                    Label.Text = Localize(FilterItems_Roofing.LabelKey);
                    Populate(FilterItems_Roofing.FilterItems);
                    break;
                case ItemType.DORMERS:
                    Label.Text = Localize(FilterItems_Dormers.LabelKey);
                    Populate(FilterItems_Dormers.FilterItems);
                    break;
                case ItemType.CUSTOMIZATION:
                    Label.Text = Localize(FilterItems_Customization.LabelKey);
                    Populate(FilterItems_Customization.FilterItems);
                    break;
                // An unlisted type leaves the label unchanged and adds no entries.
                default:
                    break;
            }

            // Fraction of the scroll bar per entry: 5 entries give 0.2, which SetFilter multiplies
            // by FilterIndex.
            ScrollBarLength = 1.0f / ScrollList.Count;
        }

        private void Populate(ListItem[] items)
        {
            // An empty group adds nothing and leaves both collections empty.
            if (items.Length <= 0) return;

            for (int i = 0; i < items.Length; i++)
            {
                // Adding to both collections in one loop keeps their indices aligned.
                FilterItems.Add(items[i]);
                ScrollList.AddItem(items[i].gameObject);
            }
        }

        public void SetFilter(int index)
        {
            //Custom Population
            if (FilterIndex != index)
            {
                // Repopulating and reselecting happen only when the index changes, so a repeated
                // call with the same index just re-places the scroll bar.
                FilterIndex = index;
                ItemMenu.Selection.Populate(FilterIndex);
                Select();
            }

            // The ends are pinned because the step does not reach 1. With 5 entries and a step of
            // 0.2, index 0 gives 0, index 4 gives 1.0 rather than 0.8, and index 2 gives 0.4.
            if (FilterIndex == 0) ScrollBar.Value = 0.0f;
            else if (FilterIndex == (ScrollList.Count-1)) ScrollBar.Value = 1.0f;
            else ScrollBar.Value = ScrollBarLength * FilterIndex;
        }

        public void FilterNext()
        {
            // SetFilter expects an index inside the list; these two methods keep it between 0 and
            // Count - 1 and do nothing at either end.
            if (FilterIndex < ScrollList.Count - 1) SetFilter(FilterIndex + 1);
        }

        public void FilterPrevious()
        {
            if (FilterIndex > 0) SetFilter(FilterIndex - 1);
        }

        private void Select()
        {
            // Every entry is handed the current index so each can set its own selected or
            // unselected look, and the scroll list is given the same index.
            for (int i = 0; i < FilterItems.Count; i++)
            {
                FilterItems[i].Select(FilterIndex);
                ScrollList.SetSelectedItem(FilterIndex);
            }
        }

        public void Clear()
        {
            // Skips the work when nothing is shown.
            if(FilterItems.Count > 0 || ScrollList.Count > 0)
            {
                if (ScrollList != null) ScrollList.ClearList(false);

                for (int i = 0; i < FilterItems.Count; i++)
                {
                    // Each entry is returned before FilterItems.Clear() drops the references to
                    // them.
                    FilterItems[i].Return();
                }
                FilterItems.Clear();
            }
        }

        public string Localize(int key)
        {
            string text = string.Empty;
            // Keys of 0 or below skip the lookup and give an empty string, so a group without a
            // label key leaves the label blank.
            if (key > 0)
            {
                text = DataManager.GetText(key);
            }
            return text;
        }
    }

    /// <summary>
    /// Inspector data for one category: the text key for its label and the ListItems shown for it.
    /// </summary>
    [System.Serializable]
    public class Items
    {
        [SerializeField]
        private int m_LabelKey;
        [SerializeField]
        private ListItem[] m_FilterItems;

        [DoNotSerialize]
        public int LabelKey { get { return m_LabelKey; } set { m_LabelKey = value; } }
        [DoNotSerialize]
        public ListItem[] FilterItems { get { return m_FilterItems; } set { m_FilterItems = value; } }
    }
}
