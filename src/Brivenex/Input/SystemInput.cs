/*
 * Converts Rewired button presses into static, parameterless system events for saving, loading and
 * opening menus. When subscribing, MenuEvents registers one ButtonJustPressed handler per action
 * and then defers to the base; releases are never reported. QuickSave and QuickLoad are dropped
 * while AllowInput is false, but the four menu handlers raise their events regardless of that
 * flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivenex.Input
{
    public class SystemInput : UserInput
    {
        #region Delegates
        /// <summary>
        /// Takes no state argument, unlike the scanner events, because only the press is listened
        /// for.
        /// </summary>
        public delegate void SystemInputEvent();
        #endregion
        #region Events
        public static event SystemInputEvent OnQuickSave;
        public static event SystemInputEvent OnQuickLoad;
        public static event SystemInputEvent OnPauseMenu;
        public static event SystemInputEvent OnJobsMenu;
        public static event SystemInputEvent OnMapMenu;
        public static event SystemInputEvent OnHelpMenu;
        #endregion
        #region Subscription
        /// <summary>
        /// Only presses are registered, so holding a button fires its event once. With subscribe
        /// false this override adds nothing and only calls the base.
        /// </summary>
        public override void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
        {
            if (subscribe)
            {
                player.AddInputEventDelegate(this.QuickSave, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 7);
                player.AddInputEventDelegate(this.QuickLoad, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 8);

                player.AddInputEventDelegate(this.PauseMenu, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 6);

                player.AddInputEventDelegate(this.JobsMenu, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 92);
                player.AddInputEventDelegate(this.MapMenu, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 93);
                player.AddInputEventDelegate(this.HelpMenu, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 95);
            }

            // THIS MUST OCCUR LAST! //
            base.MenuEvents(player, mapName, subscribe);
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Gated by AllowInput, so a quick save is not raised while input is blocked; QuickLoad
        /// below is gated the same way.
        /// </summary>
        public void QuickSave(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (SystemInput.OnQuickSave != null)
                    SystemInput.OnQuickSave();
        }
        public void QuickLoad(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (SystemInput.OnQuickLoad != null)
                    SystemInput.OnQuickLoad();
        }

        /// <summary>
        /// Not gated by AllowInput: the pause, jobs, map and help events below are raised even
        /// while other input is blocked.
        /// </summary>
        public void PauseMenu(Rewired.InputActionEventData data)
        {
            if (SystemInput.OnPauseMenu != null)
                SystemInput.OnPauseMenu();
        }

        public void JobsMenu(Rewired.InputActionEventData data)
        {
            if (SystemInput.OnJobsMenu != null)
                SystemInput.OnJobsMenu();
        }

        public void MapMenu(Rewired.InputActionEventData data)
        {
            if (SystemInput.OnMapMenu != null)
                SystemInput.OnMapMenu();
        }

        public void HelpMenu(Rewired.InputActionEventData data)
        {
            if (SystemInput.OnHelpMenu != null)
                SystemInput.OnHelpMenu();
        }
        #endregion
    }
}
