/*
 * Pedestrian moods; CONTENT, value 0, is the default.
 */
namespace Brivenex.Pedestrian
{
    public enum MoodState
    {
        CONTENT,
        HAPPY,
        VERY_HAPPY,
        LOVE,
        ANGRY,
        VERY_ANGRY,
        CONFUSED,
        SAD
    }
}
