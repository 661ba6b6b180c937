using System;

namespace LibNoise
{
	/// <summary>
	/// Concentric rings around the origin, one per 1/Frequency units of radius. y is never read.
	/// </summary>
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
			double num = System.Math.Sqrt(x * x + z * z);
			// The radius is never negative. At exactly 0 the floor becomes -1, so num3 is 1.
			int num2 = (num > 0.0) ? ((int)num) : ((int)num - 1);
			// num3 and d are the distances to the ring inside and the ring outside. Example:
			// radius 2.3 gives 0.3 and 0.7, and the smaller yields 1 - 0.3 * 4 = -0.2.
			double num3 = num - (double)num2;
			double d = 1.0 - num3;
			double smaller = Math.GetSmaller(num3, d);
			return 1.0 - smaller * 4.0;
		}

		public override double GetValue(double x, double y, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			double num = System.Math.Sqrt(x * x + z * z);
			int num2 = (num > 0.0) ? ((int)num) : ((int)num - 1);
			double num3 = num - (double)num2;
			double d = 1.0 - num3;
			double smaller = Math.GetSmaller(num3, d);
			return 1.0 - smaller * 4.0;
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			double num = System.Math.Sqrt(x * x + z * z);
			int num2 = (num > 0.0) ? ((int)num) : ((int)num - 1);
			double num3 = num - (double)num2;
			double d = 1.0 - num3;
			double smaller = Math.GetSmaller(num3, d);
			return 1.0 - smaller * 4.0;
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			double num = System.Math.Sqrt(x * x + z * z);
			int num2 = (num > 0.0) ? ((int)num) : ((int)num - 1);
			double num3 = num - (double)num2;
			double d = 1.0 - num3;
			double smaller = Math.GetSmaller(num3, d);
			return 1.0 - smaller * 4.0;
		}
	}
}
