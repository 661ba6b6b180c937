/*
 * Adds a byte type per cell alongside heights and normals, read either directly or through the
 * padded, reduced-resolution mapping.
 */
using System.Linq;
using System.Text;
using UnityEngine;

namespace TerrainEngine
{
	public class HeightMapTypeNormalContainer : HeightMapNormalContainer
	{
		public byte[] Types;

		public HeightMapTypeNormalContainer()
			: base()
		{
		}
	  
		public override void Init(int size)
		{
			base.Init(size);
			// Types is reallocated on every Init call.
			Types = new byte[size * size];
		}

		public byte GetType(int x, int z)
		{
			return Types[x * Size + z];
		}

		public byte GetTypeResolution(float px, float pz)
		{
			px += Offset * Resolution;
			pz += Offset * Resolution;

			// Picks the containing cell by truncation, without the interpolation the height and
			// normal samplers use.
			px /= Resolution; pz /= Resolution;
			return Types[(int)px * Size + (int)pz];
		}

		public override string ToString()
		{
			int X, Z;
			StringBuilder Builder = new StringBuilder();
			for (X = 0; X < Size; X++)
			{
				for (Z = 0; Z < Size; Z++)
				{
					Builder.Append((int)(Normals[X * Size + Z] * 10));
					Builder.Append(',');
					Builder.Append(Types[X * Size + Z]);
					Builder.Append('|');
				}
				Builder.AppendLine();
			}
			return Builder.ToString();
		}
	}
}
