/*
 * Each time this object is enabled, sets the teleport list item's control state to disabled, then
 * turns its control on or off depending on whether the city's vehicles currently include a
 * trailer.
 */
using UnityEngine;
using Brivenex.UserInterface.Item;
using Rewired;

using Brivenex.City;

namespace Brivenex.UserInterface
{
    public class TrailerCheck : MonoBehaviour
    {

        [SerializeField]
        public ListItem listItem_Teleport;

        //--------------------------------------
        // Mono
        //--------------------------------------

        private void OnEnable()
        {
            listItem_Teleport.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            CheckForTrailer();
        }

        //--------------------------------------
        // Methods
        //--------------------------------------

        private void CheckForTrailer()
        {
            // Rechecked on every enable, so the item follows whether a trailer exists at that
            // moment.
            if (CityControl.Instance.Vehicles.Trailer != null)
            {
                listItem_Teleport.SetControl(true);
            }
            else listItem_Teleport.SetControl(false);
        }
    }
}
