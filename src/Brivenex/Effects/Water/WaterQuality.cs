/*
 * Water quality with explicit values, so LOW, listed last, is 0 and the default.
 */
namespace Brivenex.Effects.Water
{
    public enum WaterQuality
    {
        HIGH = 2,
        MEDIUM = 1,
        LOW = 0
    }
}
