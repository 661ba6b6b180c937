/*
 * Publishes the value of the Value module into the given BiomeData under the hash of Name, and
 * returns 0 so it adds nothing to the surrounding result. The overloads without BiomeData do
 * nothing and return 0. Init computes the hash, so it must run after Name is set.
 */
using UnityEngine;

namespace LibNoise
{
	public class CustomNoiseData : IModule
	{
		public string Name;
		public bool SelectUpper;
		public bool SelectLower;
		public IModule Value;
		/// <summary>
		/// Holds the last value this instance computed, carried over from one sampled point to the
		/// next.
		/// </summary>
		private double LastValue;
		private int NameHashCode;

		public CustomNoiseData()
		{
		}

		public override void Init()
		{
			if (string.IsNullOrEmpty(this.Name))
			{
				this.NameHashCode = 0;
				return;
			}
			this.NameHashCode = this.Name.GetHashCode();
		}

		public override double GetValue(double x, double y, double z)
		{
			return 0.0;
		}

		public override double GetValue(double x, double z)
		{
			return 0.0;
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			// Value must be set. Whichever branch is taken, the new value is stored in Modules and
			// becomes LastValue for the next call.
			double value = this.Value.GetValue(x, y, z, Modules);
			if (this.SelectUpper && value > this.LastValue)
			{
				this.LastValue = value;
				Modules.SetCustomNoiseData(this.NameHashCode, value);
				return 0.0;
			}
			if (this.SelectLower && value < this.LastValue)
			{
				this.LastValue = value;
				Modules.SetCustomNoiseData(this.NameHashCode, value);
				return 0.0;
			}
			this.LastValue = value;
			Modules.SetCustomNoiseData(this.NameHashCode, value);
			return 0.0;
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			double value = this.Value.GetValue(x, z, Modules);
			if (this.SelectUpper && value > this.LastValue)
			{
				this.LastValue = value;
				Modules.SetCustomNoiseData(this.NameHashCode, value);
				return 0.0;
			}
			if (this.SelectLower && value < this.LastValue)
			{
				this.LastValue = value;
				Modules.SetCustomNoiseData(this.NameHashCode, value);
				return 0.0;
			}
			this.LastValue = value;
			Modules.SetCustomNoiseData(this.NameHashCode, value);
			return 0.0;
		}
	}
}
