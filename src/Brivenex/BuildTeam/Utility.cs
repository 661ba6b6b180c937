using UnityEngine;

namespace Brivenex.BuildTeam
{
	/// <summary>
	/// Path helpers for a builder's flight.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Lerps an angle the short way round: 350 to 10 by 1 gives 370, not 10.
		/// </summary>
		public static float clerp(float start, float end, float value)
		{
			return start + Mathf.DeltaAngle(start, end) * value;
		}

		/// <summary>
		/// Length of the spline through the control points, the first and last being phantoms.
		/// </summary>
		public static float PathLength(Vector3[] controlPoints)
		{
			Spline spline = new Spline(controlPoints);
			int steps = controlPoints.Length * 20;
			float length = 0.0f;
			Vector3 previous = spline.Interpolate(0.0f);

			for (int i = 1; i <= steps; i++)
			{
				Vector3 current = spline.Interpolate((float)i / steps);
				length += Vector3.Distance(previous, current);
				previous = current;
			}

			return length;
		}
	}
}
