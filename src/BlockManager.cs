using TerrainEngine;

/// <summary>
/// Palette ids by name for the generators: None is air (0); Dirt, Grass and Flore are looked up
/// by name when the palette is set (0 when absent).
/// </summary>
public static class BlockManager
{
    public const byte None = 0;
    public static byte Dirt;
    public static byte Grass;
    public static byte Flore;
    private static VoxelInformation[] Palette = new VoxelInformation[0];

    public static void Init(VoxelInformation[] Palette)
    {
        BlockManager.Palette = Palette ?? new VoxelInformation[0];
        Dirt = getBlock("Dirt");
        Grass = getBlock("Grass");
        Flore = getBlock("Flore");
    }

    /// <summary>
    /// Palette id of the named voxel (case-insensitive), 0 when absent.
    /// </summary>
    public static byte getBlock(string Name)
    {
        if (Name == null)
            return 0;
        for (int i = 0; i < Palette.Length; i++)
        {
            if (Palette[i] != null && string.Equals(Palette[i].Name, Name, System.StringComparison.OrdinalIgnoreCase))
                return (byte)i;
        }
        return 0;
    }
}
