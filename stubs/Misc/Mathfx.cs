// Stand-in for Mathfx (community interpolation helpers): the two functions src calls.
using UnityEngine;

public static class Mathfx
{
    public static float Hermite(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, value * value * (3f - 2f * value));
    }

    public static float interpolateLinear(float start, float end, float value)
    {
        return start + (end - start) * value;
    }
}
