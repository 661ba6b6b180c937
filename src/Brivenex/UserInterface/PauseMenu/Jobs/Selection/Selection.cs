/*
 * Builds and drives the pause menu's job list. Populate creates one list item for each job whose
 * rank does not exceed the city's current jobs rank, sorts them by the stored SortState, copies
 * them into the scroll list and resets the selection. Items holds the master order, and the scroll
 * list is rebuilt from it after every sort. Navigation keeps ListIndex, the scroll list's selected
 * entry, each item's own selection and the scroll bar in step. Utility supplies the in-place title
 * and reward sorts, plus a reversal used when only the direction changes. Disabling the menu
 * destroys the items, so the list stays empty until Populate runs again.
 */
namespace Brivenex.UserInterface.PauseMenu.Jobs.Selection
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using UnityEngine;

    public class Selection : Interface
    {
        [SerializeField]    public Jobs Jobs;
        [SerializeField]    public Preview.Preview Preview;


        [SerializeField]    public Brivenex.UserInterface.Item.ToggleButton AlphabeticalToggle;
        [SerializeField]    public Brivenex.UserInterface.Item.ToggleButton ValueToggle;
        /// <summary>
        /// Current order of Items. Populate applies it again, and Sort compares against it to
        /// choose between a reversal and a full sort.
        /// </summary>
        [SerializeField]    public SortState SortState;


        [SerializeField]    public UIScrollList ScrollList;
                            /// <summary>
                            /// Index of the highlighted entry in the scroll list. Select clamps it
                            /// to 0 through ScrollList.Count - 1, and Initialize resets it to 0.
                            /// </summary>
                            public int ListIndex;


        /// <summary>
        /// Prefabs cloned by Add: the complete one for jobs whose data reports completion, the
        /// incomplete one for all others.
        /// </summary>
        [SerializeField]    public Item SelectionItem_Incomplete;
        [SerializeField]    public Item SelectionItem_Complete;

                            /// <summary>
                            /// Item instances in display order. The scroll list is refilled from
                            /// this list, and Clear destroys their game objects.
                            /// </summary>
                            public List<Item> Items = new List<Item>();
        [SerializeField]    public UISlider ScrollBar;
                            /// <summary>
                            /// Scroll bar step per entry, set to 1 / ScrollList.Count by
                            /// Initialize; with 5 entries it is 0.2.
                            /// </summary>
                            public float ScrollBarHeight = 0.1f;

        public Selection() : base() { }

        public void Initialize()
        {
            ListIndex = 0;
            ScrollBarHeight = 1.0f / ScrollList.Count;

            if (ScrollList.Count > 0)
            {
                // Only done when entries exist, since GetItem(0) needs at least one.
                ScrollList.GetItem(0).gameObject.SetActive(true);
                ScrollList.SetSelectedItem(0);
            }

            // Items are notified in Items order, which matches the scroll list once
            // PopulateScrollList has run.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Select(ListIndex);
            }

            ScrollBar.Value = 0.0f;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // Destroys the item objects, so reopening the menu shows nothing until Populate builds
            // them again.
            Clear();
        }




        /// <summary>
        /// Appends items for unlocked jobs to whatever Items already holds, then sorts, rebuilds
        /// the scroll list and resets the selection to the top. A job is included when its Rank is
        /// at most the city's current jobs rank. For example, with rank 2, jobs of rank 0, 1 and 2
        /// are added and rank 3 is skipped.
        /// </summary>
        public void Populate()
        {
            City.Jobs.Data[] jobData = City.CityControl.Instance.Jobs.GetJobsData();

            if (jobData.Length > 0)
            {
                for (int i = 0; i < jobData.Length; i++)
                {
                    if(jobData[i].Rank <= City.CityControl.Instance.Jobs.Rank)
                    {
                        Add(jobData[i]);
                    }
                }
            }

            // Items are appended in data order, so the current sort order is applied again here.
            Item[] sortedItems = Items.ToArray();
            // The copied array is sorted in place and then written back. A state outside these
            // four leaves the data order unchanged.
            if (SortState == SortState.ASCENDING_TITLE || SortState == SortState.DESCENDING_TITLE)
            {
                Utility.AlphabeticalSort(SortState == SortState.ASCENDING_TITLE, sortedItems);
            }
            else if (SortState == SortState.ASCENDING_REWARD || SortState == SortState.DESCENDING_REWARD)
            {
                Utility.ValueSort(SortState == SortState.ASCENDING_REWARD, sortedItems);
            }
            Items.Clear();
            Items.AddRange(sortedItems);

            // The scroll list has to be rebuilt before Initialize, because Initialize reads
            // ScrollList.Count for the scroll-bar step and selects entry 0.
            PopulateScrollList();
            Initialize();
        }

        /// <summary>
        /// Replaces the scroll list's contents with the item objects in Items order. When Items is
        /// empty, the scroll list is left as it was rather than cleared.
        /// </summary>
        public void PopulateScrollList()
        {
            if (Items.Count > 0)
            {
                ScrollList.ClearList(false);

                for (int i = 0; i < Items.Count; i++)
                {
                    ScrollList.AddItem(Items[i].gameObject);
                }
            }
        }

        /// <summary>
        /// Clones the prefab that matches the job's completion state, initializes it with the job
        /// data and appends it to Items. It does not touch the scroll list, so PopulateScrollList
        /// must follow for the item to appear.
        /// </summary>
        public void Add(City.Jobs.Data data)
        {
            Item i;

            if(data.IsComplete())
            { i = GameObject.Instantiate<Item>(SelectionItem_Complete); }
            else
            { i = GameObject.Instantiate<Item>(SelectionItem_Incomplete); }

            i.Initialize(data);
            Items.Add(i);
        }




        //Update
        public override void NavigateUp(bool state)
        {
            // At the first entry, moving up does nothing. The state argument is not used.
            if (ListIndex > 0)
            {
                Select(ListIndex - 1);
            }
        }

        public override void NavigateDown(bool state)
        {
            // Stops at the last entry. With an empty list the test fails even for index 0, because
            // Count - 1 is -1.
            if (ListIndex < ScrollList.Count - 1)
            {
                Select(ListIndex + 1);
            }
        }




        /// <summary>
        /// Moves the highlight to a list index and syncs the scroll bar. The first and last entries
        /// pin the bar to 0 and 1, and entries between them get ScrollBarHeight times the index.
        /// With 5 entries, index 2 gives 0.4, while index 4 gives 1.0 rather than 0.8.
        /// </summary>
        private void Select(int listIndex)
        {
            if (listIndex != ListIndex)
            {
                // Clamping keeps GetItem in range even if a caller passes an index past either
                // end.
                ListIndex = Mathf.Clamp(listIndex, 0, ScrollList.Count - 1);

                ScrollList.GetItem(ListIndex).gameObject.SetActive(true);
                ScrollList.SetSelectedItem(ListIndex);

                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Select(ListIndex);
                }
            }


            // The scroll bar is set even when the index did not change.
            if (ListIndex == 0)
            {
                ScrollBar.Value = 0.0f;
            }
            else if (ListIndex == ScrollList.Count - 1)
            {
                ScrollBar.Value = 1.0f;
            }
            else
            {
                ScrollBar.Value = ScrollBarHeight * ListIndex;
            }
        }

        /// <summary>
        /// Works like the index-based Select, but takes the target index from a scroll-list
        /// container's own Index.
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
                ScrollBar.Value = 0.0f;
            }
            else if (ListIndex == ScrollList.Count - 1)
            {
                ScrollBar.Value = 1.0f;
            }
            else
            {
                ScrollBar.Value = ScrollBarHeight * ListIndex;
            }
        }




        //Storage Changes
        public void Clear()
        {
            // ClearList must run before Items is emptied, because it walks Items to find the
            // objects to destroy.
            ClearList();
            Items.Clear();
        }

        /// <summary>
        /// Empties the scroll list and destroys every item's game object, walking Items from the
        /// end. Items still holds the destroyed references until Clear empties it.
        /// </summary>
        private void ClearList()
        {
            ScrollList.ClearList(false);

            for (int i = Items.Count - 1; i >= 0; i--)
            {
                GameObject.Destroy(Items[i].gameObject);
            }
        }




        //Sorting
        public void Sort(int index)
        {
            // Maps a toggle index to a sort state: 0 sorts by title and 1 by reward. Choosing the
            // key already in use flips its direction, and switching keys starts ascending. Any
            // other index does nothing.
            if (index == 0)
            {
                if (SortState == SortState.ASCENDING_TITLE)
                {
                    Sort(SortState.DESCENDING_TITLE);
                }
                else if (SortState == SortState.DESCENDING_TITLE)
                {
                    Sort(SortState.ASCENDING_TITLE);
                }
                else
                {
                    Sort(SortState.ASCENDING_TITLE);
                }
            }
            else if (index == 1)
            {
                if (SortState == SortState.ASCENDING_REWARD)
                {
                    Sort(SortState.DESCENDING_REWARD);
                }
                else if (SortState == SortState.DESCENDING_REWARD)
                {
                    Sort(SortState.ASCENDING_REWARD);
                }
                else
                {
                    Sort(SortState.ASCENDING_REWARD);
                }
            }
        }

        /// <summary>
        /// Reorders Items for a new sort state, then refreshes the scroll list and the toggles.
        /// Asking for the current state does nothing. ListIndex is not reset, so the highlight
        /// keeps its position while the entry under it may change.
        /// </summary>
        public void Sort(SortState sortState)
        {
            //If new sort state, proceed with a sort
            if (SortState != sortState)
            {
                // Items is copied and cleared so it can be refilled from the sorted array, which
                // the Utility methods reorder in place.
                Item[] itemBuffer = Items.ToArray();
                Items.Clear();


                // Flipping direction on the same key only needs the current order reversed:
                // ascending titles A, B, C become C, B, A with no comparisons.
                if ((SortState == SortState.ASCENDING_TITLE && sortState == SortState.DESCENDING_TITLE)
                 || (SortState == SortState.DESCENDING_TITLE && sortState == SortState.ASCENDING_TITLE))
                {
                    Items.AddRange(Utility.Reverse(itemBuffer));
                }
                else if ((SortState == SortState.ASCENDING_REWARD && sortState == SortState.DESCENDING_REWARD)
                      || (SortState == SortState.DESCENDING_REWARD && sortState == SortState.ASCENDING_REWARD))
                {
                    Items.AddRange(Utility.Reverse(itemBuffer));
                }
                else
                {
                    // Changing key needs a full sort by the new key.
                    switch (sortState)
                    {
                        case SortState.ASCENDING_TITLE:
                            Items.AddRange(Utility.AlphabeticalSort(true, itemBuffer));
                        break;

                        case SortState.DESCENDING_TITLE:
                            Items.AddRange(Utility.AlphabeticalSort(false, itemBuffer));
                        break;

                        case SortState.ASCENDING_REWARD:
                            Items.AddRange(Utility.ValueSort(true, itemBuffer));
                        break;

                        case SortState.DESCENDING_REWARD:
                            Items.AddRange(Utility.ValueSort(false, itemBuffer));
                        break;
                    }
                }

                // The state is stored only after sorting, because the reversal checks above
                // compare against the old value.
                SortState = sortState;
                PopulateScrollList();
                SetToggleState();
            }
        }

        /// <summary>
        /// Mirrors SortState on the two toggles. The toggle for the active key gets 1 when
        /// ascending and 2 when descending, and the other toggle gets 0.
        /// </summary>
        private void SetToggleState()
        {
            switch (SortState)
            {
                case SortState.ASCENDING_TITLE:
                    AlphabeticalToggle.ToggleState = 1;
                    ValueToggle.ToggleState = 0;
                break;

                case SortState.DESCENDING_TITLE:
                    AlphabeticalToggle.ToggleState = 2;
                    ValueToggle.ToggleState = 0;
                break;

                case SortState.ASCENDING_REWARD:
                    AlphabeticalToggle.ToggleState = 0;
                    ValueToggle.ToggleState = 1;
                break;

                case SortState.DESCENDING_REWARD:
                    AlphabeticalToggle.ToggleState = 0;
                    ValueToggle.ToggleState = 2;
                break;
            }

            AlphabeticalToggle.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            ValueToggle.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
    }

    /// <summary>
    /// Static helpers that reorder an Item array in place and return that same array, so callers
    /// can use either the argument or the return value.
    /// </summary>
    public class Utility
    {
        public Utility()
        {

        }

        /// <summary>
        /// Sorts by each item's title text using string.Compare. For each i, the inner loop walks j
        /// from i + 1 down to 1 and swaps adjacent pairs that are out of order. Equal titles are
        /// never swapped, so they keep their earlier order. Ascending [C, A, B] becomes [A, C, B]
        /// at i = 0 and [A, B, C] at i = 1. Only the first item's Data is checked; when it is null,
        /// the array comes back unchanged.
        /// </summary>
        public static Item[] AlphabeticalSort(bool ascending, Item[] items)
        {
            int itemCount = items.Length;
            // Empty arrays are returned as given, since items[0] below needs at least one entry.
            if (itemCount <= 0)
            {
                return items;
            }

            if (items[0].Data != null)
            {
                for (int i = 0; i < itemCount - 1; i++)
                {
                    for (int j = i + 1; j > 0; j--)
                    {
                        int swapIndex = j - 1;

                        if (ascending)
                        {
                            //ascending
                            if (string.Compare(items[swapIndex].text_Title.Content.text, items[j].text_Title.Content.text) > 0)
                            {
                                Item buffer = items[swapIndex];
                                items[swapIndex] = items[j];
                                items[j] = buffer;
                            }
                        }
                        else
                        {
                            //descending
                            if (string.Compare(items[swapIndex].text_Title.Content.text, items[j].text_Title.Content.text) < 0)
                            {
                                Item buffer = items[swapIndex];
                                items[swapIndex] = items[j];
                                items[j] = buffer;
                            }
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Uses the same adjacent-swap sort as AlphabeticalSort, keyed on Data.Reward_Funds.
        /// Ascending rewards 300, 100, 200 become 100, 200, 300.
        /// </summary>
        public static Item[] ValueSort(bool ascending, Item[] items)
        {
            int itemCount = items.Length;
            if (itemCount <= 0)
            {
                return items;
            }

            if (items[0].Data != null)
            {
                for (int i = 0; i < itemCount - 1; i++)
                {
                    for (int j = i + 1; j > 0; j--)
                    {
                        int swapIndex = j - 1;

                        if (ascending)
                        {
                            //ascending
                            if (items[swapIndex].Data.Reward_Funds > items[j].Data.Reward_Funds)
                            {
                                Item buffer = items[swapIndex];
                                items[swapIndex] = items[j];
                                items[j] = buffer;
                            }
                        }
                        else
                        {
                            //descending
                            if (items[swapIndex].Data.Reward_Funds < items[j].Data.Reward_Funds)
                            {
                                Item buffer = items[swapIndex];
                                items[swapIndex] = items[j];
                                items[j] = buffer;
                            }
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Reverses in place with Array.Reverse and returns the same array.
        /// </summary>
        public static Item[] Reverse(Item[] items)
        {
            Array.Reverse(items);

            return items;
        }
    }
}
