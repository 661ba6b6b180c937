namespace LibNoise.Modifiers
{
    /// <summary>
    /// Gives the larger of its two sources.
    /// </summary>
    public class LargerOutput : CombinerModule
    {
        public LargerOutput(IModule SourceModule1, IModule SourceModule2)
            : base(SourceModule1, SourceModule2)
        {
        }

        protected override double Combine(double a, double b)
        {
            return System.Math.Max(a, b);
        }
    }
}
