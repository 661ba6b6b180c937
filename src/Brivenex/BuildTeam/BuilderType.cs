/*
 * Lists the kinds of builder; STRUCTURE is value 0 and so the default.
 */
using UnityEngine;

namespace Brivenex.BuildTeam
{
    public enum BuilderType
    {
        STRUCTURE,
        ROAD,
        SIDEWALK,
        INFRASTRUCTURE,
        BUILDANAUT
    }
}
