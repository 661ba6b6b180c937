using UnityEngine;

namespace Brivenex.City.Design.Reticle
{
	/// <summary>
	/// The drag preview outline, in world space, as bottom/top vertex pairs: the bottom at the
	/// current structure height and the top 0.01 above it. Modes 0 and 2 give the rectangle of
	/// whole cells between the two cell centres (four pairs; 1 and 5 are opposite corners). Modes
	/// 1 and 3 give the 45° rectangle spanned between two grid points, as six pairs: left, top,
	/// right and bottom corner, then bottom and left again, the corners Modify_Diagonal reads.
	/// Modes 2 and 3 keep one cell's width along the main direction of the drag.
	/// </summary>
	public static class Utility
	{
		public static Vector3[] GetVertices(int mode, float x, float z, float initialX, float initialZ)
		{
			Vector2[] corners;

			if (mode == 1 || mode == 3)
			{
				float startX = Mathf.Round(initialX * 2f) * 0.5f;
				float startZ = Mathf.Round(initialZ * 2f) * 0.5f;
				float dx = Mathf.Round(x * 2f) * 0.5f - startX;
				float dz = Mathf.Round(z * 2f) * 0.5f - startZ;

				// The diagonal sides must be whole half cells long, so dx + dz is kept a whole
				// number by pulling the cursor back half a cell on the axis it moved further along.
				if (Mathf.RoundToInt((dx + dz) * 2f) % 2 != 0)
				{
					if (Mathf.Abs(dz) >= Mathf.Abs(dx))
						dz -= 0.5f * Mathf.Sign(dz);
					else
						dx -= 0.5f * Mathf.Sign(dx);
				}

				// Lengths along (1, 1) and (1, -1).
				float a = (dx + dz) * 0.5f;
				float b = (dx - dz) * 0.5f;

				if (mode == 3)
				{
					if (Mathf.Abs(a) >= Mathf.Abs(b))
						b = 0f;
					else
						a = 0f;
				}

				Vector2 start = new Vector2(startX, startZ);
				Vector2[] rectangle = new Vector2[]
				{
					start,
					start + new Vector2(a, a),
					start + new Vector2(a + b, a - b),
					start + new Vector2(b, -b)
				};

				Vector2 left = rectangle[0], top = rectangle[0], right = rectangle[0], bottom = rectangle[0];
				for (int i = 1; i < 4; i++)
				{
					if (rectangle[i].x < left.x) left = rectangle[i];
					if (rectangle[i].y > top.y) top = rectangle[i];
					if (rectangle[i].x > right.x) right = rectangle[i];
					if (rectangle[i].y < bottom.y) bottom = rectangle[i];
				}

				corners = new Vector2[] { left, top, right, bottom, bottom, left };
			}
			else
			{
				// Cell centres, snapped as PositionReticle snaps them.
				float startX = Mathf.Ceil(2f * initialX) * 0.5f - 0.25f;
				float startZ = Mathf.Ceil(2f * initialZ) * 0.5f - 0.25f;
				float endX = Mathf.Ceil(2f * x) * 0.5f - 0.25f;
				float endZ = Mathf.Ceil(2f * z) * 0.5f - 0.25f;

				if (mode == 2)
				{
					if (Mathf.Abs(endX - startX) >= Mathf.Abs(endZ - startZ))
						endZ = startZ;
					else
						endX = startX;
				}

				float minX = Mathf.Min(startX, endX) - 0.25f, maxX = Mathf.Max(startX, endX) + 0.25f;
				float minZ = Mathf.Min(startZ, endZ) - 0.25f, maxZ = Mathf.Max(startZ, endZ) + 0.25f;

				corners = new Vector2[]
				{
					new Vector2(minX, minZ),
					new Vector2(minX, maxZ),
					new Vector2(maxX, maxZ),
					new Vector2(maxX, minZ)
				};
			}

			float height = Design.Instance.GetStructureHeight();
			Vector3[] vertices = new Vector3[corners.Length * 2];

			for (int i = 0; i < corners.Length; i++)
			{
				vertices[i * 2] = new Vector3(corners[i].x, height, corners[i].y);
				vertices[i * 2 + 1] = new Vector3(corners[i].x, height + 0.01f, corners[i].y);
			}

			return vertices;
		}
	}
}
