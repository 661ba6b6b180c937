/*
 * Builds the builder list from the city's build-team data, filtered by crew and sorted by name,
 * and keeps one row chosen. Populate clears the old rows, instantiates one Item per matching
 * builder, adds them to ScrollList in the same order as Items, and then chooses the first. Arrow
 * navigation and row clicks all end in the private Select(int). That method keeps the scroll list,
 * every row's state, the preview and the scroll bar in step with ListIndex.
 */
using System.Collections.Generic;
using Brivenex.Data;
using UnityEngine;

namespace Brivenex.UserInterface.BuildTeam.Selection
{
    /// <summary>
    /// The list of builders, filtered by crew (filter 0 all, then one per BuilderType), the chosen
    /// one shown in the preview. A builder's look is edited through the wardrobe:
    /// CustomizeBuilder hands its sheet over, CustomizeTarget takes the edited sheet back.
    /// </summary>
    public class Selection : Interface
    {
        [SerializeField]
        public BuildTeam BuildTeam;
        [SerializeField]
        public UIScrollList ScrollList;
        [SerializeField]
        public Item SelectionItem;
        [SerializeField]
        public UISlider ScrollBar;
        [SerializeField]
        public SortState SortState;

        /// <summary>
        /// -1 means no row is chosen, and Chosen then returns null.
        /// </summary>
        public int ListIndex;
        public List<Item> Items = new List<Item>();

        public void Populate()
        {
            Populate(0);
        }

        public void Populate(int filterIndex)
        {
            Clear();

            foreach (Brivenex.BuildTeam.Data data in City.CityControl.Instance.Construction.BuildTeam.GetData())
            {
                // A filter of zero or less keeps every builder, and filter n keeps type n-1. For
                // example, filter 2 keeps the builders whose type value is 1.
                if (filterIndex <= 0 || (int)data.Type == filterIndex - 1)
                {
                    Item item = (Item)GameObject.Instantiate(SelectionItem);
                    item.Initialize(this, data);
                    Items.Add(item);
                }
            }

            // Name order, A to Z.
            Items.Sort((a, b) => string.Compare(a.Data.Name, b.Data.Name, System.StringComparison.CurrentCulture));
            SortState = SortState.ASCENDING_NAME;

            // Rows enter the scroll list in sorted order, matching Items, because Select treats a
            // container's Index as a position in Items.
            for (int i = 0; i < Items.Count; i++)
            {
                ScrollList.AddItem(Items[i].gameObject);
            }

            // Resetting to -1 makes Select(0) differ from ListIndex, so the first row gets the
            // full update.
            ListIndex = -1;

            if (Items.Count > 0)
            {
                Select(0);
            }
        }

        public override void NavigateUp(bool state)
        {
            // Only a press moves the choice, and at the top row nothing happens because there is
            // no wrap-around.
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

        public void Select(UIListItemContainer listItemContainer)
        {
            Select(listItemContainer.Index);
        }

        private void Select(int listIndex)
        {
            // An out-of-range index is pulled to the first or last row. For example, 7 with 5 rows
            // becomes 4.
            listIndex = Mathf.Clamp(listIndex, 0, Items.Count - 1);

            // Choosing the row already chosen skips the row and preview updates, but the scroll
            // bar is still set.
            if (listIndex != ListIndex)
            {
                ListIndex = listIndex;

                ScrollList.SetSelectedItem(ListIndex);

                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Select(ListIndex);
                }

                // A builder without a character sheet leaves the preview showing the previous
                // character.
                if (BuildTeam != null && BuildTeam.Preview != null && Items[ListIndex].Data.CharacterSheet != null)
                {
                    BuildTeam.Preview.DisplayCharacter(Items[ListIndex].Data.CharacterSheet);
                }
            }

            if (ScrollBar != null)
            {
                // The scroll bar shows the position as a fraction. For example, row 2 of 5 rows
                // gives 2/4 = 0.5, and a single row gives 0.
                ScrollBar.Value = Items.Count > 1 ? ListIndex / (float)(Items.Count - 1) : 0.0f;
            }
        }

        private Brivenex.BuildTeam.Data Chosen
        {
            // Also null if ListIndex points past a list that has since shrunk.
            get { return ListIndex >= 0 && ListIndex < Items.Count ? Items[ListIndex].Data : null; }
        }

        /// <summary>
        /// The wardrobe edits DataManager.CharacterSheet, so the chosen builder's look goes there.
        /// </summary>
        public void CustomizeBuilder()
        {
            if (Chosen != null)
            {
                // With no chosen row nothing is copied, so the wardrobe keeps the sheet it already
                // had.
                DataManager.CharacterSheet.Copy(Chosen.CharacterSheet);
            }
        }

        /// <summary>
        /// The edited look goes back to the chosen builder; a builder at work is dressed again.
        /// </summary>
        public void CustomizeTarget()
        {
            Brivenex.BuildTeam.Data data = Chosen;

            if (data == null)
            {
                return;
            }

            if (data.CharacterSheet == null)
            {
                // A builder without a sheet gets a new one, so the edited sheet has somewhere to
                // be copied into.
                data.CharacterSheet = new Customization.CharacterSheet();
            }

            data.CharacterSheet.Copy(DataManager.CharacterSheet);
            // The builder's name follows the name edited in the wardrobe.
            data.Name = data.CharacterSheet.Name;

            if (data.IsActive)
            {
                // The old body is destroyed and its references cleared, and then Spawn builds a
                // new body from the edited sheet with the same equipment type.
                Destroy(data.Buildanaut.Body);
                data.Buildanaut.Body = null;
                data.Buildanaut.Animator = null;
                data.Buildanaut.Spawn(data.CharacterSheet, data.EquipmentType);
            }

            // Initialize relabels the row. The list is not re-sorted, so a renamed builder keeps
            // its position.
            Items[ListIndex].Initialize(this, data);
        }

        public void Clear()
        {
            // Rows leave the scroll list before their objects are destroyed.
            ScrollList.ClearList(false);

            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (Items[i] != null)
                {
                    GameObject.Destroy(Items[i].gameObject);
                }
            }

            Items.Clear();
            ListIndex = -1;
        }
    }
}
