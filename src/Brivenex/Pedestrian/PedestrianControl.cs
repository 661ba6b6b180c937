/*
 * Keeps node and pedestrian Transforms grouped under two scene containers and keeps the A*
 * Pathfinding graph in step with where nodes are. Adding or removing a node re-parents or destroys
 * it, then queues a graph update over a 0.1-unit box at its position and flushes it, so the graph
 * is rebuilt before the call returns. NodeContainer and PedestrianContainer must be assigned
 * before any of these methods is used.
 */
using UnityEngine;

namespace Brivenex.Pedestrian
{
	[System.Serializable]
	public class PedestrianControl
	{
		[SerializeField]					public Transform NodeContainer;
		[SerializeField]					public Transform PedestrianContainer;

		public PedestrianControl				()
		{
		}

		public void								AddNode										(Transform transform)
		{
			// Setting parent keeps the world position, so the update box below is centred where
			// the node already sits.
			transform.parent = NodeContainer;

			Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(new Bounds(transform.position, new Vector3 (0.1f, 0.1f, 0.1f)));
			AstarPath.active.UpdateGraphs (guo);
			AstarPath.active.FlushGraphUpdates ();
		}

		public void								AddPedestrian								(Transform transform)
		{
			transform.parent = PedestrianContainer;
		}

		public void								UpdateGraph									()
		{
			// Rebuilds around the first Transform found under NodeContainer; when none is found it
			// only logs and leaves the graph as it was.
			Transform transform = NodeContainer.GetComponentInChildren(typeof(Transform)) as Transform;
			if (transform != null)
			{
				Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(new Bounds(transform.position, new Vector3 (0.1f, 0.1f, 0.1f)));
				AstarPath.active.UpdateGraphs (guo);
				AstarPath.active.FlushGraphUpdates ();
			}
			else
			{
				Debug.Log ("transform == null");
			}
		}

		public void								UpdateGraph									(Bounds bounds)
		{
			// Caller-supplied bounds let a whole area be rebuilt in one flush instead of one small
			// box per node.
			Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(bounds);
			AstarPath.active.UpdateGraphs (guo);
			AstarPath.active.FlushGraphUpdates ();
		}

		public void								RemoveNode									(Transform transform)
		{
			if (transform != null)
			{
				// The position is read before Destroy so the update box does not depend on the
				// transform after destruction is requested.
				Vector3 pos = transform.position;
				GameObject.Destroy (transform.gameObject);

				Pathfinding.GraphUpdateObject guo = new Pathfinding.GraphUpdateObject(new Bounds(pos, new Vector3 (0.1f, 0.1f, 0.1f)));
				if (guo != null)
				{
					AstarPath.active.UpdateGraphs (guo);
				}
				AstarPath.active.FlushGraphUpdates ();
			}
		}
	}
}
