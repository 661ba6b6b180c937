using TerrainEngine;

namespace Brivenex.TerrainEngineExpanded
{
    /// <summary>
    /// Object processor for objects placed by hand: it generates nothing from noise, so its blocks
    /// hold only what ModifyPoint puts there.
    /// </summary>
    public class HandPlacedProcessor : GameObjectProcessor
    {
        public override IWorldGenerator GetGenerator ()
        {
            return null;
        }
    }
}
