/*
 * Shifts each sample point by a fixed offset and returns the source's value there, for all four
 * GetValue forms. The 2D forms add only X and Z, so Y has no effect on them.
 */
namespace LibNoise.Modifiers
{
    /// <summary>
    /// Moves the input point by (X, Y, Z) before sampling the source.
    /// </summary>
    public class TranslateInput : IModule
    {
        public IModule SourceModule;
        public double X, Y, Z;

        public TranslateInput(IModule SourceModule, double X, double Y, double Z)
        {
            this.SourceModule = SourceModule;
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }

        public override double GetValue(double x, double y, double z)
        {
            // Example: with X = 10, sampling (0, 0, 0) reads the source at (10, 0, 0), so the
            // source's features appear 10 units toward -x.
            return SourceModule.GetValue(x + X, y + Y, z + Z);
        }

        public override double GetValue(double x, double z)
        {
            return SourceModule.GetValue(x + X, z + Z);
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return SourceModule.GetValue(x + X, y + Y, z + Z, Modules);
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            return SourceModule.GetValue(x + X, z + Z, Modules);
        }
    }
}
