/*
 * Turns menu actions of a Rewired player into static events through callbacks alone, with no
 * polled Input method. MenuEvents registers press and release callbacks for navigation, confirm,
 * cancel, filter, exit and two rotation axes. Each callback raises its event only while AllowInput
 * is true. Navigation and button events carry true on press and false on release, while rotation
 * events carry a float of -1, 1 or 0.
 */
using Rewired;

namespace Brivenex.Input
{
    public class MenuInput : UserInput
    {
        public delegate void MenuInputEvent(bool state);
        /// <summary>
        /// Rotation events send a direction value rather than a held flag.
        /// </summary>
        public delegate void MenuInputAxisEvent(float value);

        /// <summary>
        /// Each positive and negative navigation pair is driven by one action, through its positive
        /// and negative sides.
        /// </summary>
        public static event MenuInputEvent OnNavigateVerticalPositive;
        public static event MenuInputEvent OnNavigateVerticalNegative;
		public static event MenuInputEvent OnNavigateHorizontalPositive;
		public static event MenuInputEvent OnNavigateHorizontalNegative;

        public static event MenuInputEvent OnConfirm;
        public static event MenuInputEvent OnCancel;
        public static event MenuInputEvent OnFilterNext;
        public static event MenuInputEvent OnFilterPrevious;

        public static event MenuInputEvent OnExit;

        /// <summary>
        /// Receives -1 for the positive side, 1 for the negative side and 0 on release of either
        /// side.
        /// </summary>
        public static event MenuInputAxisEvent OnRotateVertical;
		public static event MenuInputAxisEvent OnRotateHorizontal;

		public override void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
		{
			// Vertical navigation uses the single action NAVIGATE_VERTICAL_POSITIVE, and
			// horizontal navigation uses NAVIGATE_HORIZONTAL_POSITIVE. The positive side of each
			// goes to the Positive callbacks, and the negative side, through the NegativeButton
			// event types, goes to the Negative ones. Rotation binds its press callbacks to
			// AxisActive and NegativeAxisActive rather than just-pressed types, and its releases
			// to ButtonJustReleased and NegativeButtonJustReleased. When subscribe is false
			// nothing is registered here.
			if (subscribe)
			{
				// Pressed
				player.AddInputEventDelegate(OnNavigateVerticalPositive_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.MENU_INPUT.NAVIGATE_VERTICAL_POSITIVE);
				// Released
				player.AddInputEventDelegate(OnNavigateVerticalPositive_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.NAVIGATE_VERTICAL_POSITIVE);
				// Pressed
				player.AddInputEventDelegate(OnNavigateVerticalNegative_PRESSED, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustPressed, (int)Tags.MENU_INPUT.NAVIGATE_VERTICAL_POSITIVE);
				// Released
				player.AddInputEventDelegate(OnNavigateVerticalNegative_RELEASED, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustReleased, (int)Tags.MENU_INPUT.NAVIGATE_VERTICAL_POSITIVE);

				// Pressed
				player.AddInputEventDelegate(OnNavigateHorizontalPositive_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.MENU_INPUT.NAVIGATE_HORIZONTAL_POSITIVE);
				// Released
				player.AddInputEventDelegate(OnNavigateHorizontalPositive_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.NAVIGATE_HORIZONTAL_POSITIVE);
				// Pressed
				player.AddInputEventDelegate(OnNavigateHorizontalNegative_PRESSED, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustPressed, (int)Tags.MENU_INPUT.NAVIGATE_HORIZONTAL_POSITIVE);
				// Released
				player.AddInputEventDelegate(OnNavigateHorizontalNegative_RELEASED, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustReleased, (int)Tags.MENU_INPUT.NAVIGATE_HORIZONTAL_POSITIVE);


				// Pressed
				player.AddInputEventDelegate(OnConfirm_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.MENU_INPUT.CONFIRM);
				// Released
				player.AddInputEventDelegate(OnConfirm_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.CONFIRM);

				// Pressed
				player.AddInputEventDelegate(OnCancel_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.MENU_INPUT.CANCEL);
				// Released
				player.AddInputEventDelegate(OnCancel_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.CANCEL);

				// Pressed
				player.AddInputEventDelegate(OnFilterNext_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.MENU_INPUT.FILTER_NEXT);
				// Released
				player.AddInputEventDelegate(OnFilterNext_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.FILTER_NEXT);

				// Pressed
				player.AddInputEventDelegate(OnFilterPrevious_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.MENU_INPUT.FILTER_PREVIOUS);
				// Released
				player.AddInputEventDelegate(OnFilterPrevious_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.FILTER_PREVIOUS);

				// Pressed
				player.AddInputEventDelegate(OnExit_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, (int)Tags.MENU_INPUT.EXIT);
				// Released
				player.AddInputEventDelegate(OnExit_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.EXIT);


                // Pressed
                player.AddInputEventDelegate(OnRotateVerticalPositive_PRESSED, UpdateLoopType.Update, InputActionEventType.AxisActive, (int)Tags.MENU_INPUT.ROTATE_VERTICAL);
                // Released
                player.AddInputEventDelegate(OnRotateVerticalPositive_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.ROTATE_VERTICAL);
                // Pressed
                player.AddInputEventDelegate(OnRotateVerticalNegative_PRESSED, UpdateLoopType.Update, InputActionEventType.NegativeAxisActive, (int)Tags.MENU_INPUT.ROTATE_VERTICAL);
                // Released
                player.AddInputEventDelegate(OnRotateVerticalNegative_RELEASED, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustReleased, (int)Tags.MENU_INPUT.ROTATE_VERTICAL);


                // Pressed
                player.AddInputEventDelegate(OnRotateHorizontalPositive_PRESSED, UpdateLoopType.Update, InputActionEventType.AxisActive, (int)Tags.MENU_INPUT.ROTATE_HORIZONTAL);
                // Released
                player.AddInputEventDelegate(OnRotateHorizontalPositive_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, (int)Tags.MENU_INPUT.ROTATE_HORIZONTAL);
                // Pressed
                player.AddInputEventDelegate(OnRotateHorizontalNegative_PRESSED, UpdateLoopType.Update, InputActionEventType.NegativeAxisActive, (int)Tags.MENU_INPUT.ROTATE_HORIZONTAL);
                // Released
                player.AddInputEventDelegate(OnRotateHorizontalNegative_RELEASED, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustReleased, (int)Tags.MENU_INPUT.ROTATE_HORIZONTAL);

            }

            // The base call runs after registration, and also when unsubscribing.
            base.MenuEvents(player, mapName, subscribe);
		}

        /// <summary>
        /// Fired by the positive side of NAVIGATE_VERTICAL_POSITIVE. It sends true on press, and
        /// the release below sends false.
        /// </summary>
        public void OnNavigateVerticalPositive_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateVerticalPositive != null) OnNavigateVerticalPositive(true);
            }
        }
        public void OnNavigateVerticalPositive_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateVerticalPositive != null) OnNavigateVerticalPositive(false);
            }
        }

        /// <summary>
        /// Fired by the negative side of the same vertical action, through
        /// NegativeButtonJustPressed.
        /// </summary>
        public void OnNavigateVerticalNegative_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateVerticalNegative != null) OnNavigateVerticalNegative(true);
            }
        }
        /// <summary>
        /// Fired by NegativeButtonJustReleased on the vertical action. It is dropped if AllowInput
        /// turned false while held, which leaves listeners at true.
        /// </summary>
        public void OnNavigateVerticalNegative_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnNavigateVerticalNegative != null) OnNavigateVerticalNegative(false);
            }
        }

		/// <summary>
		/// Positive side of NAVIGATE_HORIZONTAL_POSITIVE, giving true on press and false on
		/// release.
		/// </summary>
		public void OnNavigateHorizontalPositive_PRESSED(InputActionEventData data)
		{
			if (AllowInput)
			{
				if (OnNavigateHorizontalPositive != null) OnNavigateHorizontalPositive(true);
			}
		}
		public void OnNavigateHorizontalPositive_RELEASED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnNavigateHorizontalPositive != null) OnNavigateHorizontalPositive(false);
			}
		}

		/// <summary>
		/// Negative side of the same horizontal action, wired through the NegativeButton event
		/// types.
		/// </summary>
		public void OnNavigateHorizontalNegative_PRESSED(InputActionEventData data)
		{
			if (AllowInput)
			{
				if (OnNavigateHorizontalNegative != null) OnNavigateHorizontalNegative(true);
			}
		}
		public void OnNavigateHorizontalNegative_RELEASED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnNavigateHorizontalNegative != null) OnNavigateHorizontalNegative(false);
			}
		}

		/// <summary>
		/// These are the CONFIRM callbacks, giving true on press and false on release while
		/// AllowInput is true.
		/// </summary>
		public void OnConfirm_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnConfirm != null) OnConfirm(true);
            }
        }
        public void OnConfirm_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnConfirm != null) OnConfirm(false);
            }
        }

        /// <summary>
        /// These are the CANCEL callbacks, with the same press and release rule.
        /// </summary>
        public void OnCancel_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnCancel != null) OnCancel(true);
            }
        }
        public void OnCancel_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnCancel != null) OnCancel(false);
            }
        }

        /// <summary>
        /// These are the FILTER_NEXT callbacks, raising OnFilterNext.
        /// </summary>
        public void OnFilterNext_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnFilterNext != null) OnFilterNext(true);
            }
        }
        public void OnFilterNext_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnFilterNext != null) OnFilterNext(false);
            }
        }

        /// <summary>
        /// These are the FILTER_PREVIOUS callbacks, raising OnFilterPrevious.
        /// </summary>
        public void OnFilterPrevious_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnFilterPrevious != null) OnFilterPrevious(true);
            }
        }
        public void OnFilterPrevious_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnFilterPrevious != null) OnFilterPrevious(false);
            }
        }

        /// <summary>
        /// These are the EXIT callbacks. The release sends false like the other buttons.
        /// </summary>
        public void OnExit_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnExit != null) OnExit(true);
            }
        }
        public void OnExit_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnExit != null) OnExit(false);
            }
        }


		#region Rotation
		/// <summary>
		/// Bound to the positive, axis-active side of ROTATE_VERTICAL, yet it sends -1. The sign is
		/// flipped, so positive input reaches listeners as -1.
		/// </summary>
		public void OnRotateVerticalPositive_PRESSED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateVertical != null) OnRotateVertical(-1);
			}
		}
		/// <summary>
		/// Releasing the positive side resets the value to 0.
		/// </summary>
		public void OnRotateVerticalPositive_RELEASED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateVertical != null) OnRotateVertical(0);
			}
		}

		/// <summary>
		/// The negative side of ROTATE_VERTICAL sends 1, the mirror of the positive case.
		/// </summary>
		public void OnRotateVerticalNegative_PRESSED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateVertical != null) OnRotateVertical(1);
			}
		}

		/// <summary>
		/// Either release sends 0, so listeners see rotation stop whichever side was held.
		/// </summary>
		public void OnRotateVerticalNegative_RELEASED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateVertical != null) OnRotateVertical(0);
			}
		}

		/// <summary>
		/// Horizontal rotation flips the sign the same way, so the positive side of
		/// ROTATE_HORIZONTAL sends -1.
		/// </summary>
		public void OnRotateHorizontalPositive_PRESSED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateHorizontal != null) OnRotateHorizontal(-1);
			}
		}
		/// <summary>
		/// Releasing the positive horizontal side sends 0.
		/// </summary>
		public void OnRotateHorizontalPositive_RELEASED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateHorizontal != null) OnRotateHorizontal(0);
			}
		}

		/// <summary>
		/// The negative side of ROTATE_HORIZONTAL sends 1.
		/// </summary>
		public void OnRotateHorizontalNegative_PRESSED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateHorizontal != null) OnRotateHorizontal(1);
			}
		}
		/// <summary>
		/// If AllowInput goes false during a rotation, this 0 is not sent, so listeners keep the
		/// last -1 or 1.
		/// </summary>
		public void OnRotateHorizontalNegative_RELEASED(InputActionEventData data)
		{
			if (AllowInput)
			{
                if (OnRotateHorizontal != null) OnRotateHorizontal(0);
			}
		}
		#endregion
	}
}
