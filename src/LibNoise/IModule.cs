namespace LibNoise
{
    /// <summary>
    /// Base of every noise module. A module gives a value per 3-D or 2-D point; the BiomeData forms
    /// let modules report biome names and custom data while sampling, and fall back to the plain
    /// forms. A 3-D value defaults to the 2-D value at (x, z).
    /// </summary>
    public abstract class IModule
    {
        public IModule()
        {
        }

        public virtual void Init()
        {
        }

        public virtual double GetValue(double x, double y, double z)
        {
            return GetValue(x, z);
        }

        public virtual double GetValue(double x, double z)
        {
            return 0.0;
        }

        public virtual double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return GetValue(x, y, z);
        }

        public virtual double GetValue(double x, double z, BiomeData Modules)
        {
            return GetValue(x, z);
        }
    }
}
