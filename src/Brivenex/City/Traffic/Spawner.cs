/*
 * Marks a road node where vehicles may appear. When Traffic calls Spawn, it asks Traffic to create
 * a vehicle at the node, but only if the node exists, the spot is off camera, and no collider on
 * layers 9, 10 or 12 lies within 2.5 units.
 */
using UnityEngine;

namespace Brivenex.City.Traffic
{
    public class Spawner : MonoBehaviour
    {
        [SerializeField] public Node Node;
        [SerializeField] public Renderer Renderer;

        void Awake()
        {
            // With no assigned renderer, uses or adds a MeshRenderer so that CanSpawn can read
            // isVisible.
            if(Renderer == null)
            {
                MeshRenderer meshRenderer = this.gameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;

                if(meshRenderer == null)
                {
                    meshRenderer = this.gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
                }

                Renderer = meshRenderer.GetComponent(typeof(Renderer)) as Renderer;
            }
        }

        void OnDestroy()
        {
            // Lets Traffic drop this spawner, or replace it when it was the last one.
            CityControl.Instance.Traffic.UnregisterSpawner(this);
        }

        public bool Spawn()
        {
            if (CanSpawn() == false)
            {
                return false;
            }

            CityControl.Instance.Traffic.SpawnVehicle(this.Node);

            return true;
        }

        private bool CanSpawn()
        {
            //Destroy if no node
            if(this.Node == null)
            {
                // Removes only this component; its OnDestroy then unregisters it from Traffic.
                Destroy(this);
                return false;
            }

            // isVisible is true while any camera renders it, so vehicles do not appear in view.
            if (Renderer.isVisible)
            {
                return false;
            }

            Collider[] colliders = Physics.OverlapSphere(this.transform.position, 2.5f, 1 << 9 | 1 << 10 | 1 << 12);

            if(colliders.Length > 0)
            {
                return false;
            }

            return true;
        }
    }
}
