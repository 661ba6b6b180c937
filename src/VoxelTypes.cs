/// <summary>
/// How a palette voxel is drawn. EMPTY is 0, the same value as the air voxel id.
/// </summary>
public enum VoxelTypes : byte
{
    EMPTY = 0,
    OPAQUE = 1,
    TRANSLUCENT = 2,
    FLUID = 3,
    SPRITE = 4,
    COLORED = 5,
    SIMPLE = 6,
    AMBIENT = 7
}
