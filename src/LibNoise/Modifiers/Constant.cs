/*
 * Ignores its coordinates and returns Value from every GetValue overload, giving other modules a
 * fixed input.
 */
namespace LibNoise.Modifiers
{
    public class Constant: IModule
    {
        /// <summary>
        /// The parameterless form yields 0.0 until Value is set.
        /// </summary>
        public Constant()
        {
            Value = 0.0;
        }

        public Constant(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        public override double GetValue(double x, double y, double z)
        {
            return Value;
        }
        public override double GetValue(double x, double z)
        {
            return Value;
        }
        public override double GetValue(double x, double z, BiomeData Modules)
        {
            return Value;
        }
        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return Value;
        }
    }
}
