/*
 * What drives a pedestrian: wandering, shopping or hunger; WANDER is the default.
 */
namespace Brivenex.Pedestrian
{
    public enum MotivationState
    {
        WANDER,
        SHOP,
        HUNGER
    }
}
