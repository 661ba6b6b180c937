/*
 * Serializable record of a position and a byte layer; the constructor and Initialize set the same
 * two fields, so an instance can be reused.
 */
using System;
using UnityEngine;

namespace Brivenex.City.Infrastructure {
	[System.Serializable]
	public class Scan {
		public Vector3 Position;
		public byte Layer;
		
		public Scan () {}
		public Scan (Vector3 position, byte layer) {
			Position = position;
			Layer = layer;
		}

		public void Initialize (Vector3 position, byte layer) {
			Position = position;
			Layer = layer;
		}
	}
}
