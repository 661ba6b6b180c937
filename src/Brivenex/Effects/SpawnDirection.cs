/*
 * Whether a spawn effect plays in or out; IN is the default.
 */
namespace Brivenex.Effects
{
    public enum SpawnDirection
    {
        IN,
        OUT
    }
}
