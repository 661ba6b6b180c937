/*
 * Pause menu tabs: general, jobs, map and help.
 */
namespace Brivenex.UserInterface.PauseMenu
{
    public enum Type
    {
        GENERAL,
        JOBS,
        MAP,
        HELP
    }
}
