/*
 * Sums OctaveCount samples of gradient noise. The point is scaled once by Frequency, then by
 * Lacunarity after each octave, while the amplitude starts at 1 and is multiplied by Persistence.
 * With the defaults the amplitudes run 1, 0.5, 0.25 and so on, summing to 1.96875 over six
 * octaves.
 */
namespace LibNoise
{
    /// <summary>
    /// Fractal gradient noise: OctaveCount octaves summed with falling amplitude. Each octave
    /// multiplies the frequency by Lacunarity and the amplitude by Persistence. About [-1, 1].
    /// </summary>
    public class FastNoise : GradientNoiseBasis
    {
        public double Frequency = 1.0;
        public double Lacunarity = 2.0;
        public double Persistence = 0.5;
        public int OctaveCount = 6;
        public int Seed = 0;
        public NoiseQuality NoiseQuality = NoiseQuality.Standard;

        public FastNoise()
        {
        }

        public FastNoise(int Seed)
        {
            this.Seed = Seed;
        }

        public override double GetValue(double x, double y, double z)
        {
            double Value = 0.0, Amplitude = 1.0;
            x *= Frequency; y *= Frequency; z *= Frequency;
            for (int Octave = 0; Octave < OctaveCount; Octave++)
            {
                // Each octave uses seed Seed + octave, so the octaves differ; unchecked makes that
                // sum wrap rather than throw, even in a checked build.
                Value += GradientCoherentNoise(x, y, z, unchecked(Seed + Octave), NoiseQuality) * Amplitude;
                x *= Lacunarity; y *= Lacunarity; z *= Lacunarity;
                Amplitude *= Persistence;
            }
            return Value;
        }

        public override double GetValue(double x, double z)
        {
            double Value = 0.0, Amplitude = 1.0;
            x *= Frequency; z *= Frequency;
            for (int Octave = 0; Octave < OctaveCount; Octave++)
            {
                Value += GradientCoherentNoise(x, z, unchecked(Seed + Octave), NoiseQuality) * Amplitude;
                x *= Lacunarity; z *= Lacunarity;
                Amplitude *= Persistence;
            }
            return Value;
        }
    }
}
