/*
 * Carries an internal data name and a list of chunk references for a fluid build action.
 */
using UnityEngine;

namespace TerrainEngine
{
    public class AdvancedFastFluidBuildGroup : IAction
    {
        public string InternalDataName;
        public FList<TerrainChunkRef> Chunks;
    }
}
