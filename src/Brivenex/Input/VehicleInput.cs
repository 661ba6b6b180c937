/*
 * Vehicle input layer whose MenuEvents registers no Rewired handlers and only forwards to
 * UserInput; no event uses the declared VehicleInputEvent delegate.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivenex.Input
{
    public class VehicleInput : UserInput
    {
        #region Delegates
        public delegate void VehicleInputEvent(bool state);
        #endregion
        #region Events
        #endregion
        #region Subscription

        public override void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
        {
            if (subscribe)
            {

            }

            // THIS MUST OCCUR LAST! //
            base.MenuEvents(player, mapName, subscribe);
        }
        #endregion
        #region Event Handlers
        #endregion
    }
}
