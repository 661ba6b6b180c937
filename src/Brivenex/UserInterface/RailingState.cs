/*
 * Railing settings: on, left, right or off; ON is 0, the default.
 */
namespace Brivenex.UserInterface
{
    public enum RailingState
    {
        ON,
        LEFT,
        RIGHT,
        OFF
    }
}
