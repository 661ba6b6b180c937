/*
 * Generates concentric shells around the origin. Each input point is scaled by Frequency, and its
 * distance from the origin is compared with the nearest whole number. The result is 1 on each
 * whole-number shell and falls linearly to -1 halfway between shells. The 2D overloads measure
 * distance in the x-z plane. The BiomeData overloads ignore that argument and give the same result
 * as the plain ones.
 */
using System;

namespace LibNoise
{
	public class Spheres : IModule
	{
		public double Frequency
		{
			get;
			set;
		}

		public Spheres()
		{
			// A frequency of 1 puts shells one unit apart; doubling it halves the spacing.
			this.Frequency = 1.0;
		}

		public override double GetValue(double x, double y, double z)
		{
			x *= this.Frequency;
			y *= this.Frequency;
			z *= this.Frequency;

			// Never negative, so the lower floor branch is taken only at exactly zero: floor -1,
			// fromSmaller 1, fromLarger 0, giving 1.
			double distance = System.Math.Sqrt(x * x + y * y + z * z);
			// Whole part of the distance, going one lower for a distance at or below zero.
			int floor = (distance > 0.0) ? (int)distance : ((int)distance - 1);
			double fromSmaller = distance - floor;
			double fromLarger = 1.0 - fromSmaller;
			double nearest = Math.GetSmaller(fromSmaller, fromLarger);
			// Example: a distance of 2.25 gives fromSmaller 0.25 and fromLarger 0.75, so the
			// result is 1 - 0.25*4 = 0; a distance of 2.5 gives -1.
			return 1.0 - (nearest * 4.0);
		}

		public override double GetValue(double x, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;

			double distance = System.Math.Sqrt(x * x + z * z);
			int floor = (distance > 0.0) ? (int)distance : ((int)distance - 1);
			double fromSmaller = distance - floor;
			double fromLarger = 1.0 - fromSmaller;
			double nearest = Math.GetSmaller(fromSmaller, fromLarger);
			return 1.0 - (nearest * 4.0);
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			y *= this.Frequency;
			z *= this.Frequency;

			double distance = System.Math.Sqrt(x * x + y * y + z * z);
			int floor = (distance > 0.0) ? (int)distance : ((int)distance - 1);
			double fromSmaller = distance - floor;
			double fromLarger = 1.0 - fromSmaller;
			double nearest = Math.GetSmaller(fromSmaller, fromLarger);
			return 1.0 - (nearest * 4.0);
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			z *= this.Frequency;

			double distance = System.Math.Sqrt(x * x + z * z);
			int floor = (distance > 0.0) ? (int)distance : ((int)distance - 1);
			double fromSmaller = distance - floor;
			double fromLarger = 1.0 - fromSmaller;
			double nearest = Math.GetSmaller(fromSmaller, fromLarger);
			return 1.0 - (nearest * 4.0);
		}
	}
}
