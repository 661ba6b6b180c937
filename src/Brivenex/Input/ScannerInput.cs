/*
 * Turns Rewired button actions into static press and release events for the scanner controls. When
 * asked to subscribe, MenuEvents registers a pair of handlers per control on the given Rewired
 * player. For actions that carry two directions, the positive direction uses
 * ButtonJustPressed/Released and the opposite direction uses the Negative variants of the same
 * action id. Each handler checks the inherited AllowInput flag and then raises the matching static
 * event, with true on press and false on release. Because the events are static, every subscriber
 * hears input from every ScannerInput instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivenex.Input
{
    /// <summary>
    /// Input layer for scanner mode; it declares no state of its own and relies on AllowInput and
    /// MenuEvents from UserInput.
    /// </summary>
    public class ScannerInput : UserInput
    {
        #region Delegates
        /// <summary>
        /// Signature shared by every scanner event: state is true when the button goes down and
        /// false when it comes back up, so a listener can track held buttons by pairing the two
        /// calls.
        /// </summary>
        public delegate void ScannerInputEvent(bool state);
        #endregion
        #region Events
        /// <summary>
        /// Each event below is raised by exactly two handlers, its _PRESSED and _RELEASED methods,
        /// and neither raises it when it has no subscribers.
        /// </summary>
        public static event ScannerInputEvent OnStepForward;
        public static event ScannerInputEvent OnStepBackward;
        public static event ScannerInputEvent OnSideActionRight;
        public static event ScannerInputEvent OnSideActionLeft;
        public static event ScannerInputEvent OnPositionForward;
        public static event ScannerInputEvent OnPositionBackward;
        public static event ScannerInputEvent OnPositionRight;
        public static event ScannerInputEvent OnPositionLeft;
        public static event ScannerInputEvent OnPositionUp;
        public static event ScannerInputEvent OnPositionDown;
        public static event ScannerInputEvent OnConfirm;
        public static event ScannerInputEvent OnCancel;
        public static event ScannerInputEvent OnNextType;
        public static event ScannerInputEvent OnPreviousType;
        #endregion
        #region Subscription
        /// <summary>
        /// Registers the handlers only when subscribe is true; with subscribe false this override
        /// adds or removes nothing and goes straight to the base call. All registrations run in the
        /// Update loop, and mapName is not used here, only passed on.
        /// </summary>
        public override void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
        {
            if (subscribe)
            {
                // Action 47 carries two controls: the positive button press and release drive
                // StepForward and the negative side drives StepBackward, so one binding yields two
                // independent events.
                player.AddInputEventDelegate(this.StepForward_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 47);
                player.AddInputEventDelegate(this.StepForward_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 47);
                player.AddInputEventDelegate(this.StepBackward_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustPressed, 47);
                player.AddInputEventDelegate(this.StepBackward_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustReleased, 47);

                // Same positive/negative split on action 52: positive is the right side action,
                // negative the left.
                player.AddInputEventDelegate(this.SideActionRight_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 52);
                player.AddInputEventDelegate(this.SideActionRight_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 52);
                player.AddInputEventDelegate(this.SideActionLeft_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustPressed, 52);
                player.AddInputEventDelegate(this.SideActionLeft_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustReleased, 52);

                // Actions 54 and 55 are each split into two directions the same way: 54 into
                // forward and backward, 55 into right and left.
                player.AddInputEventDelegate(this.PositionForward_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 54);
                player.AddInputEventDelegate(this.PositionForward_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 54);
                player.AddInputEventDelegate(this.PositionBackward_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustPressed, 54);
                player.AddInputEventDelegate(this.PositionBackward_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustReleased, 54);
                player.AddInputEventDelegate(this.PositionRight_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 55);
                player.AddInputEventDelegate(this.PositionRight_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 55);
                player.AddInputEventDelegate(this.PositionLeft_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustPressed, 55);
                player.AddInputEventDelegate(this.PositionLeft_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.NegativeButtonJustReleased, 55);
                // Up and down do not share an action: each has its own id (58 and 65) and uses
                // only the plain ButtonJustPressed/Released events.
                player.AddInputEventDelegate(this.PositionUp_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 58);
                player.AddInputEventDelegate(this.PositionUp_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 58);
                player.AddInputEventDelegate(this.PositionDown_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 65);
                player.AddInputEventDelegate(this.PositionDown_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 65);

                // Confirm, cancel and the type cycling below are single-direction buttons on their
                // own action ids, each with a press and a release handler.
                player.AddInputEventDelegate(this.Confirm_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 60);
                player.AddInputEventDelegate(this.Confirm_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 60);
                player.AddInputEventDelegate(this.Cancel_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 61);
                player.AddInputEventDelegate(this.Cancel_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 61);

                player.AddInputEventDelegate(this.NextType_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 62);
                player.AddInputEventDelegate(this.NextType_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 62);
                player.AddInputEventDelegate(this.PreviousType_PRESSED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, 63);
                player.AddInputEventDelegate(this.PreviousType_RELEASED, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, 63);
            }

            // THIS MUST OCCUR LAST! //
            base.MenuEvents(player, mapName, subscribe);
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Every handler below follows this shape: nothing is raised while AllowInput is false, and
        /// the null check keeps an event with no listeners from throwing when invoked. Releases are
        /// filtered too, so a listener that got true before AllowInput turned false receives no
        /// false for that press.
        /// </summary>
        public void StepForward_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnStepForward != null)
                    ScannerInput.OnStepForward(true);
        }

        /// <summary>
        /// Release counterpart of StepForward_PRESSED; raises false so listeners can end whatever
        /// the press started.
        /// </summary>
        public void StepForward_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnStepForward != null)
                    ScannerInput.OnStepForward(false);
        }

        /// <summary>
        /// Fires from the negative side of action 47, so pushing the other way reports as a
        /// separate StepBackward press.
        /// </summary>
        public void StepBackward_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnStepBackward != null)
                    ScannerInput.OnStepBackward(true);
        }

        /// <summary>
        /// Negative-side release of action 47.
        /// </summary>
        public void StepBackward_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnStepBackward != null)
                    ScannerInput.OnStepBackward(false);
        }

        /// <summary>
        /// Positive side of action 52.
        /// </summary>
        public void SideActionRight_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnSideActionRight != null)
                    ScannerInput.OnSideActionRight(true);
        }

        public void SideActionRight_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnSideActionRight != null)
                    ScannerInput.OnSideActionRight(false);
        }

        /// <summary>
        /// Negative side of action 52.
        /// </summary>
        public void SideActionLeft_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnSideActionLeft != null)
                    ScannerInput.OnSideActionLeft(true);
        }

        public void SideActionLeft_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnSideActionLeft != null)
                    ScannerInput.OnSideActionLeft(false);
        }

        /// <summary>
        /// Positive side of action 54.
        /// </summary>
        public void PositionForward_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionForward != null)
                    ScannerInput.OnPositionForward(true);
        }

        public void PositionForward_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionForward != null)
                    ScannerInput.OnPositionForward(false);
        }

        /// <summary>
        /// Negative side of action 54.
        /// </summary>
        public void PositionBackward_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionBackward != null)
                    ScannerInput.OnPositionBackward(true);
        }

        public void PositionBackward_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionBackward != null)
                    ScannerInput.OnPositionBackward(false);
        }

        /// <summary>
        /// Positive side of action 55.
        /// </summary>
        public void PositionRight_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionRight != null)
                    ScannerInput.OnPositionRight(true);
        }

        public void PositionRight_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionRight != null)
                    ScannerInput.OnPositionRight(false);
        }

        /// <summary>
        /// Negative side of action 55.
        /// </summary>
        public void PositionLeft_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionLeft != null)
                    ScannerInput.OnPositionLeft(true);
        }

        public void PositionLeft_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionLeft != null)
                    ScannerInput.OnPositionLeft(false);
        }

        /// <summary>
        /// Driven by action 58 alone.
        /// </summary>
        public void PositionUp_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionUp != null)
                    ScannerInput.OnPositionUp(true);
        }

        public void PositionUp_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionUp != null)
                    ScannerInput.OnPositionUp(false);
        }

        /// <summary>
        /// Driven by action 65 alone; nothing here ties it to PositionUp, so listeners may see both
        /// held at once.
        /// </summary>
        public void PositionDown_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionDown != null)
                    ScannerInput.OnPositionDown(true);
        }

        public void PositionDown_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPositionDown != null)
                    ScannerInput.OnPositionDown(false);
        }

        /// <summary>
        /// Driven by action 60.
        /// </summary>
        public void Confirm_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnConfirm != null)
                    ScannerInput.OnConfirm(true);
        }

        public void Confirm_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnConfirm != null)
                    ScannerInput.OnConfirm(false);
        }

        /// <summary>
        /// Driven by action 61.
        /// </summary>
        public void Cancel_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnCancel != null)
                    ScannerInput.OnCancel(true);
        }

        public void Cancel_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnCancel != null)
                    ScannerInput.OnCancel(false);
        }

        /// <summary>
        /// Driven by action 62; NextType and PreviousType are separate actions, not two sides of
        /// one.
        /// </summary>
        public void NextType_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnNextType != null)
                    ScannerInput.OnNextType(true);
        }

        public void NextType_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnNextType != null)
                    ScannerInput.OnNextType(false);
        }

        public void PreviousType_PRESSED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPreviousType != null)
                    ScannerInput.OnPreviousType(true);
        }

        public void PreviousType_RELEASED(Rewired.InputActionEventData data)
        {
            if (this.AllowInput)
                if (ScannerInput.OnPreviousType != null)
                    ScannerInput.OnPreviousType(false);
        }
        #endregion
    }
}
