/*
 * Samples the control module first and turns its value into a weight for the second source. A
 * weight of 0 or 1 samples just one source; anything between samples both and interpolates. Bounds
 * and falloff are linked state: the falloff is clamped against the bounds when it is set and again
 * whenever SetBounds changes them.
 */
namespace LibNoise.Modifiers
{
    /// <summary>
    /// Chooses between two sources by the control module: the second source where the control
    /// value lies within [LowerBound, UpperBound], the first elsewhere. Within EdgeFalloff of a
    /// bound the two are blended with an S-curve. Only the chosen source is sampled.
    /// </summary>
    public class Select : IModule
    {
        public IModule ControlModule;
        public IModule SourceModule1;
        public IModule SourceModule2;
        public double LowerBound = -1.0;
        public double UpperBound = 1.0;
        private double edgeFalloff;

        public Select(IModule ControlModule, IModule SourceModule1, IModule SourceModule2)
        {
            this.ControlModule = ControlModule;
            this.SourceModule1 = SourceModule1;
            this.SourceModule2 = SourceModule2;
        }

        public void SetBounds(double LowerBound, double UpperBound)
        {
            this.LowerBound = LowerBound;
            this.UpperBound = UpperBound;
            // Reassigning runs the setter again, so the stored falloff is re-clamped to the new
            // half-width; a falloff set before the bounds is clamped against the old ones.
            EdgeFalloff = edgeFalloff;
        }

        /// <summary>
        /// The falloff is kept below half the bounds' width.
        /// </summary>
        public double EdgeFalloff
        {
            get { return edgeFalloff; }
            set
            {
                // With the default bounds of -1 and 1, the limit is 1.
                double Half = (UpperBound - LowerBound) / 2.0;
                edgeFalloff = value > Half ? Half : value;
            }
        }

        /// <summary>
        /// The second source's share, 0 to 1, at this control value.
        /// </summary>
        private double Weight(double Control)
        {
            if (edgeFalloff > 0.0)
            {
                if (Control < LowerBound - edgeFalloff || Control > UpperBound + edgeFalloff)
                    return 0.0;
                // Near the lower bound the S-curve rises across twice the falloff: bounds 0 and 1
                // with falloff 0.25 give 0 at -0.25, 0.5 at 0, 0.784 at 0.1, and 1 from 0.25 on.
                if (Control < LowerBound + edgeFalloff)
                    return Math.SCurve3((Control - (LowerBound - edgeFalloff)) / (2.0 * edgeFalloff));
                // The upper edge mirrors this, falling from 1 at UpperBound - falloff to 0 at
                // UpperBound + falloff.
                if (Control > UpperBound - edgeFalloff)
                    return 1.0 - Math.SCurve3((Control - (UpperBound - edgeFalloff)) / (2.0 * edgeFalloff));
                return 1.0;
            }
            // With no positive falloff the switch is hard, and a control value exactly on either
            // bound counts as inside.
            return (Control < LowerBound || Control > UpperBound) ? 0.0 : 1.0;
        }

        public override double GetValue(double x, double y, double z)
        {
            double w = Weight(ControlModule.GetValue(x, y, z));
            // At full weight only that one source is sampled, so the unselected source adds no
            // cost.
            if (w <= 0.0) return SourceModule1.GetValue(x, y, z);
            if (w >= 1.0) return SourceModule2.GetValue(x, y, z);
            return Math.LinearInterpolate(SourceModule1.GetValue(x, y, z), SourceModule2.GetValue(x, y, z), w);
        }

        public override double GetValue(double x, double z)
        {
            double w = Weight(ControlModule.GetValue(x, z));
            if (w <= 0.0) return SourceModule1.GetValue(x, z);
            if (w >= 1.0) return SourceModule2.GetValue(x, z);
            return Math.LinearInterpolate(SourceModule1.GetValue(x, z), SourceModule2.GetValue(x, z), w);
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            double w = Weight(ControlModule.GetValue(x, y, z, Modules));
            if (w <= 0.0) return SourceModule1.GetValue(x, y, z, Modules);
            if (w >= 1.0) return SourceModule2.GetValue(x, y, z, Modules);
            return Math.LinearInterpolate(SourceModule1.GetValue(x, y, z, Modules), SourceModule2.GetValue(x, y, z, Modules), w);
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            double w = Weight(ControlModule.GetValue(x, z, Modules));
            if (w <= 0.0) return SourceModule1.GetValue(x, z, Modules);
            if (w >= 1.0) return SourceModule2.GetValue(x, z, Modules);
            return Math.LinearInterpolate(SourceModule1.GetValue(x, z, Modules), SourceModule2.GetValue(x, z, Modules), w);
        }
    }
}
