using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Save.Selection
{
    /// <summary>
    /// One row of the save list, created as a copy of Selection.SelectionItem.
    /// </summary>
    public class Item : MonoBehaviour
    {
        [SerializeField]
        public Selection Selection = null;

        [SerializeField]
        public ListItem ListItem = null;

        [SerializeField]
        public Data Data = null;

        [SerializeField]
        public SpriteText Label = null;

        public void Initialize(Selection selection, Data data)
        {
            Selection = selection;
            Data = data;

            ListItem.InterfaceObject.AddInputDelegate(Interaction);

            // "NewTown (date) @ time"
            Label.Text = string.Empty + Data.FileName + " (" + Data.Date + ") @ " + Data.Time;
        }

        private void Interaction(ref POINTER_INFO POINTER)
        {
            if ((POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE || POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP)
                && ListItem.InterfaceObject.GetScrollList() != null && !ListItem.InterfaceObject.selected)
            {
                Selection.Select(ListItem.InterfaceObject);
            }
        }

        /// <summary>
        /// Called on every row with one index: only the matching row is selected, lit and shown in
        /// the preview.
        /// </summary>
        public void Select(int index)
        {
            ListItem.InterfaceObject.selected = (ListItem.InterfaceObject.Index == index);

            if (ListItem.InterfaceObject.selected)
            {
                ListItem.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
                Selection.Preview.Display(Data);
            }
            else
            {
                ListItem.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
        }
    }
}
