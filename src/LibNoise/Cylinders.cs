/*
 * Generates concentric rings around the origin in the x-z plane, one unit apart after scaling by
 * Frequency. y is ignored, and all four overloads compute the same value. The output is 1 on each
 * ring and falls to -1 midway between rings.
 */
using System;

namespace LibNoise
{
	public class Cylinders : IModule
	{
		public double Frequency
		{
			get;
			set;
		}

		public Cylinders()
		{
			this.Frequency = 1.0;
		}

		public override double GetValue(double x, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			// This is the distance from the origin in scaled units, so a Frequency of 2 puts rings
			// every 0.5 input units.
			double radius = System.Math.Sqrt(x * x + z * z);
			// The radius is never negative. At exactly 0 the floor becomes -1, so fromInner is 1.
			int floor = (radius > 0.0) ? ((int)radius) : ((int)radius - 1);
			// fromInner and fromOuter are the distances to the ring inside and the ring outside. Example:
			// radius 2.3 gives 0.3 and 0.7, and the smaller yields 1 - 0.3 * 4 = -0.2.
			double fromInner = radius - (double)floor;
			double fromOuter = 1.0 - fromInner;
			// GetSmaller belongs to the namespace's own Math class, which is why System.Math is
			// spelled out for Sqrt.
			double smaller = Math.GetSmaller(fromInner, fromOuter);
			// Midway between rings the smaller distance is 0.5, which gives 1 - 2 = -1.
			return 1.0 - smaller * 4.0;
		}

		public override double GetValue(double x, double y, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			double radius = System.Math.Sqrt(x * x + z * z);
			int floor = (radius > 0.0) ? ((int)radius) : ((int)radius - 1);
			double fromInner = radius - (double)floor;
			double fromOuter = 1.0 - fromInner;
			double smaller = Math.GetSmaller(fromInner, fromOuter);
			return 1.0 - smaller * 4.0;
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			double radius = System.Math.Sqrt(x * x + z * z);
			int floor = (radius > 0.0) ? ((int)radius) : ((int)radius - 1);
			double fromInner = radius - (double)floor;
			double fromOuter = 1.0 - fromInner;
			double smaller = Math.GetSmaller(fromInner, fromOuter);
			return 1.0 - smaller * 4.0;
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			double radius = System.Math.Sqrt(x * x + z * z);
			int floor = (radius > 0.0) ? ((int)radius) : ((int)radius - 1);
			double fromInner = radius - (double)floor;
			double fromOuter = 1.0 - fromInner;
			double smaller = Math.GetSmaller(fromInner, fromOuter);
			return 1.0 - smaller * 4.0;
		}
	}
}
