/*
 * Pedestrian movement steps; THINKING is 0, the default.
 */
namespace Brivenex.Pedestrian
{
    public enum MotionState
    {
        THINKING,
        MOVE_TO_POINT,
        GO_HOME,
        ENTER_STRUCTURE,
        EXIT_STRUCTURE,
        MOVE_TO_SIT,
        ROTATE_TO_SIT
    }
}
