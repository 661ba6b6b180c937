/// <summary>
/// The output node of a voxel-type graph: the voxel id of a point is the one its Input gives.
/// </summary>
public class VoxelTypeOuput : IVoxelModule
{
    public IVoxelModule Input;

    public override byte GetVoxelId(BiomeData Biomes)
    {
        return Input != null ? Input.GetVoxelId(Biomes) : (byte)0;
    }
}
