/*
 * Serializable pair of an item key and a socket index, with a parameterless constructor and one
 * that sets both values.
 */
using Brivenex.Mesh;
using UnityEngine;
using System;
using Brivenex.City.Infrastructure.Road;
using Pathfinding;
using Rewired;

namespace Brivenex.City.Infrastructure.Road {
	[Serializable]
	public class TrafficDirectorData {
		[SerializeField] public int ItemKey;
		[SerializeField] public int SocketIndex;

		public TrafficDirectorData () {}

		public TrafficDirectorData (int itemKey, int socketIndex) {
			ItemKey = itemKey;
			SocketIndex = socketIndex;
		}
	}
}
