/// <summary>
/// Type filters for the surface height searches: Ground (0) takes any solid voxel and skips
/// fluids, All (255) takes any voxel.
/// </summary>
public enum VoxelTags : byte
{
    Ground = 0,
    All = 255
}
