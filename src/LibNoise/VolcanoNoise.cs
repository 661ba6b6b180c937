/*
 * Places volcano cones on a grid in the x-z plane. Coordinates are scaled by Frequency, mirrored
 * to non-negative values and snapped to the nearest cell center, with centers VolcanoSize apart.
 * When MinNoise is -1 or more, a Perlin sample at the center can reject the cell. Three of the
 * four overloads pass the distance to the center to GetResult, which turns it into a height that
 * drops with distance and dips inside the crater. The BiomeData overloads also evaluate child
 * modules for the volcano, its crater and a river line through each cone. The other overloads
 * first warp the coordinates with Perlin noise.
 */
using System;
using UnityEngine;

namespace LibNoise
{
	public class VolcanoNoise : IModule
	{
		public bool Expodend;
		public double Frequency = 1.0;
		public double VolcanoSize = 100.0;
		/// <summary>
		/// The default of -2 turns the Perlin rejection off, so every cell holds a volcano.
		/// </summary>
		public double MinNoise = -2.0;
		public double PerlinFrequency = 1.0;
		public double CraterSize = 5.0;
		public double CraterHeight = 0.5;
		/// <summary>
		/// Each GetValue resets this instance's Frequency to PerlinFrequency before sampling.
		/// </summary>
		private Perlin Perlin;
		public bool GenerateRivers = true;
		public IModule InsideCrater;
		public IModule InsideRiver;
		public IModule InsideVolcanoe;
		public IModule OutsideVolcanoe;

		public VolcanoNoise()
		{
			this.Frequency = 0.1;
			this.Perlin = new Perlin();
			this.Perlin.NoiseQuality = NoiseQuality.Low;
		}

		/// <summary>
		/// Turns a distance into a height. Within VolcanoSize * CraterSize, the distance is held to
		/// at least half of that threshold, and the divisor becomes the threshold plus the depth
		/// into it times CraterHeight; outside it, the divisor is the distance itself. The result
		/// is VolcanoSize, or its square root with Expodend, divided by that divisor. With defaults
		/// the threshold is 500: 1000 gives 0.1, 500 gives 0.2, and 400 gives 100 / 550 = 0.18. A
		/// distance of 0 is held at 250 and gives 100 / 625 = 0.16, which forms the crater dip.
		/// </summary>
		public double GetResult(double result, double distance, double Mid, double x, double z, double tx, double tz)
		{
			Mid = this.VolcanoSize * this.CraterSize;
			if (distance < Mid)
			{
				if (distance < Mid / 2.0)
				{
					distance = Mid / 2.0;
				}
				result = Mid + (Mid - distance) * this.CraterHeight;
			}
			if (this.Expodend)
			{
				result = System.Math.Sqrt(this.VolcanoSize) / result;
			}
			else
			{
				result = this.VolcanoSize / result;
			}
			return result;
		}

		public override double GetValue(double x, double y, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			this.Perlin.Frequency = this.PerlinFrequency;
			// Warps each axis by Perlin noise sampled from that axis alone, shifting it by 100
			// times the noise value.
			x += this.Perlin.GetValue(x * 0.01, x * 0.01) * 100.0;
			z += this.Perlin.GetValue(z * 0.01, z * 0.01) * 100.0;
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			// The int cast acts as a floor because x and z are non-negative here. Example:
			// VolcanoSize 100 and x 260 give 310 / 100 = 3.1, which is cut to 3, so the center is
			// 300.
			double centerX = this.VolcanoSize * (double)((int)((x + this.VolcanoSize * 0.5) / this.VolcanoSize));
			double centerZ = this.VolcanoSize * (double)((int)((z + this.VolcanoSize * 0.5) / this.VolcanoSize));
			if (this.MinNoise >= -1.0 && this.Perlin.GetValue(centerX, centerZ) <= this.MinNoise)
			{
				return 0.0;
			}
			centerX = (centerX - x) * (centerX - x);
			centerZ = (centerZ - z) * (centerZ - z);
			double result = 0.0;
			// Without Expodend this is the squared distance, which GetResult compares against its
			// own threshold.
			double measuredDistance = this.Expodend ? System.Math.Sqrt(centerX + centerZ) : (centerX + centerZ);
			result = measuredDistance;
			double distance = measuredDistance;
			double mid = this.Expodend ? (System.Math.Sqrt(this.VolcanoSize * 0.5) * this.CraterSize) : (this.CraterSize * (this.VolcanoSize * 0.5 + this.VolcanoSize * 0.5));
			return this.GetResult(result, distance, mid, x, z, centerX, centerZ);
		}

		public override double GetValue(double x, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			this.Perlin.Frequency = this.PerlinFrequency;
			// This overload warps with a finer sampling step and a shift scaled by VolcanoSize
			// rather than 100.
			x += this.Perlin.GetValue(x * 0.001, x * 0.001) * this.VolcanoSize;
			z += this.Perlin.GetValue(z * 0.001, z * 0.001) * this.VolcanoSize;
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			double centerX = this.VolcanoSize * (double)((int)((x + this.VolcanoSize * 0.5) / this.VolcanoSize));
			double centerZ = this.VolcanoSize * (double)((int)((z + this.VolcanoSize * 0.5) / this.VolcanoSize));
			if (this.MinNoise >= -1.0 && this.Perlin.GetValue(centerX, centerZ) <= this.MinNoise)
			{
				return 0.0;
			}
			centerX = (centerX - x) * (centerX - x);
			centerZ = (centerZ - z) * (centerZ - z);
			double num3 = 0.0;
			double clampedDistance = System.Math.Sqrt(centerX + centerZ);
			double distance;
			num3 = (distance = clampedDistance);
			// This overload skips GetResult. Within half of VolcanoSize * CraterSize it returns (1
			// - distance) * 2, and otherwise 1 - distance. With defaults, distance 3 gives -4 and
			// distance 300 gives -299.
			double mid = this.VolcanoSize * this.CraterSize;
			if (clampedDistance < mid / 2.0)
			{
				clampedDistance = mid / 2.0;
				return (1.0 - distance) * mid / clampedDistance;
			}
			return 1.0 - distance;
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			// y only travels to the child modules; the shape depends on x and z alone.
			double inputX = x;
			double inputY = y;
			double inputZ = z;
			x *= this.Frequency;
			z *= this.Frequency;
			this.Perlin.Frequency = this.PerlinFrequency;
			// The BiomeData overloads mirror the coordinates without the Perlin warp used by the
			// overloads above.
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			double centerX = this.VolcanoSize * (double)((int)((x + this.VolcanoSize * 0.5) / this.VolcanoSize));
			double centerZ = this.VolcanoSize * (double)((int)((z + this.VolcanoSize * 0.5) / this.VolcanoSize));
			if (this.MinNoise >= -1.0 && this.Perlin.GetValue(centerX, centerZ) <= this.MinNoise)
			{
				// A rejected cell returns OutsideVolcanoe's value when it is set, unlike the other
				// child modules, whose values are discarded.
				if (this.OutsideVolcanoe != null)
				{
					return this.OutsideVolcanoe.GetValue(inputX, inputY, inputZ, Modules);
				}
				return 0.0;
			}
			else
			{
				// Each cell gets a river direction. Perlin at ten times the center gives an angle
				// in degrees, and rotating (0, 1) about the z axis by that angle yields the unit
				// vector (-sin, cos); the Vector3 result converts back to a Vector2.
				float riverAngle = (float)this.Perlin.GetValue(centerX * 10.0, centerZ * 10.0) * 360f;
				Vector2 riverDirection = Quaternion.Euler(0f, 0f, riverAngle) * new Vector2(0f, 1f);
				if (this.InsideVolcanoe != null)
				{
					this.InsideVolcanoe.GetValue(inputX, inputY, inputZ, Modules);
				}
				// Takes the perpendicular distance from the scaled, mirrored point to the infinite
				// line through the center along that direction. The line's two points are 2 apart,
				// so the divisor in LineToPointDistance2D is never 0. Without rivers this stays 0,
				// and the river test below is skipped.
				double riverDistance = this.GenerateRivers ? LineToPointDistance2D(centerX + (double)riverDirection.x, centerZ + (double)riverDirection.y, centerX - (double)riverDirection.x, centerZ - (double)riverDirection.y, x, z, false) : 0.0;
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				double result = 0.0;
				double measuredDistance = this.Expodend ? System.Math.Sqrt(centerX + centerZ) : (centerX + centerZ);
				result = measuredDistance;
				double distance = measuredDistance;
				// This mid drives only the crater and river tests below; GetResult works out its
				// own threshold.
				double mid = this.Expodend ? (System.Math.Sqrt(this.VolcanoSize * 0.5) * this.CraterSize) : (this.CraterSize * (this.VolcanoSize * 0.5 + this.VolcanoSize * 0.5));
				// With defaults, mid / 2 is 250 on the squared distance, so InsideCrater runs
				// within about 15.8 units of the center.
				if (distance < mid / 2.0 && this.InsideCrater != null)
				{
					this.InsideCrater.GetValue(inputX, inputY, inputZ, Modules);
				}
				// A point outside that core lies on the river when its line distance is under 0.02
				// plus a Perlin wobble of 0.015 times the noise.
				if (this.GenerateRivers && distance > mid / 2.0 && riverDistance < 0.02 + this.Perlin.GetValue(x * 20.0, z * 20.0) * 0.015 && this.InsideRiver != null)
				{
					this.InsideRiver.GetValue(inputX, inputY, inputZ, Modules);
				}
				return this.GetResult(result, distance, mid, x, z, centerX, centerZ);
			}
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			double inputX = x;
			double inputZ = z;
			x *= this.Frequency;
			z *= this.Frequency;
			this.Perlin.Frequency = this.PerlinFrequency;
			if (x < 0.0)
			{
				x = -x;
			}
			if (z < 0.0)
			{
				z = -z;
			}
			double centerX = this.VolcanoSize * (double)((int)((x + this.VolcanoSize * 0.5) / this.VolcanoSize));
			double centerZ = this.VolcanoSize * (double)((int)((z + this.VolcanoSize * 0.5) / this.VolcanoSize));
			if (this.MinNoise >= -1.0 && this.Perlin.GetValue(centerX, centerZ) <= this.MinNoise)
			{
				if (this.OutsideVolcanoe != null)
				{
					return this.OutsideVolcanoe.GetValue(inputX, inputZ, Modules);
				}
				return 0.0;
			}
			else
			{
				float riverAngle = (float)this.Perlin.GetValue(centerX * 10.0, centerZ * 10.0) * 360f;
				Vector2 riverDirection = Quaternion.Euler(0f, 0f, riverAngle) * new Vector2(0f, 1f);
				double riverDistance = this.GenerateRivers ? LineToPointDistance2D(centerX + (double)riverDirection.x, centerZ + (double)riverDirection.y, centerX - (double)riverDirection.x, centerZ - (double)riverDirection.y, x, z, false) : 0.0;
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				double result = 0.0;
				double measuredDistance = this.Expodend ? System.Math.Sqrt(centerX + centerZ) : (centerX + centerZ);
				result = measuredDistance;
				double distance = measuredDistance;
				double mid = this.Expodend ? (System.Math.Sqrt(this.VolcanoSize * 0.5) * this.CraterSize) : (this.CraterSize * (this.VolcanoSize * 0.5 + this.VolcanoSize * 0.5));
				if (distance < mid / 2.0 && this.InsideCrater != null)
				{
					this.InsideCrater.GetValue(inputX, inputZ, Modules);
				}
				if (this.GenerateRivers && distance > mid / 2.0 && riverDistance < 0.02 + this.Perlin.GetValue(x * 20.0, z * 20.0) * 0.015 && this.InsideRiver != null)
				{
					this.InsideRiver.GetValue(inputX, inputZ, Modules);
				}
				// Unlike in the three-coordinate overload, InsideVolcanoe runs here after the
				// crater and river modules.
				if (this.InsideVolcanoe != null)
				{
					this.InsideVolcanoe.GetValue(inputX, inputZ, Modules);
				}
				return this.GetResult(result, distance, mid, x, z, centerX, centerZ);
			}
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
			double dx = pointAx - pointBx;
			double dy = pointAy - pointBy;
			return System.Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Returns the absolute perpendicular distance from C to line AB, computed as the cross
		/// product divided by the length of AB. With isSegment set, a point past B is measured to B
		/// instead.
		/// </summary>
		private static double LineToPointDistance2D(double pointAx, double pointAy, double pointBx, double pointBy, double pointCx, double pointCy, bool isSegment)
		{
			double lineDistance = CrossProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy) / Distance(pointAx, pointAy, pointBx, pointBy);
			if (isSegment)
			{
				double dot1 = DotProduct(pointAx, pointAy, pointBx, pointBy, pointCx, pointCy);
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
