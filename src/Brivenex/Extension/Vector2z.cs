using UnityEngine;

namespace Brivenex.Extension
{
	/// <summary>
	/// A ground-plane point taken from a Vector3: x is x, and y and z both hold the z coordinate,
	/// so 2D code can read (x, y) while 3D-minded code reads (x, z).
	/// </summary>
	public struct Vector2z
	{
		public float x;
		public float y;
		public float z;

		public Vector2z(Vector3 point)
		{
			x = point.x;
			y = point.z;
			z = point.z;
		}

		public Vector2 vector2
		{
			get { return new Vector2(x, z); }
		}

		public static Vector2z Lerp(Vector2z a, Vector2z b, float t)
		{
			return new Vector2z(new Vector3(Mathf.Lerp(a.x, b.x, t), 0f, Mathf.Lerp(a.z, b.z, t)));
		}
	}
}
