/*
 * Overhead icon kinds; NONE is 0 and the default.
 */
namespace Brivenex.UserInterface.Overhead
{
    public enum IconType
    {
        NONE,
        MOOD,
        STRUCTURE,
        PLAYER_ACTION,
        CURRENCY,
        JOB,
        RANK
    }
}
