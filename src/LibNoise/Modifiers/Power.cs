namespace LibNoise.Modifiers
{
    /// <summary>
    /// Gives the first source raised to the power of the second.
    /// </summary>
    public class Power : CombinerModule
    {
        public Power(IModule SourceModule1, IModule SourceModule2)
            : base(SourceModule1, SourceModule2)
        {
        }

        protected override double Combine(double a, double b)
        {
            return System.Math.Pow(a, b);
        }
    }
}
