namespace TerrainEngine
{
    /// <summary>
    /// Allowed counts per axis (voxels per chunk, chunks per block); the value is the count.
    /// </summary>
    public enum VoxelSizes : byte
    {
        SIZE_4 = 4,
        SIZE_8 = 8,
        SIZE_16 = 16,
        SIZE_32 = 32,
        SIZE_64 = 64,
        SIZE_128 = 128
    }
}
