namespace TerrainEngine
{
    /// <summary>
    /// Voxel storage of a block: types only, or types with a volume per voxel.
    /// </summary>
    public enum TerrainDataType : byte
    {
        TYPE_DATA,
        TYPE_VOLUME_DATA
    }
}
