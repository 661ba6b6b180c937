/// <summary>
/// Type filter for the surface height searches: Ground (0) takes any solid voxel and skips
/// fluids.
/// </summary>
public enum VoxelTags : byte
{
    Ground = 0
}
