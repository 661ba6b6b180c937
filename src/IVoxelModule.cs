/// <summary>
/// Base of the noise-graph nodes that choose a voxel type per point. The palette resolves voxel
/// names to ids once, through InitPalette.
/// </summary>
public abstract class IVoxelModule
{
    public delegate byte GetVoxelIdFromName(string Name);

    public virtual void Init()
    {

    }

    public virtual void InitPalette(GetVoxelIdFromName Function)
    {

    }

    public virtual byte GetVoxelId(BiomeData Biomes)
    {
        return 0;
    }
}
