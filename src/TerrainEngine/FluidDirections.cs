namespace TerrainEngine
{
    /// <summary>
    /// Flow directions of a fluid cell, combinable as flags.
    /// </summary>
    [System.Flags]
    public enum FluidDirections : byte
    {
        NONE = 0,
        LEFT = 1,
        RIGHT = 2,
        FORWARD = 4,
        BACKWARD = 8,
        BOTTOM = 16
    }
}
