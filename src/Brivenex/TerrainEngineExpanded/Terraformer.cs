/*
 * Applies a two-pass terrain edit through a CubeModificator and then destroys itself. Initialize
 * sizes the cube and sets SET_VOLUME with type 0 and volume 0. It also removes world items in the
 * box above the position. Update waits until the modificator's IsDone flag is true. It then starts
 * a second pass one voxel high with SET_TYPE_SET_VOLUME, type 5 and volume 1. When that pass is
 * done, the object is destroyed. Initialize must run before any of this happens.
 */
using System.Collections.Generic;
using UnityEngine;

using Brivenex.Items;

namespace Brivenex.TerrainEngineExpanded
{
    public class Terraformer : MonoBehaviour
    {
        [SerializeField]
        public bool Initialized;
        [SerializeField]
        public CubeModificator CubeModifier;
        [SerializeField]
        public bool RemoveNext;
	
        public void Initialize (Vector3 position, int width, int height, int depth)
        {
            this.CubeModifier.Width     = width;
            this.CubeModifier.Height    = height;
            this.CubeModifier.Depth     = depth;

            // IsStarted true and IsDone false begin the first pass; Update reads only IsDone to
            // follow progress.
            this.CubeModifier.ModType   = VoxelModificationType.SET_VOLUME;
            this.CubeModifier.Type      = 0;
            this.CubeModifier.Volume    = 0;

            this.CubeModifier.IsStarted = true;
            this.CubeModifier.IsDone    = false;

            Initialized     = true;
            RemoveNext      = false;

            RemoveItems (position, width / 2f, height / 2f, depth / 2f);
        }

        void Update ()
        {
            if (Initialized == true)
            {
                if (this.CubeModifier.IsDone == true)
                {
                    // RemoveNext separates the two passes. The first completion starts the
                    // one-high second pass, and the second completion destroys this object.
                    if (RemoveNext == false)
                    {
                        this.CubeModifier.Height = 1;
                        this.CubeModifier.ModType = VoxelModificationType.SET_TYPE_SET_VOLUME;
                        this.CubeModifier.Type = 5;
                        this.CubeModifier.Volume = 1;

                        this.CubeModifier.IsStarted = true;
                        this.CubeModifier.IsDone = false;

                        RemoveNext = true;
                    }
                    else
                    {
                        Remove ();
                    }
                }
            }
        }

        void Remove ()
        {
            Destroy (this.gameObject);
        }

        /// <summary>
        /// The box centre is raised by half its height so its bottom sits at the given position.
        /// For example, a height of 6 gives half extents of 3 and a centre 3 above the position.
        /// </summary>
        void RemoveItems (Vector3 position, float halfWidth, float halfHeight, float halfDepth)
        {
            position.y += halfHeight;

            RemoveItems (position, new Vector3 (halfWidth, halfHeight, halfDepth));
        }

        void RemoveItems (Vector3 position, Vector3 halfScale)
        {
            if (Brivenex.City.CityControl.Instance == null)
            {
                return;
            }

            RaycastHit[] hits;

            // The box follows this object's rotation and sweeps 1 unit upward on layer 13. Objects
            // with a Director in their children are kept.
            hits = Physics.BoxCastAll (position, halfScale, Vector3.up, transform.rotation, 1, 1 << 13);

            if (hits.Length > 0)
            {
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider != null)
                    {
                        if (hit.collider.gameObject.GetComponentInChildren<Brivenex.City.Traffic.Director> () == null)
                        {
                            RemoveItem (hit.collider.gameObject);
                        }
                    }
                }
            }
        }

        void RemoveItem (GameObject t_object)
        {
            if (t_object != null)
            {
                Item item;
                ItemCollider itemCollider;

                // A hit on an ItemCollider is resolved to its parent Item; otherwise an Item on
                // the hit object itself is used.
                itemCollider = t_object.GetComponent<ItemCollider> ();

                if (itemCollider != null)
                {
                    item = itemCollider.Parent;
                }
                else
                {
                    item = t_object.GetComponent<Item> ();
                }

                if (item != null)
                {
                    // Data is refreshed before its type is read. Only items of the world (NATURE to TRAFFIC) are removed.
                    item.Data = item.GetData ();

                    if (item.Data.ItemType <= ItemType.TRAFFIC)
                    {
                        Brivenex.City.CityControl.Instance.ItemControl.Remove (item, true, true);
                    }
                }
            }
        }
    }
}
