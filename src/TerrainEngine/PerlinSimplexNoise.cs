namespace TerrainEngine
{
    /// <summary>
    /// Float front of SimplexNoise, values in [-1, 1].
    /// </summary>
    public static class PerlinSimplexNoise
    {
        public static float noise(float x, float y)
        {
            return (float)SimplexNoise.Noise2(x, y);
        }

        public static float noise(float x, float y, float z)
        {
            return (float)SimplexNoise.Noise(x, y, z);
        }
    }
}
