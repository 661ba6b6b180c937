namespace LibNoise
{
    /// <summary>
    /// How lattice values are blended: linearly, with a cubic or with a quintic S-curve.
    /// </summary>
    public enum NoiseQuality
    {
        Low,
        Standard,
        High,
    }
}
