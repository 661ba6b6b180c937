/*
 * Wardrobe sort orders; NONE sits in the middle at value 2.
 */
namespace Brivenex.UserInterface.Wardrobe.Selection
{
    public enum SortState
    {
        ASCENDING_NAME,
        DESCENDING_NAME,
        NONE,
        ASCENDING_VALUE,
        DESCENDING_VALUE
    }
}
