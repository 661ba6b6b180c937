/*
 * Swiss/Jordan-style turbulence built from SourceModule samples in the x-z plane. Only the 2D
 * overload that takes BiomeData produces a value; the other overloads return 0. Each octave
 * squares its sample, and earlier octaves shift where the next sample is taken and damp how much
 * it adds. SourceModule must be set before use.
 */
using UnityEngine;

namespace LibNoise
{
	public class SwissTurbulence : IModule
	{
		public int Octaves;
		public float Lacunarity = 2f;
		public float Gain = 0.5f;
		public float Gain1 = 0.8f;
		public float Warp = 0.15f;
		public float Warp0 = 0.4f;
		public float Damp0 = 1;
		public float Damp = 0.8f;
		public float DampScale = 1;

		public IModule SourceModule
		{
			get;
			set;
		}

		public override void Init()
		{
			base.Init();
		}

		public override double GetValue(double x, double y, double z)
		{
			return 0;
		}

		public override double GetValue(double x, double z)
		{
			return 0;
		}

		public override double GetValue(double x, double y, double z, BiomeData Modules)
		{
			return 0;
		}

		public override double GetValue(double x, double z, BiomeData Modules)
		{
			// Passes the fields as tuning values. The seed argument of 1 is fixed.
			return jordanTurbulence(x, z, 1, Octaves, Lacunarity, Gain1, Gain, Warp0, Warp, Damp0, Damp, DampScale);
		}

		public double jordanTurbulence(double x, double z, float seed, int octaves, float lacunarity = 2.0f, float gain1 = 0.8f, float gain = 0.5f, float warp0 = 0.4f, float warp = 0.35f, float damp0 = 1.0f, float damp = 0.8f, float damp_scale = 1.0f)
		{
			Vector3 sw = new Vector3();
			sw.x = (float)SourceModule.GetValue(x, z);
			float up;
			sw.z = up = sw.x;
			sw.y = up;
			float uv;
			// Every component of sw holds the same sample, so n is that sample squared in each
			// component.
			Vector3 n = sw * sw.x;

			float sum = n.x;
			// Example: a first sample of 0.5 gives n = 0.25, warp offset (0.1, 0.1) and damp
			// accumulator (0.25, 0.25).
			Vector2 dgensum = warp0 * new Vector2(n.y, n.z);
			Vector2 dgensum2 = damp0 * new Vector2(n.y, n.z);

			float uaa;
			float scale = uaa = gain1;

			float lacunarity_i = lacunarity;

			float gain_scale_i = uaa * gain;

			// The loop runs octaves - 1 times; with octaves at 1 or below, only the first squared
			// sample is returned.
			for (int i = 1; i < octaves; i++)
			{
				// The frequency grows by lacunarity each octave, and the coordinates are offset by
				// the accumulated warp.
				uv = up = (float)SourceModule.GetValue(x * lacunarity_i + dgensum.x, z * lacunarity_i + dgensum.y);

				sw.z = up = uv;
				sw.y = up = uv;
				sw.x = up;
				n = sw * sw.x;

				sum += gain_scale_i * n.x;
				dgensum.x += warp * n.y;
				dgensum.y += warp * n.z;

				dgensum2.x += damp * n.y;
				dgensum2.y += damp * n.z;

				lacunarity_i *= lacunarity;
				scale *= gain;
				float uac = Vector2.Dot(dgensum2, dgensum2);
				// A larger accumulated damp vector brings the factor closer to 1, so later octaves
				// keep more of their weight.
				gain_scale_i = scale * (1 - (damp_scale / (1.0f + uac)));
			}

			return sum;
		}
	}
}
