/*
 * One row in the blueprint selection list. Each row shows a blueprint's name, type and value. A
 * tap or release on an unselected row in a scroll list selects it. Selecting a row sends its Data
 * and validity to the preview and reports the row to Selection. Rows that are not selected get
 * their control states reset to normal.
 */
using UnityEngine;
using Brivenex.UserInterface.Item;

namespace Brivenex.UserInterface.Blueprint.Selection
{
    public class Item : MonoBehaviour
    {
        [SerializeField]
        public Selection Selection;
        [SerializeField]
        public ListItemContainer ListItemContainer;
        [SerializeField]
        public ListItem ListItem;
        [SerializeField]
        public Data Data;
        [SerializeField]
        public SpriteText LabelName;
        [SerializeField]
        public SpriteText LabelType;
        [SerializeField]
        public SpriteText LabelValue;
        [SerializeField]
        public bool Valid;

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Interaction is attached to the list item's input, so pointer events on the row reach
            // this component.
            ListItem.InterfaceObject.AddInputDelegate(Interaction);
        }

        public void Initialize(Data data, bool valid)
        {
            Data = data;
            LabelName.Text = string.Empty + Data.Name;
            LabelType.Text = string.Empty + Data.StructureType;
            // The n0 format adds group separators and no decimals. For example, 12500 shows as
            // "$12,500" under a culture that uses commas.
            LabelValue.Text = string.Concat("$", string.Format("{0:n0}", Data.Value));
            Valid = valid;
        }

        private void Interaction(ref POINTER_INFO POINTER)
        {
            if (POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE || POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP)
            {
                // The row is selected only if it belongs to a scroll list and is not already
                // selected, so tapping a selected row does not rerun Display.
                if (ListItemContainer.InterfaceObject.GetScrollList() != null && !ListItemContainer.InterfaceObject.selected)
                {
                    Select(true);
                }

            }

            // The display state is refreshed after every pointer event, not only after a tap or
            // release.
            CheckDisplayState();
        }

        public void Select(int index)
        {
            if (gameObject.activeSelf)
            {
                // A row whose container index equals the given index becomes selected, and every
                // other row is deselected. Inactive rows ignore the call and keep their state.
                ListItemContainer.InterfaceObject.selected = (ListItemContainer.InterfaceObject.Index == index);
                if (ListItemContainer.InterfaceObject.selected)
                {
                    Selection.Preview.Display(Data, Valid);
                }
                CheckDisplayState();
            }
        }

        public void Select(bool state)
        {
            if (gameObject.activeSelf)
            {
                ListItemContainer.InterfaceObject.selected = state;
                if (ListItemContainer.InterfaceObject.selected)
                {
                    Selection.Preview.Display(Data, Valid);
                }
                CheckDisplayState();
            }
        }

        /// <summary>
        /// A selected row is drawn active and reported to Selection. An unselected row resets both
        /// its container and its list item to normal.
        /// </summary>
        private void CheckDisplayState()
        {
            if (ListItemContainer.InterfaceObject.selected)
            {
                ListItemContainer.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                Selection.Select(ListItemContainer.InterfaceObject);
            }
            else
            {
                ListItemContainer.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                ListItem.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
        }

    }
}
