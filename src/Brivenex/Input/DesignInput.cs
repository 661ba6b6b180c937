/*
 * Reads a Rewired player's design-mode input each frame and turns it into reticle placement,
 * camera rotation and camera-target movement. It also raises static bool events for direction and
 * for the mouse and alternate buttons. MenuEvents registers pressed and released callbacks for
 * three actions. The follow-mouse pair sets FollowMouse, which Input then reads to pick the
 * rotation source. Input relies on the shared Design, GameCamera and Player instances being
 * present.
 */
using Brivenex.City.Design;

using Rewired;

namespace Brivenex.Input {
    public class DesignInput : UserInput {
        public delegate void DesignInputEvent( bool state );

        public static event DesignInputEvent OnMouseAction;
        public static event DesignInputEvent OnAlternative;

        public static event DesignInputEvent OnMove_FORWARD;
        public static event DesignInputEvent OnMove_BACKWARD;
        public static event DesignInputEvent OnMove_RIGHT;
        public static event DesignInputEvent OnMove_LEFT;

        public static event DesignInputEvent OnRotate_RIGHT;
        public static event DesignInputEvent OnRotate_LEFT;

        public static event DesignInputEvent OnZoom_IN;
        public static event DesignInputEvent OnZoom_OUT;

        /// <summary>
        /// True only while the follow-mouse action is held. Its callbacks set it without checking
        /// AllowInput.
        /// </summary>
        public bool FollowMouse = false;

        public override void MenuEvents( Rewired.Player player, string mapName, bool subscribe ) {
            if (subscribe) {
                // Pressed
                player.AddInputEventDelegate( OnMouseAction_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                    (int) Tags.DESIGN_INPUT.MOUSE_BUTTON );
                // Released
                player.AddInputEventDelegate( OnMouseAction_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,
                    (int) Tags.DESIGN_INPUT.MOUSE_BUTTON );

                // Pressed
                player.AddInputEventDelegate( OnAlternative_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                    (int) Tags.DESIGN_INPUT.ALTERNATE );
                // Released
                player.AddInputEventDelegate( OnAlternative_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,
                    (int) Tags.DESIGN_INPUT.ALTERNATE );

                // Pressed
                player.AddInputEventDelegate( OnFollowMouse_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
                    (int) Tags.DESIGN_INPUT.FOLLOW_MOUSE );
                //Released
                player.AddInputEventDelegate( OnFollowMouse_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased,
                    (int) Tags.DESIGN_INPUT.FOLLOW_MOUSE );
            }

            base.MenuEvents( player, mapName, subscribe );
        }

        /// <summary>
        /// Each frame the order is reticle, then camera rotation, then movement, and all of it
        /// stops when AllowInput is false.
        /// </summary>
        public void Input( Rewired.Player player ) {
            if (AllowInput == false)
                return;

            //Position reticle
            Controller lastActiveController = player.controllers.GetLastActiveController();

            // With no controller used yet the method returns here, so rotation and movement are
            // skipped as well as the reticle.
            if (lastActiveController == null)
                return;

            // Mouse and keyboard place the reticle from the pointer. Any other controller drives
            // it from the reticle axes, which are passed as (y, x).
            if (lastActiveController != null && (lastActiveController.type == ControllerType.Mouse || lastActiveController.type == ControllerType.Keyboard)) {
                Design.Instance.Reticle.PositionCursor();
            }
            else {
                float xPos = player.GetAxis( (int) Tags.DESIGN_INPUT.RETICLE_POSITION_X );
                float yPos = player.GetAxis( (int) Tags.DESIGN_INPUT.RETICLE_POSITION_Y );
                Design.Instance.Reticle.PositionCursor( yPos, xPos );

            }

            #region ROTATE CAMERA
            float rotatePositionX = 0;
            float rotatePositionY = 0;
            // While following the mouse, mouse deltas are halved, e.g. 0.6 gives 0.3. Otherwise
            // the rotate axes are used as read.
            if (FollowMouse) {
                rotatePositionX = (player.GetAxis( (int) Tags.DESIGN_INPUT.ROTATE_CAMERA_MOUSE_X ) * .5f);
                rotatePositionY = (player.GetAxis( (int) Tags.DESIGN_INPUT.ROTATE_CAMERA_MOUSE_Y ) * .5f);
            }
            else {
                rotatePositionX = player.GetAxis( (int) Tags.DESIGN_INPUT.ROTATE_CAMERA_X );
                rotatePositionY = player.GetAxis( (int) Tags.DESIGN_INPUT.ROTATE_CAMERA_Y );
            }

            #region RIGHT - LEFT
            // Both direction events fire every frame with a 0.1 dead zone, so listeners get false
            // once input rests. For example, x = 0.3 sends right true and left false, while x =
            // 0.05 sends false to both.
            if (OnRotate_RIGHT != null)
                OnRotate_RIGHT( rotatePositionX > 0.1f );

            if (OnRotate_LEFT != null)
                OnRotate_LEFT( rotatePositionX < -0.1f );

            #region Move the camera
            // The camera is rotated every frame, including with zero values inside the dead zone.
            Camera.GameCamera.Instance.Rotate( rotatePositionX, rotatePositionY );
            #endregion

            #endregion
            #endregion

            #region MOVE PLAYER
            float movePositionX = player.GetAxis( (int) Tags.DESIGN_INPUT.MOVE_X );
            float movePositionY = player.GetAxis( (int) Tags.DESIGN_INPUT.MOVE_Y );

            // The same 0.1 threshold applies to each movement direction. Forward and backward come
            // from the y axis, right and left from x.
            if (OnMove_FORWARD != null)
                OnMove_FORWARD( movePositionY > 0.1f );

            if (OnMove_BACKWARD != null)
                OnMove_BACKWARD( movePositionY < -0.1f );

            if (OnMove_RIGHT != null)
                OnMove_RIGHT( movePositionX > 0.1f );

            if (OnMove_LEFT != null)
                OnMove_LEFT( movePositionX < -0.1f );

            #region Move the player
            // Movement goes to the camera target as (y, x), and it is sent even when both values
            // are zero.
            Player.Player.Instance.CameraTarget.Move( movePositionY, movePositionX );
            #endregion
            #endregion
        }

        /// <summary>
        /// Mouse and alternate callbacks forward a press as true and a release as false, but only
        /// while AllowInput holds. A release after input is disabled is not reported, so listeners
        /// can be left with true.
        /// </summary>
        public void OnMouseAction_PRESSED( InputActionEventData data ) {
            if (AllowInput) {
                if (OnMouseAction != null) OnMouseAction( true );
            }
        }
        public void OnMouseAction_RELEASED( InputActionEventData data ) {
            if (AllowInput) {
                if (OnMouseAction != null) OnMouseAction( false );
            }
        }

        public void OnAlternative_PRESSED( InputActionEventData data ) {
            if (AllowInput) {
                if (OnAlternative != null) OnAlternative( true );
            }
        }
        public void OnAlternative_RELEASED( InputActionEventData data ) {
            if (AllowInput) {
                if (OnAlternative != null) OnAlternative( false );
            }
        }
        /// <summary>
        /// Unlike the other callbacks, the follow-mouse pair ignores AllowInput, so FollowMouse
        /// keeps tracking the button while input is off.
        /// </summary>
        public void OnFollowMouse_PRESSED( InputActionEventData data ) {
            FollowMouse = true;
        }
        public void OnFollowMouse_RELEASED( InputActionEventData data ) {
            FollowMouse = false;
        }
    }
}
