/*
 * Trailer areas; NONE is 0 and the default.
 */
namespace Brivenex.Trailer
{
    public enum State
    {
        NONE,
        BUILD_TEAM,
        ENTRY,
        DESK,
        WARDROBE
    }
}
