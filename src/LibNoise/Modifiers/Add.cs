namespace LibNoise.Modifiers
{
    /// <summary>
    /// Gives the sum of its two sources.
    /// </summary>
    public class Add : CombinerModule
    {
        public Add(IModule SourceModule1, IModule SourceModule2)
            : base(SourceModule1, SourceModule2)
        {
        }

        protected override double Combine(double a, double b)
        {
            return a + b;
        }
    }
}
