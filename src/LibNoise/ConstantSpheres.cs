/*
 * Produces a field of round bumps on a grid in the x-z plane. Each GetValue scales x and z by
 * Frequency and snaps the point to the nearest cell center, with centers SphereSize apart. It
 * returns 1 minus four times the distance to that center, or -1 when a Perlin sample at the center
 * does not exceed MinNoise. The y argument of the three-argument overloads is ignored. The
 * BiomeData overloads also add NameHashCode to Modules.Noises for points in kept cells, so Init
 * must run after Name is set for that tagging to happen.
 */
using System;
using UnityEngine;

namespace LibNoise
{
	public class ConstantSpheres : IModule
	{
		private Perlin Perlin;
		internal int NameHashCode;
		public string Name;
		/// <summary>
		/// The constructor overwrites this initial value with 0.1, so new instances start at 0.1.
		/// </summary>
		public double Frequency = 0.10000000149011612;
		public double SphereSize = 2.0;
		public double MinNoise = -1.0;
		public double SphereNoise = 0.1;

		public ConstantSpheres()
		{
			this.Frequency = 0.1;
			this.Perlin = new Perlin();
		}

		/// <summary>
		/// Caches the hash of Name. An empty or null Name leaves 0, which the BiomeData overloads
		/// treat as no tag; so does a name whose hash happens to be 0.
		/// </summary>
		public override void Init()
		{
			if (!string.IsNullOrEmpty(this.Name))
			{
				this.NameHashCode = this.Name.GetHashCode();
			}
			else
			{
				this.NameHashCode = 0;
			}
		}

		public override double GetValue(double x, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			// The Perlin instance is reconfigured on every call, so a change to SphereNoise
			// applies from the next sample on.
			this.Perlin.Frequency = this.SphereNoise;
			// This rounds to the nearest cell center. Example: SphereSize
			// 2, x 2.9 gives (2.9 + 1) / 2 = 1.95, floored to 1, so the center is 2.
			double centerX = this.SphereSize * System.Math.Floor((x + this.SphereSize * 0.5) / this.SphereSize);
			double centerZ = this.SphereSize * System.Math.Floor((z + this.SphereSize * 0.5) / this.SphereSize);
			// A MinNoise below -1 skips the Perlin test and keeps every cell. In a kept cell, a
			// distance of 0.1 from the center gives 1 - 0.4 = 0.6. The result reaches 0 at
			// distance 0.25 and keeps falling further out.
			if (this.MinNoise < -1.0 || this.Perlin.GetValue(centerX, centerZ) > this.MinNoise)
			{
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				return 1.0 - System.Math.Sqrt(centerX + centerZ) * 4.0;
			}
			return -1.0;
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			this.Perlin.Frequency = this.SphereNoise;
			double centerX = this.SphereSize * System.Math.Floor((x + this.SphereSize * 0.5) / this.SphereSize);
			double centerZ = this.SphereSize * System.Math.Floor((z + this.SphereSize * 0.5) / this.SphereSize);
			if (this.MinNoise < -1.0 || this.Perlin.GetValue(centerX, centerZ) > this.MinNoise)
			{
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				if (this.NameHashCode != 0)
				{
					Modules.Noises.Add(this.NameHashCode);
				}
				return 1.0 - System.Math.Sqrt(centerX + centerZ) * 4.0;
			}
			return -1.0;
		}

		public override double GetValue(double x, double y, double z)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			this.Perlin.Frequency = this.SphereNoise;
			double centerX = this.SphereSize * System.Math.Floor((x + this.SphereSize * 0.5) / this.SphereSize);
			double centerZ = this.SphereSize * System.Math.Floor((z + this.SphereSize * 0.5) / this.SphereSize);
			if (this.MinNoise < -1.0 || this.Perlin.GetValue(centerX, centerZ) > this.MinNoise)
			{
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				return 1.0 - System.Math.Sqrt(centerX + centerZ) * 4.0;
			}
			return -1.0;
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			x *= this.Frequency;
			z *= this.Frequency;
			this.Perlin.Frequency = this.SphereNoise;
			double centerX = this.SphereSize * System.Math.Floor((x + this.SphereSize * 0.5) / this.SphereSize);
			double centerZ = this.SphereSize * System.Math.Floor((z + this.SphereSize * 0.5) / this.SphereSize);
			if (this.MinNoise < -1.0 || this.Perlin.GetValue(centerX, centerZ) > this.MinNoise)
			{
				centerX = (centerX - x) * (centerX - x);
				centerZ = (centerZ - z) * (centerZ - z);
				if (this.NameHashCode != 0)
				{
					Modules.Noises.Add(this.NameHashCode);
				}
				return 1.0 - System.Math.Sqrt(centerX + centerZ) * 4.0;
			}
			return -1.0;
		}
	}
}
