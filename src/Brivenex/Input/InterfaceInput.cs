/*
 * Maps interface actions of a Rewired player to static events for UI listeners. MenuEvents
 * registers a just-pressed and a just-released callback for each of twelve button actions. When
 * AllowInput is true, each callback raises its matching event with true for a press and false for
 * a release. Input is polled separately and reports only the free-navigation axes, and only when a
 * joystick was the last active controller.
 */
using Rewired;

namespace Brivenex.Input
{
    public class InterfaceInput : UserInput
    {
        public delegate void InterfaceInputEvent(bool state);
        /// <summary>
        /// Carries the two free-navigation axis values read in Input.
        /// </summary>
        public delegate void InterfaceAxisEvent(float valueX, float ValueY);

        /// <summary>
        /// Each bool event receives true on its action's press and false on its release.
        /// </summary>
        public static event InterfaceInputEvent OnActionPrimary;
        public static event InterfaceInputEvent OnActionMain;
        public static event InterfaceInputEvent OnActionLeft;
        public static event InterfaceInputEvent OnActionRight;

        public static event InterfaceInputEvent OnNavigateUp;
        public static event InterfaceInputEvent OnNavigateDown;
        public static event InterfaceInputEvent OnNavigateRight;
        public static event InterfaceInputEvent OnNavigateLeft;

        public static event InterfaceInputEvent OnActionNext;
        public static event InterfaceInputEvent OnActionPrevious;

        public static event InterfaceInputEvent OnToolTips;
        public static event InterfaceInputEvent OnJobsMenu;

        /// <summary>
        /// Raised from Input rather than from a callback, with the raw x and y axis values.
        /// </summary>
        public static event InterfaceAxisEvent OnTargetAxis;

        public override void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
        {
            // Subscribing registers twenty-four callbacks, a press and a release for each action
            // id from Tags. When subscribe is false nothing is registered here and only the base
            // call runs.
            if (subscribe)
            {
                // Pressed
                player.AddInputEventDelegate(OnActionPrimary_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.ACTION_PRIMARY);
                // Released
                player.AddInputEventDelegate(OnActionPrimary_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.ACTION_PRIMARY);

                // Pressed
                player.AddInputEventDelegate(OnActionMain_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.ACTION_MAIN);
                // Released
                player.AddInputEventDelegate(OnActionMain_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.ACTION_MAIN);

                // Pressed
                player.AddInputEventDelegate(OnActionLeft_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.ACTION_LEFT);
                // Released
                player.AddInputEventDelegate(OnActionLeft_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.ACTION_LEFT);

                // Pressed
                player.AddInputEventDelegate(OnActionRight_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.ACTION_RIGHT);
                // Released
                player.AddInputEventDelegate(OnActionRight_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.ACTION_RIGHT);

                // Pressed
                player.AddInputEventDelegate(OnNavigateUp_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.NAVIGATE_UP);
                // Released
                player.AddInputEventDelegate(OnNavigateUp_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.NAVIGATE_UP);

                // Pressed
                player.AddInputEventDelegate(OnNavigateDown_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.NAVIGATE_DOWN);
                // Released
                player.AddInputEventDelegate(OnNavigateDown_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.NAVIGATE_DOWN);

                // Pressed
                player.AddInputEventDelegate(OnNavigateRight_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.NAVIGATE_RIGHT);
                // Released
                player.AddInputEventDelegate(OnNavigateRight_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.NAVIGATE_RIGHT);

                // Pressed
                player.AddInputEventDelegate(OnNavigateLeft_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.NAVIGATE_LEFT);
                // Released
                player.AddInputEventDelegate(OnNavigateLeft_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.NAVIGATE_LEFT);

                // Pressed
                player.AddInputEventDelegate(OnActionNextPress_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.ACTION_NEXT);
                // Released
                player.AddInputEventDelegate(OnActionNextPress_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.ACTION_NEXT);

                // Pressed
                player.AddInputEventDelegate(OnActionPreviousPress_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.ACTION_PREVIOUS);
                // Released
                player.AddInputEventDelegate(OnActionPreviousPress_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.ACTION_PREVIOUS);

                // Pressed
                player.AddInputEventDelegate(OnToolTips_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.TOOL_TIPS);
                // Released
                player.AddInputEventDelegate(OnToolTips_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.TOOL_TIPS);

                // Pressed
                player.AddInputEventDelegate(OnJobsMenu_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.INTERFACE_INPUT.ACTION_JOBS);

                // Released
                player.AddInputEventDelegate(OnJobsMenu_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.INTERFACE_INPUT.ACTION_JOBS);
            }

            // The base call runs after registration, and also when unsubscribing.
            base.MenuEvents(player, mapName, subscribe);
        }

        /// <summary>
        /// This method does not check AllowInput, so OnTargetAxis fires every frame a joystick was
        /// last used, even with zeros when the stick is centred. With a mouse, keyboard or no
        /// controller it raises nothing.
        /// </summary>
        public void Input(Rewired.Player player)
        {
            Controller lastActiveController = player.controllers.GetLastActiveController();

            // Consoles have Joystick
            // Use Joystick axis for target navigation on targeting pieces
            if (lastActiveController != null && lastActiveController.type == ControllerType.Joystick)
            {
                // The axis values are forwarded unchanged, with no dead zone, unlike the 0.1
                // threshold used for design movement.
                float valueX = player.GetAxis((int)Tags.INTERFACE_INPUT.FREE_NAVIGATE_X);
                float valueY = player.GetAxis((int)Tags.INTERFACE_INPUT.FREE_NAVIGATE_Y);

                if (OnTargetAxis != null) OnTargetAxis(valueX, valueY);
            }
        }

        /// <summary>
        /// Press and release of ACTION_PRIMARY are each checked against AllowInput on their own. If
        /// input is turned off while the button is held, listeners see true with no later false.
        /// </summary>
        public void OnActionPrimary_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionPrimary != null) OnActionPrimary(true);
            }
        }
        /// <summary>
        /// The release is the only path that sends false to OnActionPrimary.
        /// </summary>
        public void OnActionPrimary_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionPrimary != null) OnActionPrimary(false);
            }
        }

        /// <summary>
        /// These are the ACTION_MAIN callbacks. OnActionMain listeners get true on press and false
        /// on release, and either is dropped while AllowInput is false.
        /// </summary>
        public void OnActionMain_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionMain != null) OnActionMain(true);
            }
        }
        public void OnActionMain_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionMain != null) OnActionMain(false);
            }
        }

        /// <summary>
        /// These are the ACTION_LEFT callbacks, following the same rule of true on press and false
        /// on release.
        /// </summary>
        public void OnActionLeft_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionLeft != null) OnActionLeft(true);
            }
        }
        /// <summary>
        /// This release of ACTION_LEFT clears the held state for OnActionLeft listeners, provided
        /// AllowInput is still true.
        /// </summary>
        public void OnActionLeft_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionLeft != null) OnActionLeft(false);
            }
        }
        /// <summary>
        /// These are the ACTION_RIGHT callbacks, with the same rule as ACTION_LEFT.
        /// </summary>
        public void OnActionRight_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionRight != null) OnActionRight(true);
            }
        }
        /// <summary>
        /// This release of ACTION_RIGHT sends false to OnActionRight, unless input was disabled
        /// first.
        /// </summary>
        public void OnActionRight_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionRight != null) OnActionRight(false);
            }
        }

        /// <summary>
        /// The four navigation callbacks report discrete button presses. Continuous stick direction
        /// goes through OnTargetAxis in Input instead.
        /// </summary>
        public void OnNavigateUp_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateUp != null) OnNavigateUp(true);
            }
        }
        /// <summary>
        /// Releasing NAVIGATE_UP sends false, so listeners can tell how long the button was held.
        /// </summary>
        public void OnNavigateUp_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateUp != null) OnNavigateUp(false);
            }
        }

        /// <summary>
        /// These are the NAVIGATE_DOWN callbacks, mirroring NAVIGATE_UP.
        /// </summary>
        public void OnNavigateDown_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateDown != null) OnNavigateDown(true);
            }
        }
        public void OnNavigateDown_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateDown != null) OnNavigateDown(false);
            }
        }

        /// <summary>
        /// These are the NAVIGATE_RIGHT callbacks, giving true on press and false on release.
        /// </summary>
        public void OnNavigateRight_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateRight != null) OnNavigateRight(true);
            }
        }
        public void OnNavigateRight_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateRight != null) OnNavigateRight(false);
            }
        }

        /// <summary>
        /// These are the NAVIGATE_LEFT callbacks, mirroring NAVIGATE_RIGHT.
        /// </summary>
        public void OnNavigateLeft_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateLeft != null) OnNavigateLeft(true);
            }
        }
        public void OnNavigateLeft_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateLeft != null) OnNavigateLeft(false);
            }
        }

        /// <summary>
        /// Registered for ACTION_NEXT. The method names carry a Press suffix, but they raise
        /// OnActionNext.
        /// </summary>
        public void OnActionNextPress_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionNext != null) OnActionNext(true);
            }
        }
        /// <summary>
        /// The release sends false to OnActionNext. Like every release here, it is dropped while
        /// AllowInput is false.
        /// </summary>
        public void OnActionNextPress_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionNext != null) OnActionNext(false);
            }
        }

        /// <summary>
        /// Registered for ACTION_PREVIOUS, raising OnActionPrevious with true on press.
        /// </summary>
        public void OnActionPreviousPress_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionPrevious != null) OnActionPrevious(true);
            }
        }
        /// <summary>
        /// The release of ACTION_PREVIOUS sends false to OnActionPrevious.
        /// </summary>
        public void OnActionPreviousPress_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnActionPrevious != null) OnActionPrevious(false);
            }
        }

        /// <summary>
        /// These are the TOOL_TIPS callbacks. OnToolTips gets true on press and false on release,
        /// so listeners can track whether the button is held.
        /// </summary>
        public void OnToolTips_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnToolTips != null) OnToolTips(true);
            }
        }
        public void OnToolTips_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnToolTips != null) OnToolTips(false);
            }
        }

        /// <summary>
        /// Bound to the ACTION_JOBS id, raising OnJobsMenu with true on press.
        /// </summary>
        public void OnJobsMenu_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnJobsMenu != null) OnJobsMenu(true);
            }
        }
        /// <summary>
        /// The release of ACTION_JOBS sends false. It is the last of the twenty-four callbacks
        /// registered in MenuEvents.
        /// </summary>
        public void OnJobsMenu_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnJobsMenu != null) OnJobsMenu(false);
            }
        }
    }
}
