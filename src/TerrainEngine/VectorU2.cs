namespace TerrainEngine
{
    /// <summary>
    /// Pair of unsigned shorts: an index and its weight when choosing among candidate objects.
    /// </summary>
    public struct VectorU2
    {
        public ushort x;
        public ushort y;
    }
}
