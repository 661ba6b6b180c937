/*
 * Groups Rewired action ids into four enums, one per input class: menu, camera, interface and
 * design. Casting a member to int yields its action id, so code reading one class's actions can
 * name them through that class's enum.
 */
namespace Brivenex.Input
{
    /// <summary>
    /// Rewired action ids by input class. Each value is the BrivenexActions constant of the same
    /// action, so the two can never drift apart.
    /// </summary>
    public static class Tags
    {
        public enum MENU_INPUT
        {
            /// <summary>
            /// Enum initializers must be compile-time constants, so every BrivenexActions member
            /// used here is a constant integer, and renaming or removing one stops this file
            /// compiling.
            /// </summary>
            NAVIGATE_VERTICAL_POSITIVE = BrivenexActions.NavigateVertical,
            NAVIGATE_HORIZONTAL_POSITIVE = BrivenexActions.NavigateHorizontal,
            CONFIRM = BrivenexActions.Confirm,
            CANCEL = BrivenexActions.Cancel,
            FILTER_NEXT = BrivenexActions.FilterNext,
            FILTER_PREVIOUS = BrivenexActions.FilterPrevious,
            EXIT = BrivenexActions.Exit,
            ROTATE_VERTICAL = BrivenexActions.RotateVertical,
            ROTATE_HORIZONTAL = BrivenexActions.RotateHorizontal
        }

        public enum CAMERA_INPUT
        {
            CAMERA_ROTATE_AXIS_X = BrivenexActions.LookHorizontal,
            CAMERA_ROTATE_AXIS_Y = BrivenexActions.LookVertical,
            /// <summary>
            /// A member's name need not match its action: CAMERA_ROTATE_IN carries the LockRotation
            /// id.
            /// </summary>
            CAMERA_ROTATE_IN = BrivenexActions.LockRotation,
            CAMERA_ZOOM = BrivenexActions.CameraZoom
        }

        /// <summary>
        /// ACTION_JOBS is the jobs-menu shortcut, which Rewired files under System.
        /// </summary>
        public enum INTERFACE_INPUT
        {
            ACTION_PRIMARY = BrivenexActions.ActionPrimary,
            ACTION_MAIN = BrivenexActions.ActionMain,
            ACTION_LEFT = BrivenexActions.ActionLeft,
            ACTION_RIGHT = BrivenexActions.ActionRight,
            NAVIGATE_UP = BrivenexActions.NavigateUp,
            NAVIGATE_DOWN = BrivenexActions.NavigateDown,
            NAVIGATE_RIGHT = BrivenexActions.NavigateRight,
            NAVIGATE_LEFT = BrivenexActions.NavigateLeft,
            ACTION_PREVIOUS = BrivenexActions.ActionPrevious,
            ACTION_NEXT = BrivenexActions.ActionNext,
            TOOL_TIPS = BrivenexActions.ToolTips,
            ACTION_JOBS = BrivenexActions.JobsMenu,
            /// <summary>
            /// FREE_NAVIGATE_X and FREE_NAVIGATE_Y carry the TargetHorizontal and TargetVertical
            /// ids.
            /// </summary>
            FREE_NAVIGATE_X = BrivenexActions.TargetHorizontal,
            FREE_NAVIGATE_Y = BrivenexActions.TargetVertical
        }

        public enum DESIGN_INPUT
        {
            RETICLE_POSITION_X = BrivenexActions.ReticleMovementX,
            RETICLE_POSITION_Y = BrivenexActions.ReticleMovementY,
            ALTERNATE = BrivenexActions.Alternative,
            MOVE_X = BrivenexActions.TargetMovementX,
            MOVE_Y = BrivenexActions.TargetMovementY,
            MOUSE_BUTTON = BrivenexActions.MouseAction,
            ROTATE_CAMERA_X = BrivenexActions.TargetRotationX,
            ROTATE_CAMERA_Y = BrivenexActions.TargetRotationY,
            FOLLOW_MOUSE = BrivenexActions.FollowMouse,
            /// <summary>
            /// These are separate members bound to the _Mouse rotation actions, apart from
            /// ROTATE_CAMERA_X and ROTATE_CAMERA_Y.
            /// </summary>
            ROTATE_CAMERA_MOUSE_X = BrivenexActions.TargetRotationX_Mouse,
            ROTATE_CAMERA_MOUSE_Y = BrivenexActions.TargetRotationY_Mouse
        }
    }
}
