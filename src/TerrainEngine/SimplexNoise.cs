/*
 * Builds a shuffled 0-255 permutation once, stored twice over in 512 entries, and uses it to pick
 * a gradient for each lattice corner of the simplex around a point. Noise2 and Noise skew the
 * input to find the simplex that contains it, then add the falloff-weighted gradient contributions
 * of its three or four corners and scale the sum.
 */
namespace TerrainEngine
{
    /// <summary>
    /// 2D and 3D simplex noise with values in [-1, 1]. The gradient table is built once from a
    /// fixed seed, so results are the same in every run.
    /// </summary>
    public static class SimplexNoise
    {
        /// <summary>
        /// Doubled so that nested lookups such as ii + 1 + Perm[...] reach at most 511 without
        /// wrapping.
        /// </summary>
        private static int[] Perm;

        /// <summary>
        /// Twelve 3D gradient vectors of three ints each; Corner picks one by taking the hash
        /// modulo 12.
        /// </summary>
        private static readonly int[] Grad3 =
        {
            1, 1, 0, -1, 1, 0, 1, -1, 0, -1, -1, 0,
            1, 0, 1, -1, 0, 1, 1, 0, -1, -1, 0, -1,
            0, 1, 1, 0, -1, 1, 0, 1, -1, 0, -1, -1
        };

        static SimplexNoise()
        {
            Initialize();
        }

        public static void Initialize()
        {
            // Once the table exists, further calls do nothing.
            if (Perm != null)
                return;
            int[] p = new int[256];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            uint s = 1013904223u;
            // Fisher-Yates shuffle driven by a 32-bit linear congruential step whose uint
            // arithmetic wraps around; j always falls in [0, i].
            for (int i = 255; i > 0; i--)
            {
                s = s * 1664525u + 1013904223u;
                int j = (int)(s >> 8) % (i + 1);
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            int[] Table = new int[512];
            for (int i = 0; i < 512; i++)
                Table[i] = p[i & 255];
            // Assigned only after the table is fully filled.
            Perm = Table;
        }

        private static int Floor(double v)
        {
            int i = (int)v;
            // The cast truncates toward zero, so negative non-integers need one less: -1.5 gives i
            // = -1, then -2.
            return v < i ? i - 1 : i;
        }

        private static double Corner(int g, double x, double y, double z, double r)
        {
            // The contribution is zero outside radius sqrt(r). Inside it, the result is t to the
            // fourth power times the gradient's dot product with the offset. Noise2 passes z = 0,
            // so only the x and y parts of the gradient count.
            double t = r - x * x - y * y - z * z;
            if (t < 0)
                return 0;
            g = (g % 12) * 3;
            t *= t;
            return t * t * (Grad3[g] * x + Grad3[g + 1] * y + Grad3[g + 2] * z);
        }

        public static double Noise2(double x, double y)
        {
            const double F2 = 0.36602540378443865, G2 = 0.21132486540518713;
            double s = (x + y) * F2;
            int i = Floor(x + s), j = Floor(y + s);
            double t = (i + j) * G2;
            double x0 = x - (i - t), y0 = y - (j - t);
            // The larger component of the offset decides which triangle of the skewed cell holds
            // the point, and so whether the middle corner is one step in x or one step in y.
            int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
            double x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
            double x2 = x0 - 1 + 2 * G2, y2 = y0 - 1 + 2 * G2;
            // Wrapping lattice coordinates to 0-255 makes the noise repeat every 256 units.
            int ii = i & 255, jj = j & 255;
            double n = Corner(Perm[ii + Perm[jj]], x0, y0, 0, 0.5)
                + Corner(Perm[ii + i1 + Perm[jj + j1]], x1, y1, 0, 0.5)
                + Corner(Perm[ii + 1 + Perm[jj + 1]], x2, y2, 0, 0.5);
            return 70.0 * n;
        }

        public static double Noise(double x, double y, double z)
        {
            const double F3 = 1.0 / 3.0, G3 = 1.0 / 6.0;
            double s = (x + y + z) * F3;
            int i = Floor(x + s), j = Floor(y + s), k = Floor(z + s);
            double t = (i + j + k) * G3;
            double x0 = x - (i - t), y0 = y - (j - t), z0 = z - (k - t);
            int i1, j1, k1, i2, j2, k2;
            // The ordering of x0, y0 and z0 picks one of six tetrahedra. i1, j1, k1 and i2, j2, k2
            // are the steps from the cell origin to the second and third corners.
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }
            int ii = i & 255, jj = j & 255, kk = k & 255;
            double n = Corner(Perm[ii + Perm[jj + Perm[kk]]], x0, y0, z0, 0.6)
                + Corner(Perm[ii + i1 + Perm[jj + j1 + Perm[kk + k1]]], x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3, 0.6)
                + Corner(Perm[ii + i2 + Perm[jj + j2 + Perm[kk + k2]]], x0 - i2 + 2 * G3, y0 - j2 + 2 * G3, z0 - k2 + 2 * G3, 0.6)
                + Corner(Perm[ii + 1 + Perm[jj + 1 + Perm[kk + 1]]], x0 - 1 + 3 * G3, y0 - 1 + 3 * G3, z0 - 1 + 3 * G3, 0.6);
            return 32.0 * n;
        }
    }
}
