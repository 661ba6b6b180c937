/*
 * Carves river channels into a biome height. Source gives a river value; where it lies within
 * RiverSize of 0, the Biome result is blended toward Biome times RiverScale, and elsewhere the
 * Biome result passes through unchanged. The BiomeData overload also evaluates InsideRiver or
 * OutsideRiver for their side effects, choosing by how close the value is to 0. Source and Biome
 * must be set.
 */
using System;
using UnityEngine;

namespace LibNoise
{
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
			double outsideValue = 0.0;
			double insideValue = 0.0;
			double edgeFalloff = 0.0;
			double lowerBound = 0.0;
			double upperBound = 0.0;
			// Outside the band from -RiverSize to RiverSize, the biome value is returned
			// unchanged.
			if (value < -this.RiverSize)
			{
				return this.Biome.GetValue(x, z);
			}
			if (value < 0.0)
			{
				double biomeValue = this.Biome.GetValue(x, z);
				// With edgeFalloff at half of RiverSize, lowerBound - edgeFalloff equals
				// -RiverSize and lowerBound + edgeFalloff equals 0. So the lower-edge blend below
				// covers this whole half of the band, from the plain biome value at -RiverSize to
				// the scaled one at 0.
				edgeFalloff = this.RiverSize * 0.5;
				lowerBound = -edgeFalloff;
				upperBound = this.RiverSize + edgeFalloff;
				outsideValue = biomeValue;
				insideValue = biomeValue * this.RiverScale;
			}
			else if (value < this.RiverSize)
			{
				double biomeValue = this.Biome.GetValue(x, z);
				edgeFalloff = this.RiverSize * 0.5;
				// Here lowerBound - edgeFalloff is 0 and lowerBound + edgeFalloff is RiverSize. So
				// the blend runs from the scaled value at 0 back up to the plain biome value at
				// RiverSize.
				lowerBound = this.RiverSize - edgeFalloff;
				upperBound = 1.0 + edgeFalloff;
				outsideValue = biomeValue * this.RiverScale;
				insideValue = biomeValue;
			}
			else
			{
				return this.Biome.GetValue(x, z);
			}
			if (value < lowerBound - edgeFalloff)
			{
				return outsideValue;
			}
			if (value < lowerBound + edgeFalloff)
			{
				double lowerEdgeStart = lowerBound - edgeFalloff;
				// Example with defaults: value -0.075 gives t = (-0.075 + 0.15) / 0.15 = 0.5. The
				// result is the outside-to-inside interpolation at SCurve3(0.5).
				return Math.LinearInterpolate(outsideValue, insideValue, Math.SCurve3((value - lowerEdgeStart) / (lowerBound + edgeFalloff - lowerEdgeStart)));
			}
			if (value < upperBound - edgeFalloff)
			{
				return insideValue;
			}
			if (value >= upperBound + edgeFalloff)
			{
				return outsideValue;
			}
			double upperEdgeStart = upperBound - edgeFalloff;
			return Math.LinearInterpolate(insideValue, outsideValue, Math.SCurve3((value - upperEdgeStart) / (upperBound + edgeFalloff - upperEdgeStart)));
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			double value = this.Source.GetValue(x, z, Modules);
			double outsideValue = 0.0;
			double insideValue = 0.0;
			double edgeFalloff = 0.0;
			double lowerBound = 0.0;
			double upperBound = 0.0;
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
				double biomeValue = this.Biome.GetValue(x, z, Modules);
				edgeFalloff = this.RiverSize * 0.5;
				lowerBound = -edgeFalloff;
				upperBound = this.RiverSize + edgeFalloff;
				outsideValue = biomeValue;
				insideValue = biomeValue * this.RiverScale;
				// InsideRiverPCT picks the child by the share of the half band covered. With
				// RiverSize 0.15 and InsideRiverPCT 0.5, value -0.1 gives 0.67, so OutsideRiver is
				// called. The default of 1.0 sends every value strictly inside the band to
				// InsideRiver.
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
				double biomeValue = this.Biome.GetValue(x, z, Modules);
				edgeFalloff = this.RiverSize * 0.5;
				lowerBound = this.RiverSize - edgeFalloff;
				upperBound = 1.0 + edgeFalloff;
				outsideValue = biomeValue * this.RiverScale;
				insideValue = biomeValue;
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
			if (value < lowerBound - edgeFalloff)
			{
				return outsideValue;
			}
			if (value < lowerBound + edgeFalloff)
			{
				double lowerEdgeStart = lowerBound - edgeFalloff;
				return Math.LinearInterpolate(outsideValue, insideValue, Math.SCurve3((value - lowerEdgeStart) / (lowerBound + edgeFalloff - lowerEdgeStart)));
			}
			if (value < upperBound - edgeFalloff)
			{
				return insideValue;
			}
			if (value >= upperBound + edgeFalloff)
			{
				return outsideValue;
			}
			double upperEdgeStart = upperBound - edgeFalloff;
			return Math.LinearInterpolate(insideValue, outsideValue, Math.SCurve3((value - upperEdgeStart) / (upperBound + edgeFalloff - upperEdgeStart)));
		}
	}
}
