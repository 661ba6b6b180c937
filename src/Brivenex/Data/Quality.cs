/*
 * Groups the graphics option enums: each setting has its own value set, and Quality picks an
 * overall preset or CUSTOM.
 */
namespace Brivenex.Data
{
    /// <summary>
    /// Texture quality from eighth to full resolution, valued 0 to 3.
    /// </summary>
    public enum Quality_TextureQuality
    {
        EIGHTH_RESOLUTION,
        QUARTER_RESOLUTION,
        HALF_RESOLUTION,
        FULL_RESOLUTION
    }
    public enum Quality_ShadowResolution
    {
        LOW,
        MEDIUM,
        HIGH,
        VERY_HIGH
    }
    public enum Quality_ShadowProjection
    {
        CLOSE_FIT,
        STABLE_FIT
    }
    public enum Quality_ShadowCascades
    {
        OFF,
        TWO,
        FOUR
    }
    public enum Quality_ShadowQuality
    {
        OFF,
        HARD,
        SOFT
    }
    public enum Quality_AnisotropicTextures
    {
        OFF,
        PERTEXTURE,
        FORCED_ON
    }
    public enum Quality_BlendWeights
    {
        LOW,
        MEDIUM,
        HIGH
    }
    /// <summary>
    /// Anti-aliasing off or 2x, 4x or 8x samples, valued 0 to 3.
    /// </summary>
    public enum Quality_AntiAliasing
    {
        OFF,
        AA_2X,
        AA_4X,
        AA_8X
    }
    /// <summary>
    /// CUSTOM is last, value 5, after the five fixed presets.
    /// </summary>
    public enum Quality
    {
        MINIMUM,
        LOW,
        MEDIUM,
        HIGH,
        ULTRA,
        CUSTOM
    }
}
