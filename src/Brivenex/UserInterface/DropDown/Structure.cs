using UnityEngine;

namespace Brivenex.UserInterface.DropDown
{
    /// <summary>
    /// The structure-type drop-down of the design screen. While an entrance is being picked its
    /// entries are locked.
    /// </summary>
    public class Structure : MonoBehaviour
    {
        /// <summary>
        /// Enables or disables every entry, inactive ones included.
        /// </summary>
        public void SetItemStates(bool state)
        {
            foreach (Item.Item item in GetComponentsInChildren<Item.Item>(true))
            {
                item.SetControl(state);
            }
        }

        /// <summary>
        /// An entry's pick: the design becomes that StructureType and its cost is shown again.
        /// </summary>
        public void SetStructureType(int type)
        {
            Brivenex.City.Design.Design.Instance.Blueprint.StructureType = (Brivenex.City.Structure.StructureType)type;
            Brivenex.City.Design.Design.Instance.UpdateDesignCost();
        }
    }
}
