/*
 * Mixes two source modules by a third. Every GetValue form samples all three at the same point and
 * passes the biome data to each.
 */
namespace LibNoise.Modifiers
{
    /// <summary>
    /// Blends the two sources by the control module: a control value of -1 gives the first source,
    /// 1 the second, and values between mix them linearly.
    /// </summary>
    public class Blend : IModule
    {
        public IModule SourceModule1;
        public IModule SourceModule2;
        public IModule WeightModule;

        public Blend(IModule SourceModule1, IModule SourceModule2, IModule WeightModule)
        {
            this.SourceModule1 = SourceModule1;
            this.SourceModule2 = SourceModule2;
            this.WeightModule = WeightModule;
        }

        private static double Mix(double a, double b, double Weight)
        {
            // Maps the control from [-1, 1] to [0, 1]: 0 gives the average and -0.5 gives a
            // quarter of the second source. Values beyond the range are not clamped, so 2 gives
            // 1.5 and extrapolates past the second source.
            return Math.LinearInterpolate(a, b, (Weight + 1.0) / 2.0);
        }

        public override double GetValue(double x, double y, double z)
        {
            return Mix(SourceModule1.GetValue(x, y, z), SourceModule2.GetValue(x, y, z), WeightModule.GetValue(x, y, z));
        }

        public override double GetValue(double x, double z)
        {
            return Mix(SourceModule1.GetValue(x, z), SourceModule2.GetValue(x, z), WeightModule.GetValue(x, z));
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return Mix(SourceModule1.GetValue(x, y, z, Modules), SourceModule2.GetValue(x, y, z, Modules), WeightModule.GetValue(x, y, z, Modules));
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            return Mix(SourceModule1.GetValue(x, z, Modules), SourceModule2.GetValue(x, z, Modules), WeightModule.GetValue(x, z, Modules));
        }
    }
}
