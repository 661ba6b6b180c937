namespace LibNoise.Modifiers
{
    /// <summary>
    /// Base of the modules that join two sources point by point (Add, Multiply, Power, Larger and
    /// Smaller output). Biome data is handed on to both sources.
    /// </summary>
    public abstract class CombinerModule : IModule
    {
        public IModule SourceModule1;
        public IModule SourceModule2;

        protected CombinerModule(IModule SourceModule1, IModule SourceModule2)
        {
            this.SourceModule1 = SourceModule1;
            this.SourceModule2 = SourceModule2;
        }

        protected abstract double Combine(double a, double b);

        public override double GetValue(double x, double y, double z)
        {
            return Combine(SourceModule1.GetValue(x, y, z), SourceModule2.GetValue(x, y, z));
        }

        public override double GetValue(double x, double z)
        {
            return Combine(SourceModule1.GetValue(x, z), SourceModule2.GetValue(x, z));
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return Combine(SourceModule1.GetValue(x, y, z, Modules), SourceModule2.GetValue(x, y, z, Modules));
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            return Combine(SourceModule1.GetValue(x, z, Modules), SourceModule2.GetValue(x, z, Modules));
        }
    }
}
