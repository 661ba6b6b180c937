/*
 * A row of the builder list that shows one builder's data and reports pointer picks to its
 * Selection. Selection.Populate creates each row and calls Initialize. A release or tap on a row
 * that sits in a scroll list and is not yet selected calls Selection.Select with its container.
 * Selection then calls Select(index) on every row, so only the matching row shows ACTIVE.
 */
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.BuildTeam.Selection
{
    /// <summary>
    /// One row of the builder list: the builder's name and crew.
    /// </summary>
    public class Item : MonoBehaviour
    {
        [SerializeField]
        public Selection Selection;
        [SerializeField]
        public ListItemContainer ListItemContainer;
        [SerializeField]
        public SpriteText LabelName;
        [SerializeField]
        public SpriteText LabelType;

        public Brivenex.BuildTeam.Data Data;

        private void Start()
        {
            // ListItemContainer must be wired before Start, because it is used here without a null
            // check.
            ListItemContainer.InterfaceObject.AddInputDelegate(Interaction);
        }

        public void Initialize(Selection selection, Brivenex.BuildTeam.Data data)
        {
            Selection = selection;
            Data = data;

            // Concatenating with string.Empty turns a null Name into an empty label, and it turns
            // the Type enum into its name.
            if (LabelName != null) { LabelName.Text = string.Empty + data.Name; }
            if (LabelType != null) { LabelType.Text = string.Empty + data.Type; }
        }

        private void Interaction(ref POINTER_INFO POINTER)
        {
            if ((POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE || POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP)
                && ListItemContainer.InterfaceObject.GetScrollList() != null && !ListItemContainer.InterfaceObject.selected)
            {
                Selection.Select(ListItemContainer.InterfaceObject);
            }
        }

        public void Select(int index)
        {
            // Each row compares its own container index with the chosen one. For example, index 2
            // marks only the row at position 2 as selected and sets every other row back to
            // NORMAL.
            ListItemContainer.InterfaceObject.selected = (ListItemContainer.InterfaceObject.Index == index);

            ListItemContainer.SetControlState(ListItemContainer.InterfaceObject.selected ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL);
        }
    }
}
