using UnityEngine;

namespace Brivenex.Equipment.Scanner
{
	public static class Utility
	{
		/// <summary>
		/// The scanner's name for Brivenexf.Step.
		/// </summary>
		public static Vector3 CalculateStep(Direction direction, Vector3 origin, int unitRotation, float distance)
		{
			return Brivenexf.Step(direction, origin, unitRotation, distance);
		}
	}
}
