/*
 * Holds an array of Point values that Unity can serialize, and reports its length and whether it
 * has enough points.
 */
using System;
using UnityEngine;

namespace Brivenex.City.Construction
{
	[Serializable]
	public class Points
	{
		[SerializeField]
		Point[] m_Point;

		public Points (Point[] point)
		{
			this.Point = point;
		}

		public Point[] Point { get { return m_Point; } set { m_Point = value; }}

		public Point[] Array { get { return Point; } }

		public int Length { get { return Point.Length; } }

		/// <summary>
		/// Four or more points count as valid, so a three-point array returns false.
		/// </summary>
		public bool Valid { get { return Length > 3; } }

	}

}
