/*
 * Options menu pages; GENERAL is 0, the default.
 */
namespace Brivenex.UserInterface.Options
{
    public enum Type
    {
        GENERAL,
        VIDEO,
        AUDIO,
        CONTROL_MAPPER,
        CREDITS
    }
}
