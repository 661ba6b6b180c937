/*
 * Item menu sort orders; NONE comes last, value 6, so the default 0 is ASCENDING_NAME.
 */
namespace Brivenex.UserInterface.ItemMenu.Selection
{
    public enum SortState
    {
        ASCENDING_NAME,
        DESCENDING_NAME,
        ASCENDING_VALUE,
        DESCENDING_VALUE,
        ASCENDING_INFLUENCE,
        DESCENDING_INFLUENCE,
        NONE
    }
}
