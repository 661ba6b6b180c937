using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.Utility
{
	/// <summary>
	/// Reuses copies of a prefab. Spawn takes a recycled copy of that prefab if there is one, else
	/// instantiates; Recycle deactivates a spawned copy for reuse and destroys anything else.
	/// </summary>
	public static class Pool
	{
		private static readonly Dictionary<Object, Stack<GameObject>> Free = new Dictionary<Object, Stack<GameObject>>();
		private static readonly Dictionary<GameObject, Object> Spawned = new Dictionary<GameObject, Object>();

		public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
		{
			Stack<GameObject> free;
			if (Free.TryGetValue(prefab, out free))
			{
				while (free.Count > 0)
				{
					GameObject reused = free.Pop();
					if (reused != null)
					{
						reused.transform.SetPositionAndRotation(position, rotation);
						reused.SetActive(true);
						return reused.GetComponent(typeof(T)) as T;
					}
					Spawned.Remove(reused);
				}
			}

			T copy = Object.Instantiate(prefab, position, rotation) as T;
			Spawned[copy.gameObject] = prefab;
			return copy;
		}

		public static void Recycle(GameObject gameObject)
		{
			Object prefab;
			if (!Spawned.TryGetValue(gameObject, out prefab))
			{
				Object.Destroy(gameObject);
				return;
			}

			gameObject.SetActive(false);
			Stack<GameObject> free;
			if (!Free.TryGetValue(prefab, out free))
			{
				Free[prefab] = free = new Stack<GameObject>();
			}
			if (!free.Contains(gameObject))
			{
				free.Push(gameObject);
			}
		}
	}
}
