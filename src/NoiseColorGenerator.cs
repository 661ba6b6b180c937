using UnityEngine;
using TerrainEngine;
/// <summary>
/// Noise color generator.
/// Generate a color by using a 3d noise generator between two colors.
/// This will only be applied on VoxelTypes.SIMPLE and VoxelTypes.AMBIENT types. 
/// </summary>
public class NoiseColorGenerator : IColorGenerator
{
    public float NoiseDetail = 800;
    public Color NoiseMin;
    public Color NormalColor;
    public Color NoiseMax;
    public bool UseY;

    public override Color GenerateColor(float vx, float vy, float vz, int Face, Color AmbientColor)
    {
        // A NoiseDetail of 0 skips the noise, since the noise overload divides by it.
        if (NoiseDetail != 0)
            AmbientColor *= GenerateColor(vx, vy, vz, Vector3.zero);
        else
            AmbientColor *= NormalColor;
        return AmbientColor;
    }

    public override Color GenerateColor(float vx, float vy, float vz, Vector3 Normal)
    {
        var Val = 0f;

        // Second layer at ten times finer scale: NoiseDetail 800 samples x/80. NoiseDetail 1 fixes
        // it to 1. Without UseY, y is held at 30, so the pattern is flat in y.
        float Noise2 = NoiseDetail == 1 ? 1 : PerlinSimplexNoise.noise((vx / (NoiseDetail / 10)), UseY ? vy : 30, (vz / (NoiseDetail / 10))); ;
        float Noise = PerlinSimplexNoise.noise((vx / NoiseDetail), UseY ? vy : 0, (vz / NoiseDetail));
        Val = Noise2 * Noise;
        // Negative values blend toward NoiseMin by -Val, positive toward NoiseMax, and 0 gives
        // NormalColor.
        if (Val >= 0)
            return Color.Lerp(NormalColor, NoiseMax, Val);
        else
            return Color.Lerp(NormalColor, NoiseMin, -Val);
    }

}
