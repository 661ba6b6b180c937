/*
 * Builds ridged noise with a feedback weight. Ridge turns each sample n into (1 - |n|)² times the
 * running weight and scales it by that octave's spectral weight. It then sets the next weight to
 * twice the signal, clamped to [0, 1]. The spectral weights are recomputed whenever Lacunarity is
 * set; the constructor sets it to 2, giving 1, 0.5, 0.25 and so on.
 */
namespace LibNoise
{
    /// <summary>
    /// Ridged multifractal noise: each octave folds gradient noise into sharp ridges
    /// (1 - |n|, squared) and is weighted by the previous octave's signal, so ridges carry detail
    /// while valleys stay smooth. About [-1, 1].
    /// </summary>
    public class FastRidgedMultifractal : GradientNoiseBasis
    {
        private const int MaxOctaves = 30;
        public double Frequency = 1.0;
        public NoiseQuality NoiseQuality = NoiseQuality.Standard;
        public int Seed = 0;
        public int OctaveCount = 6;
        private double lacunarity;
        private double[] SpectralWeights = new double[MaxOctaves];

        public FastRidgedMultifractal()
        {
            Lacunarity = 2.0;
        }

        public double Lacunarity
        {
            get { return lacunarity; }
            set
            {
                lacunarity = value;
                // Octave i is weighted by frequency^-1, the frequency being Lacunarity^i.
                double Frequency = 1.0;
                // The local Frequency shadows the field, which this loop leaves unchanged.
                for (int i = 0; i < MaxOctaves; i++)
                {
                    SpectralWeights[i] = System.Math.Pow(Frequency, -1.0);
                    Frequency *= value;
                }
            }
        }

        private double Ridge(double Noise, ref double Weight, int Octave)
        {
            double Signal = 1.0 - System.Math.Abs(Noise);
            // With weight 1, n = 0 gives a signal of 1 and a next weight of 1 (2, clamped); n =
            // 0.5 gives 0.25 and a next weight of 0.5, damping the following octave.
            Signal *= Signal * Weight;
            Weight = Signal * 2.0;
            if (Weight > 1.0) Weight = 1.0;
            if (Weight < 0.0) Weight = 0.0;
            return Signal * SpectralWeights[Octave];
        }

        public override double GetValue(double x, double y, double z)
        {
            double Value = 0.0, Weight = 1.0;
            x *= Frequency; y *= Frequency; z *= Frequency;
            // SpectralWeights holds only 30 entries, so the octave count is capped to stay inside
            // it.
            int Octaves = System.Math.Min(OctaveCount, MaxOctaves);
            for (int i = 0; i < Octaves; i++)
            {
                // The mask keeps each octave's seed non-negative.
                Value += Ridge(GradientCoherentNoise(x, y, z, unchecked(Seed + i) & 0x7fffffff, NoiseQuality), ref Weight, i);
                x *= lacunarity; y *= lacunarity; z *= lacunarity;
            }
            // The summed signal is stretched by 1.25 and shifted down by 1, so a sum of 0.8
            // becomes 0.
            return (Value * 1.25) - 1.0;
        }

        public override double GetValue(double x, double z)
        {
            double Value = 0.0, Weight = 1.0;
            x *= Frequency; z *= Frequency;
            int Octaves = System.Math.Min(OctaveCount, MaxOctaves);
            for (int i = 0; i < Octaves; i++)
            {
                Value += Ridge(GradientCoherentNoise(x, z, unchecked(Seed + i) & 0x7fffffff, NoiseQuality), ref Weight, i);
                x *= lacunarity; z *= lacunarity;
            }
            return (Value * 1.25) - 1.0;
        }
    }
}
