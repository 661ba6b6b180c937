using UnityEngine;

/// <summary>
/// Value-type xorshift generator; pass it by ref so the state advances. InitSeed restarts it, so
/// the same seed always gives the same sequence.
/// </summary>
public struct SFastRandom
{
    private ulong State;

    public SFastRandom(long Seed)
    {
        State = 0;
        InitSeed(Seed);
    }

    public void InitSeed(long Seed)
    {
        State = (ulong)Seed * 6364136223846793005UL + 1442695040888963407UL;
        if (State == 0)
            State = 1;
    }

    private uint Next()
    {
        if (State == 0)
            State = 1442695040888963407UL;
        State ^= State << 13;
        State ^= State >> 7;
        State ^= State << 17;
        return (uint)(State >> 32);
    }

    /// <summary>
    /// Value in [0, Max); 0 when Max is not positive.
    /// </summary>
    public int randomIntAbs(int Max)
    {
        return Max <= 0 ? 0 : (int)(Next() % (uint)Max);
    }

    /// <summary>
    /// Signed value in (-Max, Max).
    /// </summary>
    public int randomInt(int Max)
    {
        int v = randomIntAbs(Max);
        return (Next() & 1) == 0 ? v : -v;
    }

    /// <summary>
    /// Value in [0, 1].
    /// </summary>
    public float randomPosFloat()
    {
        return Next() / (float)uint.MaxValue;
    }

    /// <summary>
    /// Value in [-1, 1].
    /// </summary>
    public float randomFloat()
    {
        return randomPosFloat() * 2f - 1f;
    }

    /// <summary>
    /// Moves V by up to Amplitude on x and on z.
    /// </summary>
    public void randomVector3fXZ(ref Vector3 V, float Amplitude)
    {
        V.x += randomFloat() * Amplitude;
        V.z += randomFloat() * Amplitude;
    }
}
