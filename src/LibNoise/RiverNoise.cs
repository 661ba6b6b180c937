using System;
using UnityEngine;

namespace LibNoise
{
	/// <summary>
	/// Lowers Biome along the band where Source lies within RiverSize of 0. Source and Biome must
	/// be set. Outside the band, Biome is returned unchanged.
	/// </summary>
	public class RiverNoise : IModule
	{
		public IModule Source;
		public IModule Biome;
		public double RiverSize = 0.15;
		public double RiverScale = 0.1;
		public IModule InsideRiver;
		public IModule OutsideRiver;
		public double InsideRiverPCT = 1.0;

		public RiverNoise()
		{
		}

		public override double GetValue(double x, double z)
		{
			double value = this.Source.GetValue(x, z);
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			double num4 = 0.0;
			double num5 = 0.0;
			if (value < -this.RiverSize)
			{
				return this.Biome.GetValue(x, z);
			}
			// Negative side: across -RiverSize to 0 the result blends from the full Biome value
			// down to Biome * RiverScale.
			if (value < 0.0)
			{
				double value2 = this.Biome.GetValue(x, z);
				num3 = this.RiverSize * 0.5;
				num4 = -num3;
				num5 = this.RiverSize + num3;
				num = value2;
				num2 = value2 * this.RiverScale;
			}
			else if (value < this.RiverSize)
			{
				// Positive side: the result blends from Biome * RiverScale at 0 back up to Biome
				// at RiverSize. The channel is therefore lowest where Source is 0 and meets the
				// surrounding terrain at both edges.
				double value3 = this.Biome.GetValue(x, z);
				num3 = this.RiverSize * 0.5;
				num4 = this.RiverSize - num3;
				num5 = 1.0 + num3;
				num = value3 * this.RiverScale;
				num2 = value3;
			}
			else
			{
				return this.Biome.GetValue(x, z);
			}
			if (value < num4 - num3)
			{
				return num;
			}
			if (value < num4 + num3)
			{
				double num6 = num4 - num3;
				// Example: RiverSize 0.15 and Source -0.075 give a blend factor of 0.5. SCurve3
				// maps that to 0.5, halfway between Biome and Biome * RiverScale.
				return Math.LinearInterpolate(num, num2, Math.SCurve3((value - num6) / (num4 + num3 - num6)));
			}
			if (value < num5 - num3)
			{
				return num2;
			}
			if (value >= num5 + num3)
			{
				return num;
			}
			double num7 = num5 - num3;
			return Math.LinearInterpolate(num2, num, Math.SCurve3((value - num7) / (num5 + num3 - num7)));
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			double value = this.Source.GetValue(x, z, Modules);
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			double num4 = 0.0;
			double num5 = 0.0;
			if (value < -this.RiverSize)
			{
				if (this.OutsideRiver != null)
				{
					this.OutsideRiver.GetValue(x, z, Modules);
				}
				return this.Biome.GetValue(x, z, Modules);
			}
			if (value < 0.0)
			{
				double value2 = this.Biome.GetValue(x, z, Modules);
				num3 = this.RiverSize * 0.5;
				num4 = -num3;
				num5 = this.RiverSize + num3;
				num = value2;
				num2 = value2 * this.RiverScale;
				// InsideRiverPCT is a fraction of the band width. At 0.5, only |Source| below half
				// of RiverSize counts as inside; the default 1.0 counts the whole band.
				if (-value / this.RiverSize < this.InsideRiverPCT)
				{
					if (this.InsideRiver != null)
					{
						this.InsideRiver.GetValue(x, z, Modules);
					}
				}
				else if (this.OutsideRiver != null)
				{
					this.OutsideRiver.GetValue(x, z, Modules);
				}
			}
			else if (value < this.RiverSize)
			{
				double value3 = this.Biome.GetValue(x, z, Modules);
				num3 = this.RiverSize * 0.5;
				num4 = this.RiverSize - num3;
				num5 = 1.0 + num3;
				num = value3 * this.RiverScale;
				num2 = value3;
				if (value / this.RiverSize < this.InsideRiverPCT)
				{
					if (this.InsideRiver != null)
					{
						this.InsideRiver.GetValue(x, z, Modules);
					}
				}
				else if (this.OutsideRiver != null)
				{
					this.OutsideRiver.GetValue(x, z, Modules);
				}
			}
			else
			{
				if (this.OutsideRiver != null)
				{
					this.OutsideRiver.GetValue(x, z, Modules);
				}
				return this.Biome.GetValue(x, z, Modules);
			}
			if (value < num4 - num3)
			{
				return num;
			}
			if (value < num4 + num3)
			{
				double num6 = num4 - num3;
				return Math.LinearInterpolate(num, num2, Math.SCurve3((value - num6) / (num4 + num3 - num6)));
			}
			if (value < num5 - num3)
			{
				return num2;
			}
			if (value >= num5 + num3)
			{
				return num;
			}
			double num7 = num5 - num3;
			return Math.LinearInterpolate(num2, num, Math.SCurve3((value - num7) / (num5 + num3 - num7)));
		}
	}
}
