/*
 * Samples a LibNoise module over a Size by Size grid centred on CenterX and CenterZ, with samples
 * Scale apart. Each sample stores a height, plus a colour that a callback chooses from that
 * sample's biome data. The result can then be drawn into Unity textures. Both buffers are x-major
 * (k = x * Size + z), and Init must size them before Generate runs.
 */
using System;
using UnityEngine;

namespace TerrainEngine
{
	public class HeightMapBiomeContainer : TerrainEngine.HeightMapContainer
	{
		public double CenterX, CenterZ;
		public Color[] Colors;
		public BiomeData Biomes = new BiomeData();
		public delegate Color GetColorFunction(BiomeData Biomes);

		public double Scale = 1.0;

		public override void Init(int size)
		{
			base.Init(size);
			Colors = new Color[size * size];
		}

		public void Generate(LibNoise.IModule Module, GetColorFunction Func, bool OnlyX = false)
		{
			int XX, ZZ;
			int k = 0;
			XX = ZZ = 0;
			double cx, cz;

			double Height = 0;
			Biomes.Clear();
			if (OnlyX == false)
			{
				XX = 0;
				for (; XX < this.Size; XX++)
				{
					// With Size 64 and Scale 1, XX 0 samples CenterX - 32.
					cx = CenterX + (XX - Size / 2.0) * Scale;
					ZZ = 0;
					for (; ZZ < this.Size; ZZ++)
					{
						cz = CenterZ + (ZZ - Size / 2.0) * Scale;

						// Start and End bracket the ids the module records for this sample, so
						// Func sees only its slice; CleanNoises then empties the list before the
						// next sample.
						Biomes.Start();
						Height = Module.GetValue(cx, cz, Biomes);
						Biomes.End();

						Heights[k] = (float)Height;
						Colors[k] = Func(Biomes);
						Biomes.CleanNoises();

						k++;
					}
				}
			}
			else
			{
				// Samples only the z = 0 row: ZZ stays 0, and k steps by Size so each value lands
				// at index XX * Size.
				XX = 0;
				for (; XX < this.Size; XX++)
				{
					cx = CenterX + (XX - Size / 2.0) * Scale;
					cz = CenterZ + (ZZ - Size / 2.0) * Scale;

					Biomes.Start();
					Height = Module.GetValue(cx, cz, Biomes);
					Biomes.End();

					Heights[k] = (float)Height;
					Colors[k] = Func(Biomes);
					Biomes.CleanNoises();

					k += Size;
				}
			}
		}

		public UnityEngine.Texture2D ConvertToHeightMapTexture(ref UnityEngine.Texture2D Texture)
		{
			if (Texture == null)
				Texture = new UnityEngine.Texture2D(this.Size, this.Size);

			UnityEngine.Vector2 MinMax = FindMinMax();
			int k = 0;

			Color Color = new Color(0, 0, 0, 1);
			double Value = 0;

			// MinMax.y now holds the height range, so a height maps to 0..1 and then to a
			// brightness of 0.5..1 that darkens the sample colour.
			MinMax.y = MinMax.y - MinMax.x;
			for (int x = 0; x < this.Size; x++)
			{
				for (int z = 0; z < this.Size; z++)
				{
					Value = Heights[k];
					Value = (Value - MinMax.x) / MinMax.y;
					Color.r = Color.g = Color.b = 0.5f + (float)Value * 0.5f;

					Texture.SetPixel(x, z, Colors[k] * Color);

					k++;
				}
			}

			Texture.Apply();
			return Texture;
		}

		public UnityEngine.Texture2D ConverToGraphTexture(ref UnityEngine.Texture2D Texture)
		{
			if (Texture == null)
				Texture = new UnityEngine.Texture2D(this.Size, this.Size);

			UnityEngine.Vector2 MinMax = FindMinMax();
			int k = 0;
			int x, z;
			Color Color = new Color(0, 0, 0, 1);
			double Value = 0;


			MinMax.y = MinMax.y - MinMax.x;

			// Graphs column z = 0: white background, a black pixel at row Half + Value * Half
			// (Value 0.5 with Size 64 gives row 48), and a red line at Half.
			int Half = Size / 2;
			for (x = 0; x < this.Size; x++)
			{
				Value = Heights[x * this.Size];
				Value = (Value - MinMax.x) / MinMax.y;

				if (Value > 0)
				{
					for (z = 0; z < this.Size; z++)
					{
						Texture.SetPixel(x, z, Color.white);
						if (z == (int)(Half + (Value * Half)))
						{
							Texture.SetPixel(x, z, Color.black);
						}
					}
				}
				else
				{
					for (z = 0; z < this.Size; z++)
					{
						Texture.SetPixel(x, z, Color.white);
						if (z == (int)(Half - (-Value) * Half))
						{
							Texture.SetPixel(x, z, Color.black);
						}
					}
				}
				Texture.SetPixel(x, Half, Color.red);
			}

			Texture.Apply();
			return Texture;
		}
	}

}
