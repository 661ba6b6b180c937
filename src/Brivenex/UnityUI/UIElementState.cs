/*
 * Element states as single bits, so NORMAL | OVER is 3; NONE is 0.
 */
namespace Brivenex.UnityUI
{

    public enum UIElementState
    {
        NONE = 0,
        NORMAL = 1 << 0,
        OVER = 1 << 1,
        ACTIVE = 1 << 2,
        DISABLED = 1 << 3
    }

}
