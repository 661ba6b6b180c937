namespace LibNoise.Modifiers
{
    /// <summary>
    /// Gives the smaller of its two sources.
    /// </summary>
    public class SmallerOutput : CombinerModule
    {
        public SmallerOutput(IModule SourceModule1, IModule SourceModule2)
            : base(SourceModule1, SourceModule2)
        {
        }

        protected override double Combine(double a, double b)
        {
            return System.Math.Min(a, b);
        }
    }
}
