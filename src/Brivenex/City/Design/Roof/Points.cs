/*
 * Wraps a polygon's vertex array: measures its area on the XZ plane, moves the vertices into a
 * transform's local space in place, and checks the vertex count.
 */
using UnityEngine;

namespace Brivenex.City.Design.Roof
{
	public class Points
	{
		/// <summary>
		/// Stores the caller's array reference, so InverseTransformPoints also changes that array.
		/// </summary>
		public Points (Vector3[] vertices)
		{
			Vertices = vertices;
		}

        private Vector3[] m_Vertices;
		[DoNotSerialize]
		public Vector3[] Vertices
		{
			get{
				return m_Vertices;
			}
			set{
				m_Vertices = value;
			}
		}

		public int GetLength()
		{
			return Vertices.Length;
		}

		public float GetArea()
		{
			int length = Vertices.Length;
			
			//if we dont have at least 3 paoints, the area should be 0
			if(length <= 2){
				return 0f;
			}

			Debug.Log("length: " + length);
			
			float area = 0f;
			
			for(int i = 1; i < length; i++)
			{
				// Shoelace formula over x and z, ignoring y; the unit square
				// (0,0),(1,0),(1,1),(0,1) sums to 2.
				area += ((Vertices[i-1].x * Vertices[i].z) - (Vertices[i-1].z * Vertices[i].x));
			}
			
			area += ((Vertices[length-1].x* Vertices[0].z) - (Vertices[length-1].z * Vertices[0].x));
			
			// Abs makes the winding order irrelevant; the square above returns 1.
			return Mathf.Abs(area * 0.5f);
		}

		public void InverseTransformPoints(Transform transform)
		{
			for (int i = 0; i < Vertices.Length; i++)
			{
				Vertices[i] = transform.InverseTransformPoint(Vertices[i]);
			}
		}
	
		public bool IsValid()
		{
			if (Vertices.Length > 3)
				return true;
			return false;
		}
	}
}
