using System;
using UnityEngine;
using TerrainEngine;

/// <summary>
/// A random range per axis (rotation in degrees or scale). When Enabled is false every draw gives
/// Min. With UseXOnly the x draw is used on all three axes (uniform scale), and the single-value
/// draws read x; otherwise they read y (the yaw of an orientation).
/// </summary>
[Serializable]
public class RandomInfo
{
    public bool Enabled = false;
    public bool UseXOnly = false;
    public Vector3 Min = Vector3.one;
    public Vector3 Max = Vector3.one;

    /// <summary>
    /// Orders each axis so that Min is not above Max.
    /// </summary>
    public void Init()
    {
        Vector3 a = Min, b = Max;
        Min = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        Max = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
    }

    public void CopyFrom(RandomInfo Other)
    {
        Enabled = Other.Enabled;
        UseXOnly = Other.UseXOnly;
        Min = Other.Min;
        Max = Other.Max;
    }

    private float Axis(int i, float t)
    {
        float a = i == 0 ? Min.x : i == 1 ? Min.y : Min.z;
        float b = i == 0 ? Max.x : i == 1 ? Max.y : Max.z;
        return Enabled ? Mathf.Lerp(a, b, t) : a;
    }

    private int MainAxis
    {
        get { return UseXOnly ? 0 : 1; }
    }

    private Vector3 Make(float x, float y, float z)
    {
        return UseXOnly ? new Vector3(Axis(0, x), Axis(0, x), Axis(0, x)) : new Vector3(Axis(0, x), Axis(1, y), Axis(2, z));
    }

    public Vector3 Random(ref SFastRandom Rand)
    {
        return Make(Rand.randomPosFloat(), Rand.randomPosFloat(), Rand.randomPosFloat());
    }

    public void Random(ref SFastRandom Rand, ref Vector3 Result)
    {
        Result = Random(ref Rand);
    }

    public float RandomF(ref SFastRandom Rand)
    {
        return Axis(MainAxis, Rand.randomPosFloat());
    }

    public float RandomF(NetFastRandom Rand)
    {
        return Axis(MainAxis, (float)Rand.NextDouble());
    }

    /// <summary>
    /// Places a given 0..1 value (e.g. a noise value) in the range of the main axis.
    /// </summary>
    public float RandomF(float Value)
    {
        return Axis(MainAxis, Mathf.Clamp01(Value));
    }

    public float RandomY(float Value)
    {
        return Axis(1, Mathf.Clamp01(Value));
    }

    private static float Column(int x, int z, float Offset)
    {
        return ((float)SimplexNoise.Noise2(x * 0.05 + Offset, z * 0.05 - Offset) + 1f) * 0.5f;
    }

    /// <summary>
    /// Repeatable value for a world column: the same x and z always give the same result.
    /// </summary>
    public float RandomNoise(int x, int z)
    {
        return Axis(MainAxis, Column(x, z, 0));
    }

    public Vector3 RandomNoise3(int x, int z)
    {
        return Make(Column(x, z, 0), Column(x, z, 37.5f), Column(x, z, 71.25f));
    }
}
