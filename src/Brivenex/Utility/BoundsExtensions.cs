using UnityEngine;

namespace Brivenex.Utility
{
	public static class BoundsExtensions
	{
		public static bool WithinBounds(this Bounds bounds, Vector3 axis, Vector3 position)
		{
			return Brivenexf.WithinBounds(bounds, axis, position);
		}

		/// <summary>
		/// A box around a sidewalk section centred here: pieceCount tiles of 2 x 2, along z when
		/// unitDirection is true, else along x.
		/// </summary>
		public static Bounds GetBounds_SidewalkSection(this Vector3 center, int pieceCount, bool unitDirection)
		{
			float run = pieceCount * 2f;
			return new Bounds(center, unitDirection ? new Vector3(2f, 5f, run) : new Vector3(run, 5f, 2f));
		}
	}
}
