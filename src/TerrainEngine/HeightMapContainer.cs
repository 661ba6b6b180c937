/*
 * A square grid of float heights stored x-major (index x * Size + z), with plain and wrapped
 * access, interpolated sampling through Offset and Resolution, and whole-map operations. Most
 * operations change Heights in place and return this so they can be chained. Rotate and sharpen
 * instead build a new grid and take its array. Smoothing filters sum a copy whose values are
 * pre-multiplied by the window weight, so a plain window sum is the mean. Width and height both
 * report Size.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TerrainEngine
{
	public class HeightMapContainer
	{
		public float[] Heights;
		public int Size;
		public int Offset;
		public int Resolution = 1;

		public HeightMapContainer()
		{

		}

		public HeightMapContainer(int size)
		{
			Init(size);
		}

		/// <summary>
		/// Only Width is used; the grid is Width by Width.
		/// </summary>
		public HeightMapContainer(int Width, int Height)
		{
			Init(Width);
		}

		public int width { get { return Size; } }
		public int height { get { return Size; } }

		public virtual void Init(int size)
		{
			if (Heights == null || Heights.Length != size)
				Heights = new float[size * size];
			Size = size;
		}

		public int GetIndexResolution(int x, int z)
		{
			// Example: Resolution 2, Offset 1, x 5, z 3 gives (2 + 1) * Size + 1 + 1.
			return (x / Resolution + Offset) * this.Size + z / Resolution + Offset;
		}

		public float Get(int x, int z)
		{
			return Heights[x * this.Size + z];
		}

		public float GetWrap(int x, int y)
		{
			// The mask wrap equals a true modulo when width is a power of two: with width 16, x -1
			// gives 15 & 15 = 15 and x 16 gives 32 & 15 = 0.
			if (x < 0 || x >= width)
				x = width + x & (width - 1);
			if (y < 0 || y >= height)
				y = height + y & (height - 1);

			return Heights[x * this.Size + y];
		}

        /// <summary>
        /// Номер пикселя в насыщенном теле равен: ( X / R ) + O , где X - номер пикселя в изначальном теле, R - насыщенность, O - сдвиг. 
        /// Получить пиксел в насыщенном теле можно, если делить его координаты на это число
        /// </summary>
        public float GetResolution(float px, float pz)
        {
            // The margin is added in full-resolution units. The cell is then split along its
            // diagonal: when fx + fz < 1 the value is blended from corner (ix, iz), otherwise from
            // corner (ix + 1, iz + 1). Example: Resolution 2, Offset 1, px 3, pz 0 gives ix 2, iz
            // 1, fx 0.5, fz 0, which is halfway between cells (2, 1) and (3, 1). Cells ix + 1 and
            // iz + 1 must exist.
            px += Offset * Resolution;
            pz += Offset * Resolution;

            int ix = (int)(px / Resolution);
            int iz = (int)(pz / Resolution);
            float fx = px / Resolution - ix;
            float fz = pz / Resolution - iz;

            float result = 0;
            if (fx + fz < 1)
            {
                float tmp = Heights[ix * this.Size + iz];
                result = tmp;
                result += (Heights[(ix + 1) * this.Size + iz] - tmp) * fx;
                result += (Heights[ix * this.Size + iz + 1] - tmp) * fz;
            }
            else
            {
                float tmp = Heights[(ix + 1) * this.Size + iz + 1];
                result = tmp;
                result += (Heights[(ix + 1) * this.Size + iz] - tmp) * (1 - fz);
                result += (Heights[ix * this.Size + iz + 1] - tmp) * (1 - fx);
            }
            return result;
        }

        public void Set(int x, int z, float Value)
        {
            Heights[x * this.Size + z] = Value;
        }

		public void SetClip(int x, int y, float v)
		{
			if (v < 0)
				Heights[x * this.Size + y] = 0;
			else
				if (v > 1)
					Heights[x * this.Size + y] = 1;
				else
					Heights[x * this.Size + y] = v;
		}

		public void SetWrap(int x, int y, float value)
		{
			if (x < 0 || x >= width)
				x = width + x & (width - 1);
			if (y < 0 || y >= height)
				y = height + y & (height - 1);

			Heights[x * this.Size + y] = value;
		}

		public HeightMapContainer Multiply(float value)
		{
			for (int i = Heights.Length - 1; i >= 0; i--)
			{
				Heights[i] *= value;
			}
			return this;
		}

		public HeightMapContainer Fill(float height)
		{
			for (int i = Heights.Length - 1; i >= 0; i--)
			{
				Heights[i] = height;
			}
			return this;
		}

		/// <summary>
		/// Adds to every cell, then clamps the result to 0..1 through SetClip.
		/// </summary>
		public HeightMapContainer AddClip(float add)
		{
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					SetClip(x, y, (Get(x, y) + add));
				}
			}
			return this;
		}

		/// <summary>
		/// Only 90, 180 and 270 are accepted; anything else throws. Since the map is square, only
		/// Heights changes and Size stays the same.
		/// </summary>
		public HeightMapContainer Rotate(int degrees)
		{
			HeightMapContainer result = null;
			switch (degrees)
			{
				case 90:
					result = new HeightMapContainer(height, width);
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							result.Set(y, width - x - 1, Get(x, y));
						}
					}
					break;
				case 180:
					result = new HeightMapContainer(width, height);
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							result.Set(width - x - 1, height - y - 1, Get(x, y));
						}
					}
					break;
				case 270:
					result = new HeightMapContainer(height, width);
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							result.Set(height - y - 1, x, Get(x, y));
						}
					}
					break;
				default:
					throw new System.Exception("Rotation degrees not a multiple of 90");
			}
			Heights = result.Heights;
			return this;
		}


		public Vector2 FindMinMax()
		{
			float min, max;
			min = float.MaxValue;
			max = float.MinValue;
			float v1 = 0;
			float v2 = 0;
			for (int y = 0; y < height; y++)
			{
				// Compares columns x and x + 1 as a pair first, so each pair needs at most three
				// comparisons; column x + 1 must exist for every even x.
				for (int x = 0; x < width; x += 2)
				{
					v1 = Heights[x * this.Size + y];
					v2 = Heights[(x + 1) * this.Size + y];
					if (v1 <= v2)
					{
						if (v1 < min) min = v1;
						if (v2 > max) max = v2;
					}
					else
					{
						if (v2 < min) min = v2;
						if (v1 > max) max = v1;
					}
				}
			}
			return new Vector2(min, max);
		}

		public Vector2 Normalize()
		{
			Vector2 result = FindMinMax();
			float min = result.x;
			float max = result.y;

			// Maps min to 0 and max to 1: with min 2 and max 6, a height of 3 becomes 0.25.
			float scale = 1.0f / (max - min);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Set(x, y, (scale * (Heights[x * this.Size + y] - min)));
				}
			}
			return result;
		}

		public HeightMapContainer Normalize(float new_min, float new_max)
		{
			Vector2 result = FindMinMax();
			float min = result.x;
			float max = result.y;

			float scale = 1.0f / (max - min);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Set(x, y, Mathfx.interpolateLinear(new_min, new_max, ((Heights[x * this.Size + y] - min) * scale)));
				}
			}
			return this;
		}

		public HeightMapContainer Normalize(float min, float max, float new_min, float new_max)
		{
			float value;
			// Here min and max are given, not measured; heights below min become new_min and
			// heights above max become new_max.
			float scale = 1.0f / (max - min);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					value = Get(x, y);
					if (value >= min && value <= max)
						Set(x, y, Mathfx.interpolateLinear(new_min, new_max, ((Heights[x * this.Size + y] - min) * scale)));
					else
						if (value < min)
							Set(x, y, new_min);
						else
							Set(x, y, new_max);
				}
			}
			return this;
		}

		public HeightMapContainer smoothFast()
		{
			// Copy holds a quarter of each height, so the sum of the four wrapped neighbours is
			// their mean; the centre cell is not included.
			HeightMapContainer Copy = new HeightMapContainer(width, height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
					Copy.Set(x, y, 0.250f * Get(x, y));
			}

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Set(x, y, (Copy.GetWrap(x - 1, y) + Copy.GetWrap(x + 1, y)
							  + Copy.GetWrap(x, y - 1) + Copy.GetWrap(x, y + 1)));

				}
			}
			return this;
		}

		public HeightMapContainer smooth(int radius)
		{
			radius = Math.Max(1, radius);
			HeightMapContainer Copy = new HeightMapContainer(width, height);
			// Radius 1 gives weight 1 / 9, so a 3 by 3 window sum of Copy is the window mean.
			float weight = 1.0f / ((2 * radius + 1) * (2 * radius + 1));
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
					Copy.Set(x, y, weight * Get(x, y));
			}
			// Each column uses a running sum. The window is summed once at row radius, then slid
			// down one row at a time: the leaving row is subtracted and the entering row added.
			// Writes cover rows radius + 1 to height - radius - 1, and all other cells keep their
			// values.
			for (int x = radius; x < width - radius; x++)
			{
				int y = radius;
				float sum = 0;
				for (int t = -radius; t < radius + 1; t++)
				{
					for (int s = -radius; s < radius + 1; s++)
					{
						sum += Copy.Get(x + s, y + t);
					}
				}
				for (y++; y < height - radius; y++)
				{
					for (int s = -radius; s < radius + 1; s++)
					{
						sum -= Copy.Get(x + s, y - radius - 1);
						sum += Copy.Get(x + s, y + radius);
					}
					Set(x, y, sum);
				}
			}
			return this;
		}

		public HeightMapContainer smoothWrap(int radius)
		{
			radius = Math.Max(1, radius);
			HeightMapContainer Copy = new HeightMapContainer(width, height);
			float weight = 1.0f / ((2 * radius + 1) * (2 * radius + 1));
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
					Copy.Set(x, y, weight * Get(x, y));
			}
			// Sums the full wrapped window at every cell, so every cell is rewritten; cost grows
			// with the square of the window width.
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					float sum = 0;
					for (int t = -radius; t < radius + 1; t++)
					{
						for (int s = -radius; s < radius + 1; s++)
						{
							sum += Copy.GetWrap(x + s, y + t);
						}
					}
					Set(x, y, sum);
				}
			}
			return this;
		}


		public HeightMapContainer smooth(int radius, HeightMapContainer mask)
		{
			radius = Math.Max(1, radius);
			HeightMapContainer Copy = new HeightMapContainer(width, height);
			float weight = 1.0f / ((2 * radius + 1) * (2 * radius + 1));
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
					Copy.Set(x, y, weight * Get(x, y));
			}
			for (int x = radius; x < width - radius; x++)
			{
				int y = radius;
				float sum = 0;
				for (int t = -radius; t < radius + 1; t++)
				{
					for (int s = -radius; s < radius + 1; s++)
					{
						sum += Copy.Get(x + s, y + t);
					}
				}
				for (y++; y < height - radius; y++)
				{
					float maskval = mask.Get(x, y);
					for (int s = -radius; s < radius + 1; s++)
					{
						sum -= Copy.Get(x + s, y - radius - 1);
						sum += Copy.Get(x + s, y + radius);
					}
					// Mask 0 leaves the cell as is, mask 1 takes the smoothed value, and values in
					// between blend the two.
					if (maskval > 0)
					{
						Set(x, y, maskval * sum + (1 - maskval) * Get(x, y));
					}
				}
			}
			return this;
		}

		public HeightMapContainer sharpen(int radius)
		{
			radius = Math.Max(1, radius);
			HeightMapContainer Copy = new HeightMapContainer(width, height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					float sum = 0;
					for (int s = -radius; s <= radius; s++)
					{
						for (int t = -radius; t <= radius; t++)
						{
							if (s == 0 && t == 0)
							{
								// With radius 1 this is 9c minus the eight wrapped neighbours, so
								// a flat region of value v stays v.
								sum += (2 * radius + 1) * (2 * radius + 1) * Get(x, y);
							}
							else
							{
								sum -= GetWrap(x + s, y + t);
							}
						}
					}
					Copy.Set(x, y, sum);
				}
			}
			Heights = Copy.Heights;
			return this;
		}

		/// <summary>
		/// Places the sprite's origin at the offsets, wrapping both the target cell and the sprite
		/// lookup.
		/// </summary>
		public HeightMapContainer ContainerPlace(HeightMapContainer sprite, int x_offset, int y_offset)
		{
			for (int y = y_offset; y < y_offset + sprite.height; y++)
			{
				for (int x = x_offset; x < x_offset + sprite.width; x++)
				{
					SetWrap(x, y, sprite.GetWrap(x - x_offset, y - y_offset));
				}
			}
			return this;
		}

		public HeightMapContainer ContainerSubtract(HeightMapContainer Container)
		{
			for (int i = Heights.Length - 1; i >= 0; i--)
			{
				Heights[i] -= Container.Heights[i];
			}
			return this;
		}

		public HeightMapContainer ContainerAdd(HeightMapContainer Container)
		{
			for (int i = Heights.Length - 1; i >= 0; i--)
			{
				Heights[i] += Container.Heights[i];
			}
			return this;
		}

		
		/// <summary>
		/// Copies heights only; Offset and Resolution keep their defaults of 0 and 1.
		/// </summary>
		public HeightMapContainer copy()
		{
			HeightMapContainer Container = new HeightMapContainer();
			Container.Init(this.Size);
			for (int i = Container.Heights.Length - 1; i >= 0; i--)
			{
				Container.Heights[i] = this.Heights[i];
			}
			return Container;
		}
		
	}

}
