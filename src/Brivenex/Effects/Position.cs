/*
 * Anchor for an effect; DEFAULT is 0, then top, center, bottom.
 */
namespace Brivenex.Effects
{
    public enum Position
    {
        DEFAULT,
        TOP,
        CENTER,
        BOTTOM
    }
}
