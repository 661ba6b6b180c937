/// <summary>
/// Seeded xorshift generator shared by reference; calls are locked, so one instance may serve
/// several threads.
/// </summary>
public class FastRandom
{
    private uint State;

    public FastRandom(int Seed)
    {
        State = (uint)Seed * 2654435761u ^ 0x9E3779B9u;
        if (State == 0)
            State = 1;
    }

    private uint NextUInt()
    {
        lock (this)
        {
            State ^= State << 13;
            State ^= State >> 17;
            State ^= State << 5;
            return State;
        }
    }

    /// <summary>
    /// Value in [0, Max); 0 when Max is not positive.
    /// </summary>
    public int randomIntAbs(int Max)
    {
        return Max <= 0 ? 0 : (int)(NextUInt() % (uint)Max);
    }

    /// <summary>
    /// Signed value in (-Max, Max).
    /// </summary>
    public int randomInt(int Max)
    {
        int v = randomIntAbs(Max);
        return (NextUInt() & 1) == 0 ? v : -v;
    }
}
