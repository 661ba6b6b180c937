/*
 * Reshapes a source module's output with a keyed curve. ConvertTo copies the time, value and both
 * tangents of each Unity key into CustomKeyFrame. Every GetValue form samples the source and
 * passes the result through Evaluate.
 */
using UnityEngine;

namespace LibNoise.Modifiers
{
    /// <summary>
    /// Maps the source's value through a curve of keys (Hermite segments, as Unity evaluates an
    /// AnimationCurve), clamped to the first and last key.
    /// </summary>
    public class AnimationCurveOutput : IModule
    {
        public IModule SourceModule;
        public CustomKeyFrame[] Keys;

        public AnimationCurveOutput()
        {
        }

        public static void ConvertTo(Keyframe[] keys, ref CustomKeyFrame[] frames)
        {
            // The target array is replaced, and only time, value and the two tangents are copied
            // from each key.
            frames = new CustomKeyFrame[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                frames[i].time = keys[i].time;
                frames[i].value = keys[i].value;
                frames[i].inTangent = keys[i].inTangent;
                frames[i].outTangent = keys[i].outTangent;
            }
        }

        private double Evaluate(double t)
        {
            // Without keys, the value passes through unchanged.
            if (Keys == null || Keys.Length == 0)
                return t;
            if (t <= Keys[0].time)
                return Keys[0].value;
            int Last = Keys.Length - 1;
            if (t >= Keys[Last].time)
                return Keys[Last].value;
            // A linear scan finds the first key at or after t, which needs keys sorted by time; it
            // stops before running past the last key because t is below that key's time.
            int i = 1;
            while (Keys[i].time < t)
                i++;
            CustomKeyFrame k0 = Keys[i - 1], k1 = Keys[i];
            double dt = k1.time - k0.time;
            double s = (t - k0.time) / dt;
            double s2 = s * s, s3 = s2 * s;
            // This is a cubic Hermite curve with tangents scaled by the segment length: keys (0,
            // 0) and (1, 1) with flat tangents give 0.5 at t = 0.5, since both value weights are
            // 0.5 there.
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
                + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }

        public override double GetValue(double x, double y, double z)
        {
            return Evaluate(SourceModule.GetValue(x, y, z));
        }

        public override double GetValue(double x, double z)
        {
            return Evaluate(SourceModule.GetValue(x, z));
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return Evaluate(SourceModule.GetValue(x, y, z, Modules));
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            return Evaluate(SourceModule.GetValue(x, z, Modules));
        }
    }
}
