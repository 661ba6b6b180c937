/*
 * Visual styles for spawning: dissolve, fade or teleport; DISSOLVE is the default.
 */
namespace Brivenex.Effects
{
    public enum SpawnEffect
    {
        DISSOLVE,
        FADE,
        TELEPORT
    }
}
