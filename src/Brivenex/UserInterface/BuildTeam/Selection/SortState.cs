/*
 * Build team list sort orders by level or name, ascending first.
 */
using UnityEngine;

namespace Brivenex.UserInterface.BuildTeam.Selection
{
    public enum SortState
    {
        ASCENDING_LEVEL,
        DESCENDING_LEVEL,
        ASCENDING_NAME,
        DESCENDING_NAME
    }
}
