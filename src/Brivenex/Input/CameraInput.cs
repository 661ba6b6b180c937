/*
 * Turns camera actions from a Rewired player into camera and player changes. Input, meant to be
 * polled each frame, rotates and zooms the shared GameCamera and can turn the Player to match it.
 * MenuEvents hooks pressed and released callbacks that raise the static OnLockCamera event. Both
 * paths do nothing while AllowInput is false.
 */
using Rewired;

namespace Brivenex.Input
{
    public class CameraInput : UserInput
    {
        public delegate void CameraInputEvent(bool state);

        public static event CameraInputEvent OnLockCamera;

        public override void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
        {
            if (subscribe)
            {
                // Pressed
                player.AddInputEventDelegate(OnLockCamera_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, 80);
                // Released
                player.AddInputEventDelegate(OnLockCamera_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, 80);
            }
            else
            {
                // When unsubscribing, listeners receive false, so they are not left believing the
                // lock button is still held.
                if (OnLockCamera != null) OnLockCamera(false);
            }

            base.MenuEvents(player, mapName, subscribe);
        }

        public void Input(Rewired.Player player)
        {
            // Returning here also skips the zoom at the end, not just rotation.
            if (AllowInput == false) return;

            // Check if input is touching UI, if its not allow camera movement
            if (UIManager.instance.DidAnyPointerHitUI() == false)
            {
                float rotH = player.GetAxis((int)Tags.CAMERA_INPUT.CAMERA_ROTATE_AXIS_X);
                float rotV = player.GetAxis((int)Tags.CAMERA_INPUT.CAMERA_ROTATE_AXIS_Y);

                // Invert
                rotV *= -1;

                // With the rotate button held, only the camera turns. Otherwise any nonzero axis
                // also sets the player's rotation to the camera's yaw after the turn, so the
                // player faces where the camera looks. Vertical input arrives negated, e.g. 0.5
                // becomes -0.5.
                if (player.GetButton((int)Tags.CAMERA_INPUT.CAMERA_ROTATE_IN))
                {
					Camera.GameCamera.Instance.Rotate(rotH, rotV);
                }
                else
                {
                    if (rotH != 0 || rotV != 0)
                    {
                        Camera.GameCamera.Instance.Rotate(rotH, rotV);
                        Player.Player.Instance.SetRotation(Camera.GameCamera.Instance.transform.eulerAngles.y);
                    }              
                }
            }

            // Zoom is applied even when the pointer is over UI, because only the rotation block
            // depends on the UI check.
            Camera.GameCamera.Instance.UpdateCamera(player.GetAxis((int)Tags.CAMERA_INPUT.CAMERA_ZOOM));
        }

        public void OnLockCamera_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnLockCamera != null) OnLockCamera(true);
            }
        }
        public void OnLockCamera_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                if (OnLockCamera != null) OnLockCamera(false);
            }
        }
    }
}
