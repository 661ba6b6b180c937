/*
 * Easing curves for effects: linear, or back easing in or out.
 */
namespace Brivenex.Effects
{
    public enum Easetype
    {
        LINEAR,
        EASE_IN_BACK,
        EASE_OUT_BACK
    }
}
