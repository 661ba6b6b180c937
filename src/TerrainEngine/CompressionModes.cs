namespace TerrainEngine
{
    /// <summary>
    /// How block data is compressed when saved.
    /// </summary>
    public enum CompressionModes : byte
    {
        NONE,
        BEST_COMPRESSION
    }
}
