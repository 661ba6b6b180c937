/*
 * Blueprint list sort orders, ascending then descending for name, type and value, valued 0 to 5.
 */
using UnityEngine;

namespace Brivenex.UserInterface.Blueprint.Selection
{
    public enum SortState
    {
        ASCENDING_NAME,
        DESCENDING_NAME,
        ASCENDING_TYPE,
        DESCENDING_TYPE,
        ASCENDING_VALUE,
        DESCENDING_VALUE
    }
}
