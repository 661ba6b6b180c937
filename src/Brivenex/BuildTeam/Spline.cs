using UnityEngine;

namespace Brivenex.BuildTeam
{
	/// <summary>
	/// Catmull-Rom path through control points, the first and last being phantom points that only
	/// shape the ends. Interpolate(0) is the second point and Interpolate(1) the one before last.
	/// </summary>
	[System.Serializable]
	public class Spline
	{
		[SerializeField]
		public Vector3[] Points;

		public Spline() { }
		public Spline(Vector3[] controlPoints)
		{
			Points = controlPoints;
		}

		public Vector3 Interpolate(float t)
		{
			int sections = Points.Length - 3;
			int index = Mathf.Min(Mathf.FloorToInt(Mathf.Clamp01(t) * sections), sections - 1);
			float u = Mathf.Clamp01(t) * sections - index;

			Vector3 a = Points[index];
			Vector3 b = Points[index + 1];
			Vector3 c = Points[index + 2];
			Vector3 d = Points[index + 3];

			return 0.5f * ((-a + 3.0f * b - 3.0f * c + d) * (u * u * u) + (2.0f * a - 5.0f * b + 4.0f * c - d) * (u * u) + (-a + c) * u + 2.0f * b);
		}
	}
}
