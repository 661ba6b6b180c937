using System;

namespace LibNoise
{
	/// <summary>
	/// Crater heights on a grid of Size cells over the mirrored XZ plane. The nested modules'
	/// return values are discarded. They are called only so the BiomeData overloads record which
	/// zone the point lies in.
	/// </summary>
	public class Crater : IModule
	{
		public int Seed;
		public bool CubicForm;
		public double Frequency = 1.0;
		public double Size = 10.0;
		public double radius = 1.0;
		public double rimheight = 1.0;
		public double craterdepth = 1.0;
		public double falloff = 6.0;
		public int Chance = 100;
		public double ChanceFrequency = 1.0;
		public float OffsetScale;
		public int OffsetSeed;
		public double OffsetFrequency = 1.0;
		public IModule InCrater;
		public IModule InCenter;
		public IModule InFalloff;
		public IModule OutCrater;
		private FastNoise Noise;
		private FastNoise OffsetNoise;

		public Crater()
		{
		}

		/// <summary>
		/// Noise and OffsetNoise exist only after Init, so Init must run before any GetValue call.
		/// </summary>
		public override void Init()
		{
			this.Noise = new FastNoise();
			this.Noise.Frequency = this.ChanceFrequency;
			this.Noise.NoiseQuality = NoiseQuality.Low;
			this.Noise.OctaveCount = 1;
			this.Noise.Seed = this.Seed;
			this.OffsetNoise = new FastNoise();
			this.OffsetNoise.Frequency = this.OffsetFrequency;
			this.OffsetNoise.Seed = this.OffsetSeed;
			this.OffsetNoise.OctaveCount = 1;
		}

		public override double GetValue(double x, double z)
		{
			// The nested modules get these unscaled, unmirrored coordinates.
			double num = x;
			double num2 = z;
			// Mirroring makes the pattern symmetric about both axes. It also makes the int cast
			// below round negative input the same way it rounds positive input.
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			x *= this.Frequency;
			z *= this.Frequency;
			double num3 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double num4 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			// One offset per cell is added to both axes, so the point shifts diagonally.
			// OffsetScale 0 leaves it in place.
			double num5 = this.OffsetNoise.GetValue(num3, num4) * (double)this.OffsetScale;
			x += num5;
			z += num5;
			// The shifted point may fall into a neighbouring cell, so the center is found again.
			num3 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			num4 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			// A noise value v maps to (1 + v) * 50, so v = 0 gives 50. The cell gets a crater when
			// that result is below Chance. A Chance of 100 or more skips the noise.
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(num3, num4)) * 0.5 * 100.0 < (double)this.Chance)
			{
				// From here num3 and num4 hold squared offsets from the center.
				num3 = (num3 - x) * (num3 - x);
				num4 = (num4 - z) * (num4 - z);
				// CubicForm takes the root of the fourth powers, which gives squarer contours. At
				// offsets 0.5, 0.5 the round form measures 0.71 and the cubic form 0.35.
				double num6 = this.CubicForm ? System.Math.Sqrt(num3 * num3 + num4 * num4) : System.Math.Sqrt(num3 + num4);
				double num7 = 0.0;
				if (num6 < this.radius)
				{
					if (this.CubicForm)
					{
						// This equals 1 - num6² / radius², so this form reaches 0 at the edge for
						// any radius.
						num7 = 1.0 - (num3 * num3 + num4 * num4) / (this.radius * this.radius);
					}
					else
					{
						num7 = 1.0 - (num3 + num4) / (this.radius * this.radius);
					}
					// Bowl depth: with the defaults (radius, rimheight and craterdepth all 1), the
					// round form gives 0 at the center and 1 at the edge, where the falloff
					// starts.
					num7 = this.rimheight - num7 * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(num, num2);
					}
				}
				else if (num6 - this.radius < this.falloff)
				{
					// A linear slope from rimheight at the edge down to 0 at radius + falloff.
					// With the defaults, a distance of 4 gives (1 - 3/6) * 1 = 0.5.
					num7 = (1.0 - (num6 - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(num, num2);
					}
				}
				else
				{
					num7 = 0.0;
				}
				// Reached for every point in a crater cell, including points past the falloff.
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(num, num2);
				}
				return num7;
			}
			// Only points in cells without a crater reach OutCrater.
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(num, num2);
			}
			return 0.0;
		}

		/// <summary>
		/// Same steps as the overload above, with Modules passed on to the nested modules.
		/// </summary>
		public override double GetValue(double x, double z, BiomeData Modules)
		{
			double num = x;
			double num2 = z;
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			x *= this.Frequency;
			z *= this.Frequency;
			double num3 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double num4 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			double num5 = this.OffsetNoise.GetValue(num3, num4) * (double)this.OffsetScale;
			x += num5;
			z += num5;
			num3 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			num4 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(num3, num4)) * 0.5 * 100.0 < (double)this.Chance)
			{
				num3 = (num3 - x) * (num3 - x);
				num4 = (num4 - z) * (num4 - z);
				double num6 = this.CubicForm ? System.Math.Sqrt(num3 * num3 + num4 * num4) : System.Math.Sqrt(num3 + num4);
				double num7 = 0.0;
				if (num6 < this.radius)
				{
					if (this.CubicForm)
					{
						num7 = 1.0 - (num3 * num3 + num4 * num4) / (this.radius * this.radius);
					}
					else
					{
						num7 = 1.0 - (num3 + num4) / (this.radius * this.radius);
					}
					num7 = this.rimheight - num7 * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(num, num2, Modules);
					}
				}
				else if (num6 - this.radius < this.falloff)
				{
					num7 = (1.0 - (num6 - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(num, num2, Modules);
					}
				}
				else
				{
					num7 = 0.0;
				}
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(num, num2, Modules);
				}
				return num7;
			}
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(num, num2, Modules);
			}
			return 0.0;
		}

		public override double GetValue(double x, double y, double z)
		{
			double num = x;
			double num2 = y;
			double num3 = z;
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			x *= this.Frequency;
			// y is scaled but plays no part in the grid, so the 3D overloads give the same heights
			// as the 2D ones for equal x and z.
			y *= this.Frequency;
			z *= this.Frequency;
			double num4 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double num5 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			double num6 = this.OffsetNoise.GetValue(num4, num5) * (double)this.OffsetScale;
			x += num6;
			z += num6;
			num4 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			num5 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(num4, num5)) * 0.5 * 100.0 < (double)this.Chance)
			{
				num4 = (num4 - x) * (num4 - x);
				num5 = (num5 - z) * (num5 - z);
				double num7 = this.CubicForm ? System.Math.Sqrt(num4 * num4 + num5 * num5) : System.Math.Sqrt(num4 + num5);
				double num8 = 0.0;
				if (num7 < this.radius)
				{
					if (this.CubicForm)
					{
						num8 = 1.0 - (num4 * num4 + num5 * num5) / (this.radius * this.radius);
					}
					else
					{
						num8 = 1.0 - (num4 + num5) / (this.radius * this.radius);
					}
					num8 = this.rimheight - num8 * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(num, num2, num3);
					}
				}
				else if (num7 - this.radius < this.falloff)
				{
					num8 = (1.0 - (num7 - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(num, num2, num3);
					}
				}
				else
				{
					num8 = 0.0;
				}
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(num, num2, num3);
				}
				return num8;
			}
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(num, num2, num3);
			}
			return 0.0;
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			double num = x;
			double num2 = y;
			double num3 = z;
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			x *= this.Frequency;
			y *= this.Frequency;
			z *= this.Frequency;
			double num4 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double num5 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			double num6 = this.OffsetNoise.GetValue(num4, num5) * (double)this.OffsetScale;
			x += num6;
			z += num6;
			num4 = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			num5 = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(num4, num5)) * 0.5 * 100.0 < (double)this.Chance)
			{
				num4 = (num4 - x) * (num4 - x);
				num5 = (num5 - z) * (num5 - z);
				double num7 = this.CubicForm ? System.Math.Sqrt(num4 * num4 + num5 * num5) : System.Math.Sqrt(num4 + num5);
				double num8 = 0.0;
				if (num7 < this.radius)
				{
					if (this.CubicForm)
					{
						num8 = 1.0 - (num4 * num4 + num5 * num5) / (this.radius * this.radius);
					}
					else
					{
						num8 = 1.0 - (num4 + num5) / (this.radius * this.radius);
					}
					num8 = this.rimheight - num8 * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(num, num2, num3, Modules);
					}
				}
				else if (num7 - this.radius < this.falloff)
				{
					num8 = (1.0 - (num7 - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(num, num2, num3, Modules);
					}
				}
				else
				{
					num8 = 0.0;
				}
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(num, num2, num3, Modules);
				}
				return num8;
			}
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(num, num2, num3, Modules);
			}
			return 0.0;
		}

		private static double DotProduct(double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy)
		{
			return (pointBx - pointAx) * (pointCx - pointBx) + (pointBy - pointAy) * (pointCy - pointBy);
		}

		private static double CrossProduct(double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy)
		{
			return (pointBx - pointAx) * (pointCy - pointAy) - (pointBy - pointAy) * (pointCx - pointAx);
		}

		private static double Distance(double pointAx, double pointAy, double pointBx, double pointBy)
		{
			double num = pointAx - pointBx;
			double num2 = pointAy - pointBy;
			return System.Math.Sqrt(num * num + num2 * num2);
		}

		private static double LineToPointDistance2D(double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy, bool isSegment)
		{
			double num = CrossProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy) / Distance(pointAx, pointAy, pointBx, pointBy);
			if (isSegment)
			{
				double num2 = DotProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy);
				if (num2 > 0.0)
				{
					return Distance(pointBx, pointBy, pointCx, pointCy);
				}
				double num3 = DotProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy);
				if (num3 > 0.0)
				{
					return Distance(pointAx, pointAy, pointCx, pointCy);
				}
			}
			return System.Math.Abs(num);
		}
	}
}
