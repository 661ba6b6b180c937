/*
 * Turns one job into a clickable row of the job list. Initialize stores the job and fills the
 * title and reward labels. A tap or release on the row's list container selects it, and
 * Select(int) lets the list pick one row by its index. Both end in Select(bool), which sets the
 * container's selected flag and shows the job in the Selection's preview if there is one.
 * CheckDisplayState then sets the button look and reports a selected container back to Selection.
 */
namespace Brivenex.UserInterface.PauseMenu.Jobs.Selection
{
    using UnityEngine;

    using Brivenex.Data;
    using Brivenex.UserInterface.Item;

    /// <summary>
    /// One row of the job list, made from the complete or the incomplete prefab.
    /// </summary>
    public class Item : MonoBehaviour
    {
        [SerializeField]    public Selection Selection;
        [SerializeField]    public ListItemContainer ListItemContainer;
        [SerializeField]    public City.Jobs.Data Data;
        [SerializeField]    public Text.Text text_Title;
        [SerializeField]    public Text.Text text_Reward;

        private void Start()
        {
            // Pointer events reach Interaction only after Start has added it to the container's
            // input delegates.
            ListItemContainer.InterfaceObject.AddInputDelegate(Interaction);
        }

        public void Initialize(City.Jobs.Data data)
        {
            Data = data;

            // A Title_Key of 0 or less clears the title instead of looking up text.
            if (text_Title != null) { text_Title.SetText(data.Title_Key > 0 ? DataManager.GetText(data.Title_Key) : string.Empty); }
            // The format {0:n0} groups thousands with no decimals, so a Reward_Funds of 12500
            // shows as "$12,500" with the current culture's separator.
            if (text_Reward != null) { text_Reward.SetText("$" + string.Format("{0:n0}", data.Reward_Funds)); }
        }

        private void Interaction(ref POINTER_INFO POINTER)
        {
            if (POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE || POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP)
            {
                // A tap on the row that is already selected does not display the preview again.
                if (ListItemContainer.InterfaceObject.GetScrollList() != null && !ListItemContainer.InterfaceObject.selected)
                {
                    Select(true);
                }
            }

            // This runs for every pointer event, including ones that select nothing, so a selected
            // row reports itself to Selection again on each event.
            CheckDisplayState();
        }

        /// <summary>
        /// Called on every row with one index: only the row at that index stays selected, and it
        /// shows its job in the preview.
        /// </summary>
        public void Select(int index)
        {
            if (gameObject.activeSelf)
            {
                // If the container's Index is 3, Select(3) selects the row and Select(5) deselects
                // it. An inactive row keeps its state.
                Select(ListItemContainer.InterfaceObject.Index == index);
            }
        }

        private void Select(bool state)
        {
            ListItemContainer.InterfaceObject.selected = state;

            if (state && Selection.Preview != null)
            {
                Selection.Preview.Display(Data);
            }

            CheckDisplayState();
        }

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
            }
        }
    }
}
