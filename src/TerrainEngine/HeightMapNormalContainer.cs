/*
 * Adds a per-cell normal value to the height grid. GenerateNormals fills Normals from the heights
 * and sets HasNormals. GetNormal and GetNormalResolution read it back, the latter with the same
 * diagonal-split interpolation, Offset and Resolution as GetResolution.
 */
using UnityEngine;

namespace TerrainEngine
{
	public class HeightMapNormalContainer : HeightMapContainer
	{
		public float[] Normals;
		public bool HasNormals = false;

		public void GenerateNormals()
		{
			if (Normals == null || Normals.Length != this.Heights.Length)
				Normals = new float[Heights.Length];

			HasNormals = true;
			Vector3 temp = new Vector3();
			float nw, nn, ne;
			float ww, cc, ee;
			float sw, ss, se;

			int C = this.Size;
			int S, E;
			S = 1;
			E = C - 1;

			// Only interior cells are computed; the outer rows and columns keep what Normals held.
			// The x and z slopes come from 3 by 3 differences with direct neighbours weighted 2,
			// set against a fixed vertical 4. Only the y part of the normalised vector is stored:
			// a flat area gives (0, 4, 0) and so 1, and steeper slopes give less.
			for (int x = E, k = S; k < x; k++)
			{
				for (int y = S; y < x; y++)
				{
					nw = Heights[(k - 1) * C + y - 1];
					nn = Heights[(k) * C + y - 1];
					ne = Heights[(k + 1) * C + y - 1];
					ww = Heights[(k - 1) * C + y];
					cc = Heights[(k + 1) * C + y];
					sw = Heights[(k - 1) * C + y + 1];
					ss = Heights[(k) * C + y + 1];
					se = Heights[(k + 1) * C + y + 1];

					temp.x = -(ne - nw + 2 * (cc - ww) + se - sw);
					temp.z = -(sw - nw + 2 * (ss - nn) + se - ne);
					temp.y = 4;
					Normals[k * C + y] = temp.normalized.y;
				}
			}
		}

		public HeightMapNormalContainer()
		{
		}

		public float GetNormal(int x, int z)
		{
			return Normals[x * Size + z];
		}

		public float GetNormalResolution(float px, float pz)
		{
			px += Offset * Resolution;
			pz += Offset * Resolution;

			int ix = (int)(px / Resolution);
			int iz = (int)(pz / Resolution);
			float fx = px / Resolution - ix;
			float fz = pz / Resolution - iz;

			float result = 0;
			if (fx + fz < 1)
			{
				float tmp = Normals[ix * this.Size + iz];
				result = tmp;
				result += (Normals[(ix + 1) * this.Size + iz] - tmp) * fx;
				result += (Normals[ix * this.Size + iz + 1] - tmp) * fz;
			}
			else
			{
				float tmp = Normals[(ix + 1) * this.Size + iz + 1];
				result = tmp;
				result += (Normals[(ix + 1) * this.Size + iz] - tmp) * (1 - fz);
				result += (Normals[ix * this.Size + iz + 1] - tmp) * (1 - fx);
			}
			return result;
		}
	}
}
