/*
 * Serializable pair of a pivot byte and a position, stored in private serialized fields behind
 * plain properties.
 */
namespace Brivenex.City.Construction {
	using UnityEngine;
	using System;
	
	[Serializable]
	public class Point {
		public Point (byte pivot, Vector3 vector) {
			Pivot = pivot;
			Vector = vector;
		}
		
		/* Pivot */
		[SerializeField] byte m_Pivot;
		public byte Pivot {
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}
		
		/* Vertix */
		[SerializeField] Vector3 m_Vector;
		public Vector3 Vector {
			get { return m_Vector; }
			set { m_Vector = value; }
		}
	}
}
