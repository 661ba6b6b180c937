/*
 * Computes seeded gradient noise for the noise modules. A fixed table of 256 sphere vectors is
 * built once when the class loads. GradientCoherentNoise finds the lattice cell around a point,
 * blends its fractional position by the chosen quality and interpolates the corner values.
 * GradientNoise gives each corner value: it hashes the corner with the seed to pick a table vector
 * and dots that vector with the offset from the corner. The 2-D forms do the same on x and z with
 * four corners instead of eight.
 */
namespace LibNoise
{
    /// <summary>
    /// Gradient (Perlin) noise on an integer lattice. Each lattice corner hashes, with the seed, to
    /// one of 256 unit gradient vectors; the noise at a point blends the corners' gradient dot
    /// offsets. Values lie about in [-1, 1].
    /// </summary>
    public abstract class GradientNoiseBasis : IModule
    {
        /// <summary>
        /// These multipliers mix the corner coordinates and the seed into one hash; ShiftNoiseGen
        /// is the shift VectorIndex uses to fold high bits down.
        /// </summary>
        protected const int XNoiseGen = 1619;
        protected const int YNoiseGen = 31337;
        protected const int ZNoiseGen = 6971;
        protected const int SeedNoiseGen = 1013;
        protected const int ShiftNoiseGen = 8;

        /// <summary>
        /// 256 gradient vectors of four components (x, y, z, unused), spread evenly over the unit
        /// sphere and shuffled by a fixed generator, so every run gets the same table.
        /// </summary>
        public static readonly double[] RandomVectors = MakeRandomVectors();

        private static double[] MakeRandomVectors()
        {
            double[] Vectors = new double[256 * 4];
            int[] Order = new int[256];
            uint State = 0x9E3779B9;
            for (int i = 0; i < 256; i++)
                Order[i] = i;
            // A Fisher-Yates shuffle driven by a linear congruential step from a fixed start
            // state, so the order is identical on every run.
            for (int i = 255; i > 0; i--)
            {
                State = State * 1664525 + 1013904223;
                int j = (int)((State >> 8) % (uint)(i + 1));
                int t = Order[i]; Order[i] = Order[j]; Order[j] = t;
            }
            // Points of a Fibonacci spiral cover the sphere evenly.
            double GoldenAngle = System.Math.PI * (3.0 - System.Math.Sqrt(5.0));
            for (int i = 0; i < 256; i++)
            {
                // Each vector is placed by its shuffled index: y steps from 1 - 1/256 down to -1 +
                // 1/256, and the radius sqrt(1 - y²) keeps it on the unit sphere; index 0 gives y
                // ≈ 0.996.
                double y = 1.0 - (Order[i] + 0.5) * 2.0 / 256.0;
                double r = System.Math.Sqrt(1.0 - y * y);
                double a = GoldenAngle * Order[i];
                Vectors[(i << 2)] = System.Math.Cos(a) * r;
                Vectors[(i << 2) + 1] = y;
                Vectors[(i << 2) + 2] = System.Math.Sin(a) * r;
                // The unused fourth slot keeps a stride of four, so a vector's table index is its
                // number shifted left by 2.
                Vectors[(i << 2) + 3] = 0.0;
            }
            return Vectors;
        }

        private static double Blend(double t, NoiseQuality Quality)
        {
            switch (Quality)
            {
                case NoiseQuality.Low:
                    return t;
                case NoiseQuality.High:
                    return Math.SCurve5(t);
                default:
                    return Math.SCurve3(t);
            }
        }

        protected double GradientCoherentNoise(double x, double y, double z, int Seed, NoiseQuality Quality)
        {
            // This is a floor, so -0.5 gives -1. At 0 or a negative whole number it gives one
            // less, e.g. -2 gives -3 with a fraction of 1, which blends fully to the upper corner,
            // the same result as a fraction of 0 there.
            int x0 = (x > 0.0 ? (int)x : (int)x - 1);
            int y0 = (y > 0.0 ? (int)y : (int)y - 1);
            int z0 = (z > 0.0 ? (int)z : (int)z - 1);
            int x1 = x0 + 1, y1 = y0 + 1, z1 = z0 + 1;

            double xs = Blend(x - x0, Quality);
            double ys = Blend(y - y0, Quality);
            double zs = Blend(z - z0, Quality);

            // Interpolates along x on four edges, then along y, then along z.
            double ix0 = Math.LinearInterpolate(GradientNoise(x, y, z, x0, y0, z0, Seed), GradientNoise(x, y, z, x1, y0, z0, Seed), xs);
            double ix1 = Math.LinearInterpolate(GradientNoise(x, y, z, x0, y1, z0, Seed), GradientNoise(x, y, z, x1, y1, z0, Seed), xs);
            double iy0 = Math.LinearInterpolate(ix0, ix1, ys);
            ix0 = Math.LinearInterpolate(GradientNoise(x, y, z, x0, y0, z1, Seed), GradientNoise(x, y, z, x1, y0, z1, Seed), xs);
            ix1 = Math.LinearInterpolate(GradientNoise(x, y, z, x0, y1, z1, Seed), GradientNoise(x, y, z, x1, y1, z1, Seed), xs);
            double iy1 = Math.LinearInterpolate(ix0, ix1, ys);
            return Math.LinearInterpolate(iy0, iy1, zs);
        }

        /// <summary>
        /// The 2-D form: the 3-D noise on the plane y = 0, from the four corners around (x, z).
        /// </summary>
        protected double GradientCoherentNoise(double x, double z, int Seed, NoiseQuality Quality)
        {
            int x0 = (x > 0.0 ? (int)x : (int)x - 1);
            int z0 = (z > 0.0 ? (int)z : (int)z - 1);
            int x1 = x0 + 1, z1 = z0 + 1;

            double xs = Blend(x - x0, Quality);
            double zs = Blend(z - z0, Quality);

            double ix0 = Math.LinearInterpolate(GradientNoise(x, z, x0, z0, Seed), GradientNoise(x, z, x1, z0, Seed), xs);
            double ix1 = Math.LinearInterpolate(GradientNoise(x, z, x0, z1, Seed), GradientNoise(x, z, x1, z1, Seed), xs);
            return Math.LinearInterpolate(ix0, ix1, zs);
        }

        private static int VectorIndex(long Hash)
        {
            // The int hash arrives sign-extended, so it is cut back to 32 bits, its high bits are
            // xored down, and the low byte picks one of 256 vectors.
            Hash &= 0xffffffff;
            Hash ^= (Hash >> ShiftNoiseGen);
            return (int)(Hash & 0xff) << 2;
        }

        protected static double GradientNoise(double fx, double fy, double fz, int ix, int iy, int iz, int Seed)
        {
            unchecked
            {
                int i = VectorIndex(XNoiseGen * ix + YNoiseGen * iy + ZNoiseGen * iz + SeedNoiseGen * Seed);
                // The dot of the corner's gradient with the offset from that corner is scaled by
                // 2.12; it is 0 at the corner itself.
                return (RandomVectors[i] * (fx - ix) + RandomVectors[i + 1] * (fy - iy) + RandomVectors[i + 2] * (fz - iz)) * 2.12;
            }
        }

        protected static double GradientNoise(double fx, double fz, int ix, int iz, int Seed)
        {
            unchecked
            {
                int i = VectorIndex(XNoiseGen * ix + ZNoiseGen * iz + SeedNoiseGen * Seed);
                return (RandomVectors[i] * (fx - ix) + RandomVectors[i + 2] * (fz - iz)) * 2.12;
            }
        }
    }
}
