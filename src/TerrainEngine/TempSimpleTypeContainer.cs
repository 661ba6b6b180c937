namespace TerrainEngine
{
    /// <summary>
    /// Per-thread scratch for chunk meshers of simple objects: the objects read from a chunk and a
    /// generator reseeded per object.
    /// </summary>
    public class TempSimpleTypeContainer : IPoolable
    {
        public FList<BiomeData.SimpleTempObject> Objects = new FList<BiomeData.SimpleTempObject>(128);
        public NetFastRandom FastRandom = new NetFastRandom();

        public override void Clear()
        {
            Objects.ClearFast();
        }
    }
}
