namespace LibNoise.Modifiers
{
    /// <summary>
    /// A link in a noise graph: hands every sample on to the module it points at, so one module
    /// can feed places of the graph far from it.
    /// </summary>
    public class Teleporter : IModule
    {
        public IModule SourceModule;

        public Teleporter()
        {
        }

        public override double GetValue(double x, double y, double z)
        {
            return SourceModule.GetValue(x, y, z);
        }

        public override double GetValue(double x, double z)
        {
            return SourceModule.GetValue(x, z);
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return SourceModule.GetValue(x, y, z, Modules);
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            return SourceModule.GetValue(x, z, Modules);
        }
    }
}
