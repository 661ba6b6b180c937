/*
 * Holds a 2D vector as two public float fields so the level serializer can keep it, and converts
 * single values and whole arrays to and from Vector2.
 */
using System;
using UnityEngine;

namespace Brivenex
{
	/// <summary>
	/// A Vector2 the level serializer can store. It converts to and from Vector2 both ways.
	/// </summary>
	[Serializable]
	public struct SerializableVector2
	{
		public float x;
		public float y;

		public SerializableVector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector2(SerializableVector2 value)
		{
			return new Vector2(value.x, value.y);
		}

		public static implicit operator SerializableVector2(Vector2 value)
		{
			return new SerializableVector2(value.x, value.y);
		}

		public static SerializableVector2[] ToSerializableVector2Array(Vector2[] values)
		{
			// A null array stays null rather than throwing, and each element goes through the
			// implicit conversion into a new array of the same length.
			return values == null ? null : Array.ConvertAll(values, v => (SerializableVector2)v);
		}

		public static Vector2[] ToVector2Array(SerializableVector2[] values)
		{
			return values == null ? null : Array.ConvertAll(values, v => (Vector2)v);
		}
	}
}
