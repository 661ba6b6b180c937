/*
 * Returns +1 or -1 by cell parity: each coordinate becomes an integer cell index, and the XOR of
 * their low bits picks the sign, so neighbouring unit cells alternate.
 */
namespace LibNoise
{
    public class Checkerboard: IModule
    {
        public Checkerboard()
        {
        }

        public override double GetValue(double x, double z)
        {
            int ix = 0;
            // Positive values truncate; zero and below truncate minus one, so 2.5 gives 2, -0.5
            // gives -1 and 0.0 gives -1.
            int iy = (x > 0.0 ? (int)x : (int)x - 1);
            // ix is 0, so iz is always -1 with low bit 1, making this equal to the 3D pattern at y
            // = -0.5.
            int iz = (ix > 0.0 ? ix : ix - 1);
            int iw = (z > 0.0 ? (int)z : (int)z - 1);
            int n = (iy & 1 ^ iz & 1 ^ iw & 1);
            return (n > 0 ? -1.0 : 1.0);
        }
        public override double GetValue(double x, double z, BiomeData Modules)
        {
            int ix = 0;
            int iy = (x > 0.0 ? (int)x : (int)x - 1);
            int iz = (ix > 0.0 ? ix : ix - 1);
            int iw = (z > 0.0 ? (int)z : (int)z - 1);
            int n = (iy & 1 ^ iz & 1 ^ iw & 1);
            return (n > 0 ? -1.0 : 1.0);
        }
        public override double GetValue(double x, double y, double z)
        {
            int ix = (x > 0.0 ? (int)x : (int)x - 1);
            int iy = (y > 0.0 ? (int)y : (int)y - 1);
            int iz = (z > 0.0 ? (int)z : (int)z - 1);
            int n = (ix & 1 ^ iy & 1 ^ iz & 1);
            return (n > 0 ? -1.0 : 1.0);
        }
        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            int ix = (x > 0.0 ? (int)x : (int)x - 1);
            int iy = (y > 0.0 ? (int)y : (int)y - 1);
            int iz = (z > 0.0 ? (int)z : (int)z - 1);
            int n = (ix & 1 ^ iy & 1 ^ iz & 1);
            return (n > 0 ? -1.0 : 1.0);
        }
    }
}
