/*
 * Action slots: main, left, right or targettable; MAIN is the default.
 */
namespace Brivenex.UserInterface
{
    public enum ActionType
    {
        MAIN,
        LEFT,
        RIGHT,
        TARGETTABLE
    }
}
