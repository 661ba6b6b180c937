using Brivenex.City;
using Brivenex.City.Agents;
using Brivenex.City.Jobs;
using Brivenex.Player;
using Brivenex.Steam;
using UnityEngine;

namespace Brivenex.Items {
    /// <summary>
    /// Serializable selection and removal state. Target is the selected item. Duplicate is an
    /// outlined copy of the selected item's renderers. The two counters record placements and
    /// removals.
    /// </summary>
    [System.Serializable]
    public class ItemControl {
        // Current selected item
        [SerializeField]
        public Item Target;
        // Duplicate of current selected item (with material applied)
        [SerializeField]
        public GameObject Duplicate;
        // Material to apply to duplicate
        [SerializeField]
        public Material Outline;

        // Number of scene items placed.
        [SerializeField]
        public long PlacedCount;
        // Number of scene items removed.
        [SerializeField]
        public long RemovedCount;


        // Set new target of control
        public void Select(Item item, bool state) {
            // If the targeted item is the same as item, return
            if (item == Target) {
                // Reselecting the current target returns before the colour is set, so a new state
                // for the same item is ignored.
                return;
            }
            // Set the outline colour
            SetOutlineColour(state);

            // Set item as the new target
            Target = item;
            // This runs after Target is reassigned, so it destroys only the previous duplicate and
            // keeps the new target. Object.Destroy takes effect at the end of the frame.
            Deselect();

            // Create duplicate game object
            Duplicate = new GameObject("Duplicate_" + Target.gameObject.name);
            Duplicate.transform.position = Target.transform.position;
            Duplicate.transform.rotation = Target.transform.rotation;
            Duplicate.transform.localScale = Target.transform.localScale;
            // For each item child object with a renderer
            GameObject clone;
            // Each renderer is cloned separately, and the clones hang directly under Duplicate,
            // whatever the item's own hierarchy is.
            Renderer[] renderers = Target.gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++) {
                // Clone each object to create the duplicate model
                clone = Object.Instantiate(renderers[i].gameObject);
                if (clone != null) {
                    // Set the cloned object as a child of the duplicate (GameObject)
                    clone.transform.parent = Duplicate.transform;
                    // Stair clones sit at the duplicate's origin with no rotation and unit scale,
                    // ignoring their offset inside the item.
                    if (item.Data.ItemType == ItemType.STAIRS) {
                        // Special stair case
                        clone.transform.localPosition = Vector3.zero;
                        clone.transform.localRotation = Quaternion.identity;
                        clone.transform.localScale = Vector3.one;
                    } else {
                        // All other objects
                        clone.transform.localPosition = renderers[i].transform.localPosition;
                        clone.transform.localRotation = renderers[i].transform.localRotation;
                        clone.transform.localScale = renderers[i].transform.localScale;
                    }
                    // Apply material to the clone
                    ApplyMaterial(clone.GetComponent(typeof(Renderer)) as Renderer);
                }
            }
        }

        // Replaces materials with outline materials
        private void ApplyMaterial(Renderer renderer) {
            // Make sure outline material is set
            SetOutline();

            // Creates an array of materials the same size as the item has.
            Material[] materialArray = renderer.materials;
            // Every slot gets the outline, and the slot count is kept, so each submesh of the
            // clone is drawn with it.
            for (int i = 0; i < materialArray.Length; i++) {
                materialArray[i] = Outline;
            }
            // Applies the new materials
            renderer.materials = materialArray;
        }

        // Changes the outline colour
        private void SetOutlineColour(bool state) {
            // Make sure outline material is set
            SetOutline();

            // True means a valid selection (blue); false means an invalid one (red). The colour is
            // set on the one shared material, so every duplicate using it changes together.
            if (state) {
                // Blue outline (default)
                Outline.SetColor("_OutlineColor", new Color(0.2f, 0.6f, 1.0f, 1.0f));
            }
            else {
                // Red outline (invalid)
                Outline.SetColor("_OutlineColor", new Color(0.9f, 0.1f, 0.1f, 1.0f));
            }
        }

        /// <summary>
        /// Only the preview is destroyed; Target is kept.
        /// </summary>
        public void Deselect() {
            if (Duplicate != null) {
                Object.Destroy(Duplicate);
            }
        }

        /// <summary>
        /// This clears Target as well, but only when the given item is the current target.
        /// </summary>
        public void Deselect(Item item) {
            // If the targeted item is the same as item
            if (item == Target) {
                // Lose target information
                Target = null;
                Deselect();
            }
        }

        /// <summary>
        /// This overload acts on Target, which must be set. Target still refers to the removed item
        /// afterwards.
        /// </summary>
        public void Remove(bool ignoreRefund, bool ignoreJob) {
            Deselect();

            // Get item if available
            TerrainItem terrainItem = Target.GetComponent<TerrainItem>();
            // Falls back to the children when the root has no TerrainItem.
            if (terrainItem == null) {
                // Search in children, if unavailable in root.
                terrainItem = Target.GetComponentInChildren<TerrainItem>();
            }

            // The destruction job is reported whether or not a TerrainItem was found.
            if (!ignoreJob) {
                CityControl.Instance.Jobs.JobAction(Type.DESTRUCTION, Target.GetData(), 1);
            }

            // If there is a Terrain Item, remove from collision/navigation networks
            if (terrainItem != null) {
                // Spawn / Crush
                if (terrainItem.Container != null) {
                    // Spawn is read before Despawn runs and is passed into it.
                    var removalEvent = terrainItem.Container.Spawn;
                    terrainItem.Container.Despawn(true, true, removalEvent, true, true);
                }
                terrainItem.Remove();

                // The refund is half the item's value, e.g. a value of 150 pays 75.
                if (!ignoreRefund) {
                    // Recieve cash
                    int money = Mathf.RoundToInt(Target.GetValue() / 2);
                    // Apply to wallet
                    CityControl.Instance.Wallet.AdjustWallet(money);
                    CityControl.Instance.Wallet.AdjustWallet(Player.Player.Instance.transform.position, new Vector3(0f, 1.75f, 0f), money, true);
                }
                // The counter and Steam statistics are updated only on the TerrainItem path. Plain
                // items fall through to Item.Remove with no refund and no count.
                RemovedCount++;

                // Steam
                if (SteamManager.Instance != null) {
                    SteamManager.Instance.update_Items_Removed(1);

                    // Removal is stored as an int. Values other than CITY, TREE and STONE count
                    // only toward the total.
                    if (Target.Data.Removal == (int) Removal.CITY) {
                        SteamManager.Instance.update_Items_Removed_City(1);
                    }
                    else if (Target.Data.Removal == (int) Removal.TREE) {
                        SteamManager.Instance.update_Items_Removed_Tree(1);
                    }
                    else if (Target.Data.Removal == (int) Removal.STONE) {
                        SteamManager.Instance.update_Items_Removed_Stone(1);
                    }
                }
            }
            else {
                Target.Remove();
            }
        }
        /// <summary>
        /// Null is ignored. The preview is dropped only when item is the target, and Target is not
        /// cleared.
        /// </summary>
        public void Remove(Item item, bool ignoreRefund, bool ignoreJob) {
            if (item == null) {
                return;
            }

            // If the item to remove is the targeted item, deselect
            if (item == Target) {
                Deselect();
            }

            // Get item if available
            TerrainItem terrainItem = item.GetComponent<TerrainItem>();
            if (terrainItem == null) {
                // Search in children, if unavailable in root.
                terrainItem = item.GetComponentInChildren<TerrainItem>();
            }

            if (!ignoreJob) {
                CityControl.Instance.Jobs.JobAction(Type.DESTRUCTION, item.GetData(), 1);
            }

            // If there is a Terrain Item, remove from collision/navigation networks
            if (terrainItem != null) {
                // Spawn / Crush
                if (terrainItem.Container != null) {
                    var removalEvent = terrainItem.Container.Spawn;
                    terrainItem.Container.Despawn(true, true, removalEvent, true, true);
                }
                terrainItem.Remove();

                if (!ignoreRefund) {
                    // Recieve cash
                    int money = Mathf.RoundToInt(item.GetValue() / 2);
                    // Apply to wallet
                    CityControl.Instance.Wallet.AdjustWallet(money);
                    CityControl.Instance.Wallet.AdjustWallet(Player.Player.Instance.transform.position, new Vector3(0f, 1.75f, 0f), money, true);
                    RemovedCount++;

                    // Steam
                    if (SteamManager.Instance != null) {
                        SteamManager.Instance.update_Items_Removed(1);

                        if (item.Data.Removal == (int) Removal.CITY) {
                            SteamManager.Instance.update_Items_Removed_City(1);
                        }
                        else if (item.Data.Removal == (int) Removal.TREE) {
                            SteamManager.Instance.update_Items_Removed_Tree(1);
                        }
                        else if (item.Data.Removal == (int) Removal.STONE) {
                            SteamManager.Instance.update_Items_Removed_Stone(1);
                        }
                    }
                }
            }
            else {
                item.Remove();
            }
        }

        public void PlaceItem() {
            PlacedCount++;
        }

        public void SetOutline() {
            // Check if outline material is set
            if (Outline == null) {
                // The material is loaded once and cached. If it is missing or not a Material,
                // Outline stays null.
                Outline = (Resources.Load(@"Tools/Materials/OutlineMaterial", typeof(Material)) as Material);
            }
        }
    }
}
