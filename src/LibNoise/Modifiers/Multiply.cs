namespace LibNoise.Modifiers
{
    /// <summary>
    /// Gives the product of its two sources.
    /// </summary>
    public class Multiply : CombinerModule
    {
        public Multiply(IModule SourceModule1, IModule SourceModule2)
            : base(SourceModule1, SourceModule2)
        {
        }

        protected override double Combine(double a, double b)
        {
            return a * b;
        }
    }
}
