/*
 * Stamps craters onto a square grid. The input is mirrored to non-negative x and z, scaled by
 * Frequency and snapped to the nearest cell center, with centers Size apart. OffsetNoise, sampled
 * at that center, shifts the point; the center is found again, and Noise decides through Chance
 * whether the cell holds a crater. A kept cell yields a bowl inside radius, a linear slope out to
 * radius plus falloff, and 0 beyond, while a rejected cell yields 0. Child modules are evaluated
 * at the raw input only for their side effects. Init must run first, since it creates both noise
 * generators.
 */
using System;

namespace LibNoise
{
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
		/// Builds both generators from the public settings, so later changes to those settings
		/// apply only after another Init. Both use one octave, and only the chance generator is set
		/// to low quality.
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
			// The raw coordinates are kept for the child modules, which sample the caller's space
			// rather than the mirrored, scaled one.
			double inputX = x;
			double inputZ = z;
			// Mirroring makes the pattern symmetric about both axes. It also keeps the first
			// center lookup on non-negative values, where the int cast rounds down.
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
			// Example: Size 10 and x 14 give (14 + 5) / 10 = 1.9, which is cut to 1, so the center
			// is 10.
			double centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			// The same offset is added to x and z, moving the point along the diagonal. The center
			// is then recomputed, so a shifted point can fall into a neighbouring cell.
			double offset = this.OffsetNoise.GetValue(centerX, centerZ) * (double)this.OffsetScale;
			x += offset;
			z += offset;
			centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			// A Chance of 100 or more keeps every cell. Otherwise the noise n is mapped by (1 + n)
			// / 2 * 100, so -1 becomes 0 and 1 becomes 100. With Chance 40, n = -0.3 gives 35 and
			// the cell is kept.
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(centerX, centerZ)) * 0.5 * 100.0 < (double)this.Chance)
			{
				// From here centerX and centerZ hold squared offsets from the center.
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				// The plain form gives the Euclidean distance. The cubic form takes the square
				// root of the summed fourth powers, which gives a squarer outline: offsets of 0.5
				// and 0.5 give 0.354 instead of 0.707.
				double distance = this.CubicForm ? System.Math.Sqrt(centerX * centerX + centerZ * centerZ) : System.Math.Sqrt(centerX + centerZ);
				double height = 0.0;
				if (distance < this.radius)
				{
					if (this.CubicForm)
					{
						// This equals 1 - distance² / radius², so this form reaches 0 at the edge for
						// any radius.
						height = 1.0 - (centerX * centerX + centerZ * centerZ) / (this.radius * this.radius);
					}
					else
					{
						height = 1.0 - (centerX + centerZ) / (this.radius * this.radius);
					}
					// The bowl runs from rimheight - craterdepth at the center up to rimheight at
					// the edge. With defaults and the plain form, distance 0.5 gives 1 - 0.25 =
					// 0.75, then 1 - 0.75 = 0.25.
					height = this.rimheight - height * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(inputX, inputZ);
					}
				}
				else if (distance - this.radius < this.falloff)
				{
					// A linear ramp from rimheight at the rim down to 0 at radius + falloff. With
					// defaults, distance 4 gives (1 - 3 / 6) * 1 = 0.5.
					height = (1.0 - (distance - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(inputX, inputZ);
					}
				}
				else
				{
					height = 0.0;
				}
				// InCrater runs for every point of a kept cell, after InCenter or InFalloff.
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(inputX, inputZ);
				}
				return height;
			}
			// OutCrater runs only for cells that Chance rejects. Points beyond the falloff of a
			// kept cell return 0 without reaching it.
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(inputX, inputZ);
			}
			return 0.0;
		}

		/// <summary>
		/// Same geometry as the two-argument overload, with Modules passed on to each child module.
		/// </summary>
		public override double GetValue(double x, double z, BiomeData Modules)
		{
			double inputX = x;
			double inputZ = z;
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
			double centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			double offset = this.OffsetNoise.GetValue(centerX, centerZ) * (double)this.OffsetScale;
			x += offset;
			z += offset;
			centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(centerX, centerZ)) * 0.5 * 100.0 < (double)this.Chance)
			{
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				double distance = this.CubicForm ? System.Math.Sqrt(centerX * centerX + centerZ * centerZ) : System.Math.Sqrt(centerX + centerZ);
				double height = 0.0;
				if (distance < this.radius)
				{
					if (this.CubicForm)
					{
						height = 1.0 - (centerX * centerX + centerZ * centerZ) / (this.radius * this.radius);
					}
					else
					{
						height = 1.0 - (centerX + centerZ) / (this.radius * this.radius);
					}
					height = this.rimheight - height * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(inputX, inputZ, Modules);
					}
				}
				else if (distance - this.radius < this.falloff)
				{
					height = (1.0 - (distance - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(inputX, inputZ, Modules);
					}
				}
				else
				{
					height = 0.0;
				}
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(inputX, inputZ, Modules);
				}
				return height;
			}
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(inputX, inputZ, Modules);
			}
			return 0.0;
		}

		/// <summary>
		/// Same geometry as the two-argument overload. y is scaled but never shapes the result; it
		/// is passed to the child modules unscaled.
		/// </summary>
		public override double GetValue(double x, double y, double z)
		{
			double inputX = x;
			double inputY = y;
			double inputZ = z;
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
			double centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			double offset = this.OffsetNoise.GetValue(centerX, centerZ) * (double)this.OffsetScale;
			x += offset;
			z += offset;
			centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(centerX, centerZ)) * 0.5 * 100.0 < (double)this.Chance)
			{
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				double distance = this.CubicForm ? System.Math.Sqrt(centerX * centerX + centerZ * centerZ) : System.Math.Sqrt(centerX + centerZ);
				double height = 0.0;
				if (distance < this.radius)
				{
					if (this.CubicForm)
					{
						height = 1.0 - (centerX * centerX + centerZ * centerZ) / (this.radius * this.radius);
					}
					else
					{
						height = 1.0 - (centerX + centerZ) / (this.radius * this.radius);
					}
					height = this.rimheight - height * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(inputX, inputY, inputZ);
					}
				}
				else if (distance - this.radius < this.falloff)
				{
					height = (1.0 - (distance - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(inputX, inputY, inputZ);
					}
				}
				else
				{
					height = 0.0;
				}
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(inputX, inputY, inputZ);
				}
				return height;
			}
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(inputX, inputY, inputZ);
			}
			return 0.0;
		}

		/// <summary>
		/// Combines the three-coordinate handling with Modules passed to each child module.
		/// </summary>
		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			double inputX = x;
			double inputY = y;
			double inputZ = z;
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
			double centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			double centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			double offset = this.OffsetNoise.GetValue(centerX, centerZ) * (double)this.OffsetScale;
			x += offset;
			z += offset;
			centerX = this.Size * (double)((int)((x + this.Size * 0.5) / this.Size));
			centerZ = this.Size * (double)((int)((z + this.Size * 0.5) / this.Size));
			if (this.Chance >= 100 || (1.0 + this.Noise.GetValue(centerX, centerZ)) * 0.5 * 100.0 < (double)this.Chance)
			{
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				double distance = this.CubicForm ? System.Math.Sqrt(centerX * centerX + centerZ * centerZ) : System.Math.Sqrt(centerX + centerZ);
				double height = 0.0;
				if (distance < this.radius)
				{
					if (this.CubicForm)
					{
						height = 1.0 - (centerX * centerX + centerZ * centerZ) / (this.radius * this.radius);
					}
					else
					{
						height = 1.0 - (centerX + centerZ) / (this.radius * this.radius);
					}
					height = this.rimheight - height * this.craterdepth;
					if (this.InCenter != null)
					{
						this.InCenter.GetValue(inputX, inputY, inputZ, Modules);
					}
				}
				else if (distance - this.radius < this.falloff)
				{
					height = (1.0 - (distance - this.radius) / this.falloff) * this.rimheight;
					if (this.InFalloff != null)
					{
						this.InFalloff.GetValue(inputX, inputY, inputZ, Modules);
					}
				}
				else
				{
					height = 0.0;
				}
				if (this.InCrater != null)
				{
					this.InCrater.GetValue(inputX, inputY, inputZ, Modules);
				}
				return height;
			}
			if (this.OutCrater != null)
			{
				this.OutCrater.GetValue(inputX, inputY, inputZ, Modules);
			}
			return 0.0;
		}

		/// <summary>
		/// Returns the dot product of the vectors A to B and B to C. It is positive when C lies
		/// past B in the direction from A.
		/// </summary>
		private static double DotProduct(double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy)
		{
			return (pointBx - pointAx) * (pointCx - pointBx) + (pointBy - pointAy) * (pointCy - pointBy);
		}

		/// <summary>
		/// Returns the z component of the cross product of A to B and A to C, which is twice the
		/// signed area of triangle ABC. Its sign tells which side of line AB point C lies on.
		/// </summary>
		private static double CrossProduct(double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy)
		{
			return (pointBx - pointAx) * (pointCy - pointAy) - (pointBy - pointAy) * (pointCx - pointAx);
		}

		private static double Distance(double pointAx, double pointAy, double pointBx, double pointBy)
		{
			double dx = pointAx - pointBx;
			double dy = pointAy - pointBy;
			return System.Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Dividing the cross product by the length of AB gives the perpendicular distance from C
		/// to the line through A and B. Example: A (0, 0), B (2, 0) and C (1, 3) give 6 / 2 = 3.
		/// When A equals B the divisor is 0, and double division yields NaN or infinity.
		/// </summary>
		private static double LineToPointDistance2D(double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy, bool isSegment)
		{
			double lineDistance = CrossProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy) / Distance(pointAx, pointAy, pointBx, pointBy);
			if (isSegment)
			{
				double dot1 = DotProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy);
				// For a segment, a point past B is measured to B itself rather than to the
				// extended line.
				if (dot1 > 0.0)
				{
					return Distance(pointBx, pointBy, pointCx, pointCy);
				}
				double dot2 = DotProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy);
				if (dot2 > 0.0)
				{
					return Distance(pointAx, pointAy, pointCx, pointCy);
				}
			}
			return System.Math.Abs(lineDistance);
		}
	}
}
