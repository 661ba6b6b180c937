/*
 * Stores a vector as three public float fields that serialize directly, with implicit casts to and
 * from Vector3 and array helpers that convert element by element.
 */
using System;
using UnityEngine;

namespace Brivenex
{
	/// <summary>
	/// A Vector3 the level serializer can store. It converts to and from Vector3 both ways.
	/// </summary>
	[Serializable]
	public struct SerializableVector3
	{
		public float x;
		public float y;
		public float z;

		public SerializableVector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static implicit operator Vector3(SerializableVector3 value)
		{
			return new Vector3(value.x, value.y, value.z);
		}

		public static implicit operator SerializableVector3(Vector3 value)
		{
			return new SerializableVector3(value.x, value.y, value.z);
		}

		public static SerializableVector3[] ToSerializableVector3Array(Vector3[] values)
		{
			// Null comes back as null, not an empty array, so a missing array stays missing after
			// conversion.
			return values == null ? null : Array.ConvertAll(values, v => (SerializableVector3)v);
		}

		public static Vector3[] ToVector3Array(SerializableVector3[] values)
		{
			// Each element goes through the implicit cast to Vector3, so the result is a new array
			// with the same length.
			return values == null ? null : Array.ConvertAll(values, v => (Vector3)v);
		}
	}
}
