/*
 * Sums several octaves of gradient coherent noise, folding each sample by absolute value before
 * weighting and adding it. Coordinates are scaled by Frequency first and by Lacunarity after every
 * octave. The amplitude is multiplied by Persistence each pass, and each octave uses its own seed
 * offset from Seed. All four GetValue overloads run this loop, and parameters can be set through
 * the properties or the matching Set methods.
 */
namespace LibNoise
{
    public class Billow: GradientNoiseBasis
    {
        /// <summary>
        /// Defaults give six octaves, each at twice the frequency and half the amplitude of the
        /// last; this OctaveCount assignment replaces the field initializer's 1, which runs first.
        /// </summary>
        public Billow()
        {
            Frequency = 1.0;
            Lacunarity = 2.0;
            OctaveCount = 6;
            Persistence = 0.5;
            this.NoiseQuality = LibNoise.NoiseQuality.Standard;
            Seed = 0;
        }

        public double Frequency { get; set; }
        public double Persistence { get; set; }
        public NoiseQuality NoiseQuality { get; set; }
        public int Seed { get; set; }
        public double Lacunarity { get; set; }

        public void SetSeed(int Seed)
        {
            this.Seed = Seed;
        }
        public void SetFrequency(double Frequency)
        {
            this.Frequency = Frequency;
        }
        public void SetPersistence(double Persistence)
        {
            this.Persistence = Persistence;
        }
        public void SetLacunarity(double Lacunarity)
        {
            this.Lacunarity = Lacunarity;
        }
        public void SetOctaveCount(int OctaveCount)
        {
            this.OctaveCount = OctaveCount;
        }

        /// <summary>
        /// Number of loop passes in GetValue; zero or a negative count skips the loop, so every
        /// call returns 0.5.
        /// </summary>
        public int OctaveCount = 1;

        public override double GetValue(double x, double y, double z)
        {
            double Value = 0.0;
            double Signal = 0.0;
            // Octave weight: 1, then Persistence, then its square, and so on; at 0.5 the six
            // default octaves weigh 1, 0.5, 0.25, 0.125, 0.0625, 0.03125.
            double CurPersistence = 1.0;
            x *= Frequency;
            y *= Frequency;
            z *= Frequency;
            for (int OctaveCt = 0; OctaveCt < OctaveCount; OctaveCt++)
            {
                // Seed plus octave index is a long, masked to 32 bits and cast back to int, which
                // wraps in the default unchecked context: Seed int.MaxValue at octave 1 gives
                // int.MinValue.
                Signal = GradientCoherentNoise(x, y, z, (int)((Seed + (uint)OctaveCt) & 0xffffffff), this.NoiseQuality);
                // The absolute value makes negative and positive samples alike, creasing the
                // output where the noise crosses zero; the rescale sends 0 to -1 and magnitude 1
                // to 1.
                Signal = 2.0 * System.Math.Abs(Signal) - 1.0;
                Value += Signal * CurPersistence;
                x *= Lacunarity;
                y *= Lacunarity;
                z *= Lacunarity;
                CurPersistence *= Persistence;
            }
            Value += 0.5;
            return Value;
        }
        public override double GetValue(double x, double z)
        {
            double Value = 0.0;
            double Signal = 0.0;
            double CurPersistence = 1.0;
            x *= Frequency;
            z *= Frequency;
            for (int OctaveCt = 0; OctaveCt < OctaveCount; OctaveCt++)
            {
                Signal = GradientCoherentNoise(x, z, (int)((Seed + (uint)OctaveCt) & 0xffffffff), this.NoiseQuality);
                Signal = 2.0 * System.Math.Abs(Signal) - 1.0;
                Value += Signal * CurPersistence;
                x *= Lacunarity;
                z *= Lacunarity;
                CurPersistence *= Persistence;
            }
            Value += 0.5;
            return Value;
        }
        /// <summary>
        /// Modules plays no part in the result.
        /// </summary>
        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            double Value = 0.0;
            double Signal = 0.0;
            double CurPersistence = 1.0;
            x *= Frequency;
            y *= Frequency;
            z *= Frequency;
            for (int OctaveCt = 0; OctaveCt < OctaveCount; OctaveCt++)
            {
                Signal = GradientCoherentNoise(x, y, z, (int)((Seed + (uint)OctaveCt) & 0xffffffff), this.NoiseQuality);
                Signal = 2.0 * System.Math.Abs(Signal) - 1.0;
                Value += Signal * CurPersistence;
                x *= Lacunarity;
                y *= Lacunarity;
                z *= Lacunarity;
                CurPersistence *= Persistence;
            }
            Value += 0.5;
            return Value;
        }
        public override double GetValue(double x, double z, BiomeData Modules)
        {
            double Value = 0.0;
            double Signal = 0.0;
            double CurPersistence = 1.0;
            x *= Frequency;
            z *= Frequency;
            {
                long seed = 0;
                for (int OctaveCt = 0; OctaveCt < OctaveCount; OctaveCt++)
                {
                    seed = (Seed + (uint)OctaveCt) & 0xffffffff;
                    Signal = GradientCoherentNoise(x, z, (int)seed, this.NoiseQuality);
                    Signal = 2.0 * System.Math.Abs(Signal) - 1.0;
                    Value += Signal * CurPersistence;
                    x *= Lacunarity;
                    z *= Lacunarity;
                    CurPersistence *= Persistence;
                }
            }
            Value += 0.5;
            return Value;
        }
    }
}
