/*
 * Takes a spawned terrain object out of play. An optional removal effect plays first. The object
 * is then cleared from its container's data by writing 0 at its spawn coordinates, or destroyed
 * outright when it has no container.
 */
namespace Brivenex.Items
{
	using System;
	using UnityEngine;
	using Object=System.Object;

	public class TerrainItem:
		IGameObjectSpawnScript
	{
		#region Variables

		[SerializeField]
		public Brivenex.Effects.SpawnEvent RemovalEffect;

		#endregion

		#region Initialization

		public void Initialize()
		{
			// Do Nothing
		}

		#endregion

		#region Removal

		public void Remove()
		{
			if(this.RemovalEffect != null)
			{
				// The effect is anchored to a renderer on this object, else to one in its
				// children, else to the bare transform.
				Renderer renderer = this.gameObject.GetComponent(typeof(Renderer)) as Renderer;
				if(renderer == null)
				{
					renderer = this.gameObject.GetComponentInChildren(typeof(Renderer)) as Renderer;

					if(renderer == null)
					{
						this.RemovalEffect.Activate(this.transform);
					}
					else
					{
						this.RemovalEffect.Activate(renderer);
					}
				}
				else
				{
					this.RemovalEffect.Activate(renderer);
				}
			}

			if(this.Container != null)
			{
				TerrainEngine.GameObjectClientDatas.ClientGameObjectSpawn spawn = this.Container.Spawn;
				this.Container.Data.SetByte(spawn.x, spawn.y, spawn.z, 0);
			}
			else
			{
				GameObject.Destroy(this.gameObject);
			}
		}

		#endregion
	}
}
