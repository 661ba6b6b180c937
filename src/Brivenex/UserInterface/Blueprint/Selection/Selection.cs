/*
 * Builds and drives the blueprint selection list. Populate reads every blueprint record from
 * DataManager and wraps each one in an Item cloned from a valid or an invalid prefab, depending on
 * whether the city's job rank allows its length, width and story count. It then orders the Items
 * by SortState, pushes them into ScrollList and lets Initialize select the first row. Items,
 * ListIndex and SortState are shared state, and Items must stay in SortState order because Sort
 * flips direction by reversing the array instead of sorting again. Navigation and sorting rebuild
 * the visible rows through Populate(int) and move the scroll bar in step with ListIndex.
 */
using UnityEngine;
using System.Collections.Generic;

using Brivenex.Data;
using Brivenex.City;
using Brivenex.Customization;
using Brivenex.Input;

using Brivenex.UserInterface.Item;

namespace Brivenex.UserInterface.Blueprint.Selection
{
    public class Selection : Interface
    {
        [SerializeField]
        public Blueprint Blueprint;
        [SerializeField]
        public Brivenex.UserInterface.Blueprint.Preview.Preview Preview;
        [SerializeField]
        public ToggleButton AlphabeticalToggle, TypeToggle, ValueToggle;

        /// <summary>
        /// Starting order. Populate applies it to freshly loaded Items, and Sort compares against
        /// it to choose between reversing and a full sort.
        /// </summary>
        [SerializeField]
        public SortState SortState = SortState.ASCENDING_NAME;

        [SerializeField]
        public UIScrollList ScrollList;

        /// <summary>
        /// Position of the highlighted row in ScrollList, kept between 0 and ScrollList.Count - 1
        /// by the selection methods.
        /// </summary>
        public int ListIndex = 0;
        /// <summary>
        /// Every created Item in SortState order, including Items that a subtype filter currently
        /// keeps out of ScrollList.
        /// </summary>
        public List<Item> Items = new List<Item>();

        /// <summary>
        /// Prefabs cloned by Add_Valid and Add_Invalid; check_Valid decides which one is used.
        /// </summary>
        [SerializeField]
        public Item SelectionItem, InvalidSelectionItem;

        [SerializeField]
        public UISlider ScrollBar;
        /// <summary>
        /// Scroll bar distance for one row. Initialize recomputes it as 1 / ScrollList.Count, so
        /// with 5 rows it is 0.2.
        /// </summary>
        public float ScrollBarHeight = 0.1f;

        /// <summary>
        /// Called on initialization, this function is used to set up any non selection operations.
        /// </summary>
        public void Initialize()
        {
            // With no Items there is nothing to select, so the else branch calls
            // Blueprint.Cancel(true) instead of showing an empty list.
            if (Items.Count > 0)
            {
                ListIndex = 0;

                //Scroll Bar Stuffs
                ScrollBarHeight = 1f / ScrollList.Count;

                // These are the same steps Select(int) runs for row 0. They run here without a
                // guard because Select(int) skips them when the index is already 0, which it was
                // just set to.
                ScrollList.GetItem(0).gameObject.SetActive(true);
                ScrollList.SetSelectedItem(0);

                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Select(ListIndex);
                }

                ScrollBar.Value = 0f;
            }
            else
            {
                Blueprint.Cancel(true);
            }
        }
        #region Base Overrides
        public override void OnDisable()
        {
            // Clear empties ScrollList and Items. Populate appends to Items without emptying it
            // first, so without this a later Populate would list each record a second time.
            base.OnDisable();
            Clear();
        }
        #endregion

        #region Populate

        /// <summary>
        /// Populates the menu based on the currently set sort order.
        /// </summary>
        public void Populate()
        {
            // Every record becomes an Item, valid or not, so blocked blueprints still appear
            // through the invalid prefab.
            Data[] dataArray = DataManager.GetBlueprintData();

            if (dataArray.Length > 0)
            {
                for (int j = 0; j < dataArray.Length; j++)
                {
                    Add(dataArray[j]);
                }
            }

            // Items are appended in folder order, so the current sort order is applied here.
            Item[] sortedItems = Items.ToArray();
            // The sorts work in place on sortedItems, so their return values are not needed here.
            // Any state outside the name and type pairs falls through to the value sort.
            if (SortState == SortState.ASCENDING_NAME || SortState == SortState.DESCENDING_NAME)
            {
                Utility.AlphabeticalSort(SortState == SortState.ASCENDING_NAME, sortedItems);
            }
            else if (SortState == SortState.ASCENDING_TYPE || SortState == SortState.DESCENDING_TYPE)
            {
                Utility.TypeSort(SortState == SortState.ASCENDING_TYPE, sortedItems);
            }
            else
            {
                Utility.ValueSort(SortState == SortState.ASCENDING_VALUE, sortedItems);
            }
            // Items is replaced with the sorted copy before Populate(0) adds every Item to
            // ScrollList. Initialize must come last because it reads ScrollList.Count and row 0.
            Items.Clear();
            Items.AddRange(sortedItems);

            Populate(0);

            Initialize();
        }

        /// <summary>
        /// Populates the scroll list on the Blueprint Selection interface with the available surface layout data .
        /// </summary>
        public void Populate(int value)
        {
            // The list is emptied first so repeated calls, such as after a sort or a filter
            // change, never stack rows. Clear passes true to ClearList where this call passes
            // false.
            ScrollList.ClearList(false);

            for (int i = 0; i < Items.Count; i++)
            {
                // A value of 0 lists every Item; any other value lists only Items whose
                // Data.Subtype equals it, in Items order. For example, value 2 over subtypes [1,
                // 2, 2, 3] lists the second and third Items.
                if (value == 0 || value == Items[i].Data.Subtype)
                {
                    ScrollList.AddItem(Items[i].gameObject);
                }
            }
        }
        #endregion

        #region Item

        /// <summary>
        /// Adds a new selection item to the Blueprint Selection menu.
        /// </summary>
        /// <param name="data">Data.</param>
        public void Add(Data data)
        {
            // Both branches append to Items in call order; Populate does the ordering afterwards.
            bool valid = check_Valid(data);

            if (valid)
            {
                Add_Valid(data);
            }
            else
            {
                Add_Invalid(data);
            }
        }

        private void Add_Valid(Data data)
        {
            Item item = Item.Instantiate(SelectionItem);

            // The flag passed to Initialize matches the prefab: true here and false in
            // Add_Invalid.
            item.Initialize(data, true);
            Items.Add(item);
        }

        private void Add_Invalid(Data data)
        {
            Item item = Item.Instantiate(InvalidSelectionItem);

            item.Initialize(data, false);
            Items.Add(item);
        }
        private bool check_Valid(Data data)
        {
            // The size limit is 5 plus 2 per job rank, held between 7 and 21. Rank 0 gives 7, rank
            // 3 gives 11, and rank 8 or higher gives 21, so a blueprint longer than that is
            // invalid.
            int maxLength = Mathf.Clamp(5 + (CityControl.Instance.Jobs.Rank * 2), 7, 21);
            if (data.Length > maxLength)
            {
                return false;
            }

            // Width is checked against the same limit as length.
            int maxWidth = Mathf.Clamp(5 + (CityControl.Instance.Jobs.Rank * 2), 7, 21);
            if (data.Width > maxWidth)
            {
                return false;
            }

            // One or two stories pass at any rank. Three stories need rank 3, four need rank 5 and
            // five need rank 7.
            if (data.Stories > 2)
            {
                if (data.Stories <= 3)
                {
                    if (CityControl.Instance.Jobs.Rank < 3)
                    {
                        return false;
                    }
                }
                else if (data.Stories <= 4)
                {
                    if (CityControl.Instance.Jobs.Rank < 5)
                    {
                        return false;
                    }
                }
                else if (data.Stories <= 5)
                {
                    if (CityControl.Instance.Jobs.Rank < 7)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region Input
        /// <summary>
        /// The state flag is not read. Movement stops at row 0 and does not wrap.
        /// </summary>
        public override void NavigateUp(bool state)
        {
            if (ListIndex > 0)
            {
                Select(ListIndex - 1);
            }
        }
        /// <summary>
        /// The bound is ScrollList.Count, so while a filter is active only the visible rows can be
        /// reached.
        /// </summary>
        public override void NavigateDown(bool state)
        {
            if (ListIndex < (ScrollList.Count - 1))
            {
                Select(ListIndex + 1);
            }
        }
        /// <summary>
        /// The selection work runs only when the index changes, but the scroll bar is repositioned
        /// on every call.
        /// </summary>
        private void Select(int listIndex)
        {
            if (listIndex != ListIndex)
            {
                ListIndex = Mathf.Clamp(listIndex, 0, ScrollList.Count - 1);

                ScrollList.GetItem(ListIndex).gameObject.SetActive(true);
                ScrollList.SetSelectedItem(ListIndex);

                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Select(ListIndex);
                }
            }

            // Both ends are pinned to 0 and 1, and other rows step by ScrollBarHeight. With 5 rows
            // (0.2 each), index 3 gives 0.6 and index 4 gives 1 rather than 0.8.
            if (ListIndex == 0)
            {
                ScrollBar.Value = 0f;
            }
            else if (ListIndex == (ScrollList.Count - 1))
            {
                ScrollBar.Value = 1f;
            }
            else
            {
                ScrollBar.Value = ScrollBarHeight * ListIndex;
            }
        }
        /// <summary>
        /// Same steps as Select(int), with the index taken from a list container. The container
        /// itself is activated, and its unclamped Index goes to SetSelectedItem while ListIndex
        /// gets the clamped value.
        /// </summary>
        public void Select(UIListItemContainer listItemContainer)
        {
            if (ListIndex != listItemContainer.Index)
            {
                ListIndex = Mathf.Clamp(listItemContainer.Index, 0, ScrollList.Count - 1);

                listItemContainer.gameObject.SetActive(true);
                ScrollList.SetSelectedItem(listItemContainer.Index);

                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Select(ListIndex);
                }
            }

            if (ListIndex == 0)
            {
                ScrollBar.Value = 0f;
            }
            else if (ListIndex == (ScrollList.Count - 1))
            {
                ScrollBar.Value = 1f;
            }
            else
            {
                ScrollBar.Value = ScrollBarHeight * ListIndex;
            }
        }
        #endregion

        #region Clear
        public void Clear()
        {
            // Every Item is put back into ScrollList first, including Items hidden by a subtype
            // filter, so the ClearList(true) call that follows covers all of them. Items is
            // emptied last.
            if (Items.Count > 0)
            {
                Populate(0);
            }

            ScrollList.ClearList(true);

            Items.Clear();
        }
        #endregion

        #region Sort
        /// <summary>
        /// Maps a sort button index to a SortState: 0 for name, 1 for type, 2 for value. Pressing
        /// the active category flips its direction, a different category starts ascending, and any
        /// other index does nothing.
        /// </summary>
        public void Sort(int index)
        {
            // Alphabetical
            if (index == 0)
            {
                if (SortState == SortState.ASCENDING_NAME)
                {
                    Sort(SortState.DESCENDING_NAME);
                }
                else if (SortState == SortState.DESCENDING_NAME)
                {
                    Sort(SortState.ASCENDING_NAME);
                }
                else
                {
                    Sort(SortState.ASCENDING_NAME);
                }
            }
            // Type / Size
            else if (index == 1)
            {
                if (SortState == SortState.ASCENDING_TYPE)
                {
                    Sort(SortState.DESCENDING_TYPE);
                }
                else if (SortState == SortState.DESCENDING_TYPE)
                {
                    Sort(SortState.ASCENDING_TYPE);
                }
                else
                {
                    Sort(SortState.ASCENDING_TYPE);
                }
            }
            // Value
            else if (index == 2)
            {
                if (SortState == SortState.ASCENDING_VALUE)
                {
                    Sort(SortState.DESCENDING_VALUE);
                }
                else if (SortState == SortState.DESCENDING_VALUE)
                {
                    Sort(SortState.ASCENDING_VALUE);
                }
                else
                {
                    Sort(SortState.ASCENDING_VALUE);
                }
            }
        }
        public void Sort(SortState sortState)
        {
            // A call with the current state does nothing, leaving the list and the toggles
            // untouched.
            if (SortState != sortState)
            {
                // Items is copied and emptied, then refilled from the copy. A direction flip
                // within one category only reverses the copy, which gives the right order only
                // because Items already holds that category's order; any other change runs a full
                // sort.
                Item[] items = Items.ToArray();
                Items.Clear();

                // if current sort ascending name and sorting by descending or inverse, reverse
                if ((SortState == SortState.ASCENDING_NAME && sortState == SortState.DESCENDING_NAME) ||
                    (SortState == SortState.DESCENDING_NAME && sortState == SortState.ASCENDING_NAME))
                {
                    Items.AddRange(Utility.Reverse(items));
                }
                else
                if ((SortState == SortState.ASCENDING_TYPE && sortState == SortState.DESCENDING_TYPE) ||
                    (SortState == SortState.DESCENDING_TYPE && sortState == SortState.ASCENDING_TYPE))
                {
                    Items.AddRange(Utility.Reverse(items));
                }
                else
                if ((SortState == SortState.ASCENDING_VALUE && sortState == SortState.DESCENDING_VALUE) ||
                    (SortState == SortState.DESCENDING_VALUE && sortState == SortState.ASCENDING_VALUE))
                {
                    Items.AddRange(Utility.Reverse(items));
                }
                else
                {
                    // Reached when the category changes. Each sort works in place and returns the
                    // same array it was given.
                    switch (sortState)
                    {
                        case SortState.ASCENDING_NAME:

                            Items.AddRange(Utility.AlphabeticalSort(true, items));

                            break;
                        case SortState.DESCENDING_NAME:

                            Items.AddRange(Utility.AlphabeticalSort(false, items));

                            break;
                        case SortState.ASCENDING_TYPE:

                            Items.AddRange(Utility.TypeSort(true, items));

                            break;
                        case SortState.DESCENDING_TYPE:

                            Items.AddRange(Utility.TypeSort(false, items));

                            break;
                        case SortState.ASCENDING_VALUE:

                            Items.AddRange(Utility.ValueSort(true, items));
                            break;
                        case SortState.DESCENDING_VALUE:

                            Items.AddRange(Utility.ValueSort(false, items));
                            break;
                        default:

                            break;
                    }
                }
                // SortState is updated only after reordering, because the branches above compare
                // the old state with the new one. The list is then rebuilt with the blueprint's
                // current filter index, so filtering survives the sort.
                SortState = sortState;

                Populate(Blueprint.Filter.FilterIndex);

                SetToggleState();
            }
        }
        private void SetToggleState()
        {
            // Toggle values are 1 for ascending, 2 for descending and 0 for an inactive category.
            // For each listed SortState exactly one toggle is non-zero.
            switch (SortState)
            {
                case SortState.ASCENDING_NAME:
                    {
                        AlphabeticalToggle.ToggleState = 1;
                        TypeToggle.ToggleState = 0;
                        ValueToggle.ToggleState = 0;
                    }
                    break;
				case SortState.DESCENDING_NAME:
				{
					AlphabeticalToggle.ToggleState = 2;
					TypeToggle.ToggleState = 0;
					ValueToggle.ToggleState = 0;
				}
				break;
                case SortState.ASCENDING_TYPE:
                    {
                        AlphabeticalToggle.ToggleState = 0;
                        TypeToggle.ToggleState = 1;
                        ValueToggle.ToggleState = 0;
                    }
                    break;
                case SortState.DESCENDING_TYPE:
                    {
                        AlphabeticalToggle.ToggleState = 0;
                        TypeToggle.ToggleState = 2;
                        ValueToggle.ToggleState = 0;
                    }
                    break;
                case SortState.ASCENDING_VALUE:
                    {
                        AlphabeticalToggle.ToggleState = 0;
                        TypeToggle.ToggleState = 0;
                        ValueToggle.ToggleState = 1;
                    }
                    break;
                case SortState.DESCENDING_VALUE:
                    {
                        AlphabeticalToggle.ToggleState = 0;
                        TypeToggle.ToggleState = 0;
                        ValueToggle.ToggleState = 2;
                    }
                    break;
                default:
                    break;
            }

            AlphabeticalToggle.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            ValueToggle.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
        #endregion
    }
    /// <summary>
    /// Sort helpers used by Populate and Sort. Each one works in place and returns the array it was
    /// given.
    /// </summary>
    public class Utility
    {
        public static Item[] AlphabeticalSort(bool ascending, Item[] items)
        {
            int n = items.Length;

            // An empty array, or one whose first Item has null Data, is returned unchanged.
            if (n > 0)
            {
                if (items[0].Data != null)
                {
                    // Each pass carries the element at i + 1 backward by adjacent swaps, and the
                    // inner loop always runs to index 0. Swaps happen only on a strict comparison,
                    // so equal names keep their order. Ascending [C, A, B]: i = 0 gives [A, C, B],
                    // then i = 1 gives [A, B, C] and leaves A and B in place.
                    for (int i = 0; i < n - 1; i++)
                    {
                        for (int j = i + 1; j > 0; j--)
                        {
                            int index = j - 1;

                            if (ascending)
                            {
                                // The two-argument string.Compare uses the current culture's
                                // comparison rules.
                                if (string.Compare(items[index].Data.Name, items[j].Data.Name) > 0)
                                {
                                    Item item = items[index];

                                    items[index] = items[j];
                                    items[j] = item;
                                }
                            }
                            else
                            {
                                if (string.Compare(items[index].Data.Name, items[j].Data.Name) < 0)
                                {
                                    Item item = items[index];

                                    items[index] = items[j];
                                    items[j] = item;
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Same pass structure as AlphabeticalSort, ordering by Data.Subtype.
        /// </summary>
        public static Item[] TypeSort(bool ascending, Item[] items)
        {
            int n = items.Length;

            if (n > 0)
            {
                if (items[0].Data != null)
                {
                    for (int i = 0; i < n - 1; i++)
                    {
                        for (int j = i + 1; j > 0; j--)
                        {
                            int index = j - 1;

                            if (ascending)
                            {
                                if (items[index].Data.Subtype > items[j].Data.Subtype)
                                {
                                    Item item = items[index];

                                    items[index] = items[j];
                                    items[j] = item;
                                }
                            }
                            else
                            {
                                if (items[index].Data.Subtype < items[j].Data.Subtype)
                                {
                                    Item item = items[index];

                                    items[index] = items[j];
                                    items[j] = item;
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Same pass structure as AlphabeticalSort, ordering by Data.Value.
        /// </summary>
        public static Item[] ValueSort(bool ascending, Item[] items)
        {
            int n = items.Length;

            if (n > 0)
            {
                if (items[0].Data != null)
                {
                    for (int i = 0; i < n - 1; i++)
                    {
                        for (int j = i + 1; j > 0; j--)
                        {
                            int index = j - 1;

                            if (ascending)
                            {
                                if (items[index].Data.Value > items[j].Data.Value)
                                {
                                    Item item = items[index];

                                    items[index] = items[j];
                                    items[j] = item;
                                }
                            }
                            else
                            {
                                if (items[index].Data.Value < items[j].Data.Value)
                                {
                                    Item item = items[index];

                                    items[index] = items[j];
                                    items[j] = item;
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Reverses in place with System.Array.Reverse and returns the same array. Sort relies on
        /// this to flip direction without comparing anything.
        /// </summary>
        public static Item[] Reverse(Item[] items)
        {
            System.Array.Reverse(items);
            return items;
        }
    }
}
