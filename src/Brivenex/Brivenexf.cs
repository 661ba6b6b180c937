using UnityEngine;

namespace Brivenex
{
	/// <summary>
	/// Grid helpers. Unit rotations 0-3 face north (+z), east (+x), south (-z) and west (-x);
	/// right is a quarter turn clockwise from forward. Unit directions 0-7 are the Compass headings.
	/// </summary>
	public static class Brivenexf
	{
		public const byte UNIT_NORTH = 0;
		public const byte UNIT_EAST = 1;
		public const byte UNIT_SOUTH = 2;
		public const byte UNIT_WEST = 3;

		private static readonly Vector3[] Forward = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

		/// <summary>
		/// The nearest quarter turn of a yaw in degrees, e.g. 100 gives 1 (east) and -30 gives 0.
		/// </summary>
		public static byte GetUnitRotation(float yaw)
		{
			return (byte)(((Mathf.RoundToInt(yaw / 90f) % 4) + 4) % 4);
		}

		/// <summary>
		/// The nearest Compass heading of a yaw in degrees: 0 gives North (1), 315 NorthWest (0).
		/// </summary>
		public static byte GetUnitDirection(float yaw)
		{
			return (byte)((((Mathf.RoundToInt(yaw / 45f) + 1) % 8) + 8) % 8);
		}

		/// <summary>
		/// The Compass heading from (x0, z0) towards (x1, z1).
		/// </summary>
		public static byte GetUnitDirection(float x0, float z0, float x1, float z1)
		{
			return GetUnitDirection(Mathf.Atan2(x1 - x0, z1 - z0) * Mathf.Rad2Deg);
		}

		/// <summary>
		/// Moves origin by distance in a direction relative to the unit rotation. UP and DOWN are
		/// world up and down; the other directions leave origin where it is.
		/// </summary>
		public static Vector3 Step(Direction direction, Vector3 origin, int unitRotation, float distance)
		{
			Vector3 forward = Forward[((unitRotation % 4) + 4) % 4];
			Vector3 right = Forward[(((unitRotation + 1) % 4) + 4) % 4];
			switch (direction)
			{
				case Direction.FORWARD: return origin + forward * distance;
				case Direction.BACKWARD: return origin - forward * distance;
				case Direction.RIGHT: return origin + right * distance;
				case Direction.LEFT: return origin - right * distance;
				case Direction.UP: return origin + Vector3.up * distance;
				case Direction.DOWN: return origin + Vector3.down * distance;
				default: return origin;
			}
		}

		public static T[,] TransposeRowsAndColumns<T>(T[,] values)
		{
			T[,] result = new T[values.GetLength(1), values.GetLength(0)];
			for (int i = 0; i < values.GetLength(0); i++)
			{
				for (int j = 0; j < values.GetLength(1); j++)
				{
					result[j, i] = values[i, j];
				}
			}
			return result;
		}

		public static void SetLayers(Layer layer, Transform root)
		{
			Tools.SetLayers((int)layer, root);
		}

		/// <summary>
		/// Whether position lies in bounds when its offset along axis is ignored (axis up: in the
		/// footprint at any height).
		/// </summary>
		public static bool WithinBounds(Bounds bounds, Vector3 axis, Vector3 position)
		{
			return bounds.Contains(position - Vector3.Project(position - bounds.center, axis));
		}

		/// <summary>
		/// The footprint of one road piece, 5 high: 10 x 10 for an intersection, otherwise 10 x 2
		/// running along x for unit rotation 0 and 2 x 10 for 1.
		/// </summary>
		public static Bounds GetBounds_Road(Vector3 center, int unitRotation, bool intersection)
		{
			if (intersection)
			{
				return new Bounds(center, new Vector3(10f, 5f, 10f));
			}
			return new Bounds(center, unitRotation == 0 ? new Vector3(10f, 5f, 2f) : new Vector3(2f, 5f, 10f));
		}

		/// <summary>
		/// A box around a road section of pieceCount pieces, 2 apart along z when unitDirection is
		/// true, else along x.
		/// </summary>
		public static Bounds GetBounds_RoadSection(Vector3 center, int pieceCount, bool unitDirection, bool intersection)
		{
			if (intersection)
			{
				return new Bounds(center, new Vector3(10f, 5f, 10f));
			}
			float run = pieceCount * 2f;
			return new Bounds(center, unitDirection ? new Vector3(10f, 5f, run) : new Vector3(run, 5f, 10f));
		}
	}
}
