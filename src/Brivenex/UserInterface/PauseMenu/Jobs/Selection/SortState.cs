/*
 * Job list sort orders by title or reward, ascending first.
 */
namespace Brivenex.UserInterface.PauseMenu.Jobs.Selection
{
    public enum SortState
    {
        ASCENDING_TITLE,
        DESCENDING_TITLE,
        ASCENDING_REWARD,
        DESCENDING_REWARD
    }
}
