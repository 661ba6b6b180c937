namespace Brivenex.City.Infrastructure.Road
{
    /// <summary>
    /// Debris shape of an intersection: TURN_ and THREEWAY_ carry the section's TurnType times 90.
    /// NONE for strips and empty positions.
    /// </summary>
    public enum FractureState
    {
        NONE,
        TURN_0,
        TURN_90,
        TURN_180,
        TURN_270,
        THREEWAY_0,
        THREEWAY_90,
        THREEWAY_180,
        THREEWAY_270,
        FOURWAY
    }
}
