/*
 * Which way text is offset; RIGHT is 0 and the default.
 */
namespace Brivenex.UserInterface.Text
{
    public enum OffsetDirection
    {
        RIGHT,
        LEFT
    }
}
