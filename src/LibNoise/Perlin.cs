/*
 * Produces fractal gradient noise by adding OctaveCount layers of lattice noise. Each octave wraps
 * the scaled coordinates with MakeInt32Range and finds the enclosing lattice cell. It then smooths
 * the fractional offsets with the curve picked by NoiseQuality and blends gradient values taken
 * from LatticeGradient3D or LatticeGradient2D at the cell corners. Between octaves the coordinates
 * are multiplied by Lacunarity and the amplitude by Persistence, and each octave hashes with Seed
 * plus its index. The two-coordinate overloads work in the x-z plane, and the BiomeData overloads
 * compute the same result as their plain counterparts.
 */
using System;
namespace LibNoise
{
	public class Perlin : GradientNoiseBasis
	{
		private const int MaxOctaves = 30;
		/// <summary>
		/// Number of layers summed; at 0 or below the loop never runs and every GetValue returns 0.
		/// </summary>
		public int OctaveCount = 1;

		/// <summary>
		/// With these defaults the octaves sample at frequencies 1, 2, 4, 8, 16 and 32 with weights
		/// 1, 0.5, 0.25, 0.125, 0.0625 and 0.03125, which sum to 1.96875.
		/// </summary>
		public Perlin ()
		{
			Frequency = 1.0;
			Lacunarity = 2.0;
			OctaveCount = 6;
			Persistence = 0.5;
			NoiseQuality = NoiseQuality.Standard;
			Seed = 0;
		}

		public double Frequency { get; set; }

		public double Persistence { get; set; }

		public NoiseQuality NoiseQuality { get; set; }

		public int Seed { get; set; }

		public double Lacunarity { get; set; }

		public void SetSeed (int Seed)
		{
			this.Seed = Seed;
		}

		public void SetFrequency (double Frequency)
		{
			this.Frequency = Frequency;
		}

		public void SetPersistence (double Persistence)
		{
			this.Persistence = Persistence;
		}

		public void SetLacunarity (double Lacunarity)
		{
			this.Lacunarity = Lacunarity;
		}

		public void SetOctaveCount (int OctaveCount)
		{
			this.OctaveCount = OctaveCount;
		}

		public override double GetValue (double x, double y, double z)
		{
			double Value = 0.0;
			double CurPersistence = 1.0;
			double nx, ny, nz;
			int NoiseSeed;

			// Frequency scales the input once; later octaves multiply the already scaled
			// coordinates by Lacunarity.
			x *= Frequency;
			y *= Frequency;
			z *= Frequency;
			
			int x0;
			int x1;
			int y0;
			int y1;
			int z0;
			int z1;
			
			double xs = 0, ys = 0, zs = 0;

			for (int CurOctave = 0; CurOctave < OctaveCount; CurOctave++) {
				
				nx = MakeInt32Range (x);
				ny = MakeInt32Range (y);
				nz = MakeInt32Range (z);
				// Masking to 32 bits and casting back keeps the bits of Seed + CurOctave, so each
				// octave hashes its corners with a different seed.
				NoiseSeed = (int)((Seed + CurOctave) & 0xffffffff);

				// Floors each coordinate: 2.7 gives 2 and -0.3 gives -1. At an exact non-positive
				// integer such as -2.0, the cell to the left (-3) is chosen with a fractional
				// offset of 1 instead of 0.
				x0 = (nx > 0.0 ? (int)nx : (int)nx - 1);
				x1 = x0 + 1;
				y0 = (ny > 0.0 ? (int)ny : (int)ny - 1);
				y1 = y0 + 1;
				z0 = (nz > 0.0 ? (int)nz : (int)nz - 1);
				z1 = z0 + 1;
				
				// Low blends the raw offsets linearly; Standard and High first pass them through
				// Math.SCurve3 or Math.SCurve5.
				switch(this.NoiseQuality){
				case NoiseQuality.Low:{
					xs = (nx - x0);
					ys = (ny - y0);
					zs = (nz - z0);
				}break;
				case NoiseQuality.Standard:{
					xs = Math.SCurve3 (nx - x0);
					ys = Math.SCurve3 (ny - y0);
					zs = Math.SCurve3 (nz - z0);
				}break;
				case NoiseQuality.High:{
					xs = Math.SCurve5 (nx - x0);
					ys = Math.SCurve5 (ny - y0);
					zs = Math.SCurve5 (nz - z0);
				}break;
				}

				// Interpolate between the lattice values to calculate the final noise value.
				
				unchecked{
				// Blends along x on the four cell edges, then along y, then along z; in each pair
				// the lower corner takes the (1 - s) weight and the upper corner takes s.
				double tx1 = LatticeGradient3D (nx, ny, nz, x0, y0, z0, NoiseSeed);
				double tx2 = LatticeGradient3D (nx, ny, nz, x1, y0, z0, NoiseSeed);
				double interpolX0Y0 = (1 - xs) * tx1 + xs * tx2;
				
				double y1_tx1 = LatticeGradient3D (nx, ny, nz, x0, y1, z0, NoiseSeed);
				double y1_tx2 = LatticeGradient3D (nx, ny, nz, x1, y1, z0, NoiseSeed);
				double interpolX0Y1 = (1 - xs) * y1_tx1 + xs * y1_tx2;
				
				double interpolXY0 = (1 - ys) * interpolX0Y0 + ys * interpolX0Y1;
				
				double z1_tx1 = LatticeGradient3D (nx, ny, nz, x0, y0, z1, NoiseSeed);
				double z1_tx2 = LatticeGradient3D (nx, ny, nz, x1, y0, z1, NoiseSeed);
				double interpolZ1Y0 = (1 - xs) * z1_tx1 + xs * z1_tx2;

				double z1y1_tx1 = LatticeGradient3D (nx, ny, nz, x0, y1, z1, NoiseSeed);
				double z1y1_tx2 = LatticeGradient3D (nx, ny, nz, x1, y1, z1, NoiseSeed);
				double interpolZ1Y1 = (1 - xs) * z1y1_tx1 + xs * z1y1_tx2;
				
				double interpolXY1 = (1 - ys) * interpolZ1Y0 + ys * interpolZ1Y1;

				// Each octave's contribution is weighted by CurPersistence: 1, then Persistence,
				// then Persistence squared, and so on.
				Value += (((1 - zs) * interpolXY0 + zs * interpolXY1)) * CurPersistence;
				}
				// Prepare the next octave.

				x *= Lacunarity;
				y *= Lacunarity;
				z *= Lacunarity;
				CurPersistence *= Persistence;
			}

			return Value;

		}

		/// <summary>
		/// Same octave loop on the x-z plane, blending four corners bilinearly instead of eight
		/// trilinearly.
		/// </summary>
		public override double GetValue (double x, double z)
		{
			double Value = 0.0;
			double CurPersistence = 1.0;
			double nx, nz;
			int NoiseSeed;
			
			x *= Frequency;
			z *= Frequency;
			
			int x0;
			int x1;
			int z0;
			int z1;
			
			double xs = 0, zs = 0;
			
			for (int CurOctave = 0; CurOctave < OctaveCount; CurOctave++) {
				
				nx = MakeInt32Range (x);
				nz = MakeInt32Range (z);
				
				NoiseSeed = (int)((Seed + CurOctave) & 0xffffffff);
				
				x0 = (nx > 0.0 ? (int)nx : (int)nx - 1);
				x1 = x0 + 1;
				z0 = (nz > 0.0 ? (int)nz : (int)nz - 1);
				z1 = z0 + 1;
				
				switch(this.NoiseQuality){
				case NoiseQuality.Low:{
					xs = (nx - x0);
					zs = (nz - z0);
				}break;
				case NoiseQuality.Standard:{
					xs = Math.SCurve3 (nx - x0);
					zs = Math.SCurve3 (nz - z0);
				}break;
				case NoiseQuality.High:{
					xs = Math.SCurve5 (nx - x0);
					zs = Math.SCurve5 (nz - z0);
				}break;
				}

				// Interpolate between the lattice values to calculate the final noise value.
				
				unchecked{
				double tx1 = LatticeGradient2D (nx, nz, x0, z0, NoiseSeed);
				double tx2 = LatticeGradient2D (nx, nz, x1, z0, NoiseSeed);
				double interpol0Z = (1 - xs) * tx1 + xs * tx2;
				
				double tz1 = LatticeGradient2D (nx, nz, x0, z1, NoiseSeed);
				double tz2 = LatticeGradient2D (nx, nz, x1, z1, NoiseSeed);
				double interpol1Z = (1 - xs) * tz1 + xs * tz2;

				Value += (((1 - zs) * interpol0Z + zs * interpol1Z)) * CurPersistence;

				}

				// Prepare the next octave.
				
				x *= Lacunarity;
				z *= Lacunarity;
				CurPersistence *= Persistence;
			}
			
			return Value;
		}

		/// <summary>
		/// Modules is not read; the result matches GetValue(x, y, z).
		/// </summary>
		public override double GetValue (double x, double y, double z, BiomeData Modules)
		{
			double Value = 0.0;
			double CurPersistence = 1.0;
			double nx, ny, nz;
			int NoiseSeed;
			
			x *= Frequency;
			y *= Frequency;
			z *= Frequency;
			
			int x0;
			int x1;
			int y0;
			int y1;
			int z0;
			int z1;
			
			double xs = 0, ys = 0, zs = 0;
			
			for (int CurOctave = 0; CurOctave < OctaveCount; CurOctave++) {
				
				nx = MakeInt32Range (x);
				ny = MakeInt32Range (y);
				nz = MakeInt32Range (z);
				NoiseSeed = (int)((Seed + CurOctave) & 0xffffffff);
				
				x0 = (nx > 0.0 ? (int)nx : (int)nx - 1);
				x1 = x0 + 1;
				y0 = (ny > 0.0 ? (int)ny : (int)ny - 1);
				y1 = y0 + 1;
				z0 = (nz > 0.0 ? (int)nz : (int)nz - 1);
				z1 = z0 + 1;
				
				switch(this.NoiseQuality){
				case NoiseQuality.Low:{
					xs = (nx - x0);
					ys = (ny - y0);
					zs = (nz - z0);
				}break;
				case NoiseQuality.Standard:{
					xs = Math.SCurve3 (nx - x0);
					ys = Math.SCurve3 (ny - y0);
					zs = Math.SCurve3 (nz - z0);
				}break;
				case NoiseQuality.High:{
					xs = Math.SCurve5 (nx - x0);
					ys = Math.SCurve5 (ny - y0);
					zs = Math.SCurve5 (nz - z0);
				}break;
				}
				
				// Interpolate between the lattice values to calculate the final noise value.
				
				unchecked{
				double tx1 = LatticeGradient3D (nx, ny, nz, x0, y0, z0, NoiseSeed);
				double tx2 = LatticeGradient3D (nx, ny, nz, x1, y0, z0, NoiseSeed);
				double interpolX0Y0 = (1d - xs) * tx1 + xs * tx2;
				
				double y1_tx1 = LatticeGradient3D (nx, ny, nz, x0, y1, z0, NoiseSeed);
				double y1_tx2 = LatticeGradient3D (nx, ny, nz, x1, y1, z0, NoiseSeed);
				double interpolX0Y1 = (1 - xs) * y1_tx1 + xs * y1_tx2;
				
				double interpolXY0 = (1 - ys) * interpolX0Y0 + ys * interpolX0Y1;
				
				double z1_tx1 = LatticeGradient3D (nx, ny, nz, x0, y0, z1, NoiseSeed);
				double z1_tx2 = LatticeGradient3D (nx, ny, nz, x1, y0, z1, NoiseSeed);
				double interpolZ1Y0 = (1 - xs) * z1_tx1 + xs * z1_tx2;

				double z1y1_tx1 = LatticeGradient3D (nx, ny, nz, x0, y1, z1, NoiseSeed);
				double z1y1_tx2 = LatticeGradient3D (nx, ny, nz, x1, y1, z1, NoiseSeed);
				double interpolZ1Y1 = (1 - xs) * z1y1_tx1 + xs * z1y1_tx2;
				
				double interpolXY1 = (1 - ys) * interpolZ1Y0 + ys * interpolZ1Y1;
				
				Value += (((1 - zs) * interpolXY0 + zs * interpolXY1)) * CurPersistence;
				}
				// Prepare the next octave.
				
				x *= Lacunarity;
				y *= Lacunarity;
				z *= Lacunarity;
				CurPersistence *= Persistence;
			}
			
			return Value;
		}
		
		/// <summary>
		/// Modules is not read; the result matches GetValue(x, z).
		/// </summary>
		public override double GetValue (double x, double z, BiomeData Modules)
		{
			double Value = 0.0;
			double CurPersistence = 1.0;
			double nx, nz;
			int NoiseSeed;
			
			x *= Frequency;
			z *= Frequency;
			
			int x0;
			int x1;
			int z0;
			int z1;
			
			double xs = 0, zs = 0;
			
			for (int CurOctave = 0; CurOctave < OctaveCount; CurOctave++) {
				
				nx = MakeInt32Range (x);
				nz = MakeInt32Range (z);
				
				NoiseSeed = (int)((Seed + CurOctave) & 0xffffffff);
				
				x0 = (nx > 0.0 ? (int)nx : (int)nx - 1);
				x1 = x0 + 1;
				z0 = (nz > 0.0 ? (int)nz : (int)nz - 1);
				z1 = z0 + 1;
				
				switch(this.NoiseQuality){
				case NoiseQuality.Low:{
					xs = (nx - x0);
					zs = (nz - z0);
				}break;
				case NoiseQuality.Standard:{
					xs = Math.SCurve3 (nx - x0);
					zs = Math.SCurve3 (nz - z0);
				}break;
				case NoiseQuality.High:{
					xs = Math.SCurve5 (nx - x0);
					zs = Math.SCurve5 (nz - z0);
				}break;
				}
				
				// Interpolate between the lattice values to calculate the final noise value.
				
				unchecked{
				double tx1 = LatticeGradient2D (nx, nz, x0, z0, NoiseSeed);
				double tx2 = LatticeGradient2D (nx, nz, x1, z0, NoiseSeed);
				double interpol0Z = (1 - xs) * tx1 + xs * tx2;
				
				double tz1 = LatticeGradient2D (nx, nz, x0, z1, NoiseSeed);
				double tz2 = LatticeGradient2D (nx, nz, x1, z1, NoiseSeed);
				double interpol1Z = (1 - xs) * tz1 + xs * tz2;
				
				Value += (((1 - zs) * interpol0Z + zs * interpol1Z)) * CurPersistence;
				}
				
				// Prepare the next octave.
				
				x *= Lacunarity;
				z *= Lacunarity;
				CurPersistence *= Persistence;
			}
			
			return Value;
		}

		// Wraps a coordinate so that it fits into a 32-bit integer lattice.
		private static double MakeInt32Range (double n)
		{
			// IEEERemainder returns a value within half the divisor, so the upper branch maps n
			// into -2147483648 to 0 and the lower branch into 0 to 2147483648; values already
			// inside the band pass through unchanged.
			if (n >= 1073741824.0) {
				return 2.0 * System.Math.IEEERemainder (n, 1073741824.0) - 1073741824.0;
			} else if (n <= -1073741824.0) {
				return 2.0 * System.Math.IEEERemainder (n, 1073741824.0) + 1073741824.0;
			} else {
				return n;
			}
		}

		private double LatticeGradient3D (double fx, double fy, double fz, int ix, int iy, int iz, int NoiseSeed)
		{
			unchecked{
			// Mixes the corner's integer coordinates and the octave seed with the
			// GradientNoiseBasis multipliers. Masking to 32 bits makes the long non-negative, so
			// the right shift brings in zeros, and the xor fold followed by & 0xff yields a slot
			// from 0 to 255.
			long VectorIndex = (XNoiseGen * ix + YNoiseGen * iy + ZNoiseGen * iz + SeedNoiseGen * NoiseSeed) & 0xffffffff;
			VectorIndex ^= (VectorIndex >> 8);
			VectorIndex &= 0xff;

			// Each slot spans four entries of RandomVectors, so the table must hold at least 1024
			// values. The first three entries are the gradient, and the result is its dot product
			// with the offset from this corner, scaled by 2.12.
			return (GradientNoiseBasis.RandomVectors[VectorIndex << 2] * (fx - ix)
				+ GradientNoiseBasis.RandomVectors[(VectorIndex << 2) + 1] * (fy - iy)
				+ GradientNoiseBasis.RandomVectors[(VectorIndex << 2) + 2] * (fz - iz)) * 2.12;
			}
		}

		private double LatticeGradient2D (double fx, double fz, int ix, int iz, int NoiseSeed)
		{
			unchecked{
			// Same hash as LatticeGradient3D with the iy term dropped.
			long VectorIndex = (XNoiseGen * ix + ZNoiseGen * iz + SeedNoiseGen * NoiseSeed) & 0xffffffff;
			VectorIndex ^= (VectorIndex >> 8);
			VectorIndex &= 0xff;

			// Uses entries 0 and 2 of the slot, the x and z parts of the gradient, and skips entry
			// 1.
			return (GradientNoiseBasis.RandomVectors[VectorIndex << 2] * (fx - ix)
				+ GradientNoiseBasis.RandomVectors[(VectorIndex << 2) + 2] * (fz - iz)) * 2.12;
			}
		}
	}
}
