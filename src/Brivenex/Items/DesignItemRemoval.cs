/*
 * A pooled probe that removes design items found at its position. Scan sweeps a box upward and
 * collects the ItemCollider of each hit. Check then asks the Design singleton to remove each
 * collider's parent item: either all of them, or only those whose rounded Y rotation is in a set
 * chosen by ScanState. Whichever branch runs, the probe ends by returning itself to the pool. The
 * Items list carries hits between these calls and is emptied when the component is enabled or
 * disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivenex.Utility;
using Brivenex.City;

namespace Brivenex.Items
{
    public class DesignItemRemoval : MonoBehaviour
    {
        /// <summary>
        /// Chooses the filter in Check: 0 and 1 remove every hit, 2 to 5 remove only hits at listed
        /// Y angles, and any other value removes nothing.
        /// </summary>
        [SerializeField]
        public int ScanState = 0;

        [SerializeField]
        public List<ItemCollider> Items = new List<ItemCollider>();

        /// <summary>
        /// These are half extents, so the swept box is 0.6 wide, 3 tall and 0.6 deep in world
        /// units.
        /// </summary>
        [SerializeField]
        public Vector3 HalfScale = new Vector3(0.3f, 1.5f, 0.3f);

        public DesignItemRemoval()
        {

        }

        /// <summary>
        /// Clearing on enable and on disable keeps hits from an earlier activation out of the next
        /// scan.
        /// </summary>
        private void OnEnable()
        {
            Items.Clear();
        }

        private void OnDisable()
        {
            Items.Clear();
        }

        /// <summary>
        /// Sets the filter and then sweeps. Check runs only when something was hit; otherwise the
        /// probe recycles itself straight away. Scan adds to Items without clearing it first, so
        /// the list holds every hit since the last enable.
        /// </summary>
        public void Scan(int scanState)
        {
            ScanState = scanState;

            // Sweeps the box from the probe's position straight up for 3 units with no rotation,
            // against layer 28 only. BoxCastAll returns every hit along the sweep, not just the
            // nearest one.
            RaycastHit[] array = Physics.BoxCastAll(transform.position, HalfScale, Vector3.up, Quaternion.identity, 3f, 1 << 28);

            if (array.Length > 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // A hit object without an ItemCollider adds null, which Check skips.
                    Items.Add(array[i].collider.gameObject.GetComponent(typeof(ItemCollider)) as ItemCollider);
                }

                Check();
            }
            else
            {
                Destroy();
            }
        }

        /// <summary>
        /// Hands the object back to Pool rather than destroying it, so the same probe can be used
        /// again.
        /// </summary>
        private void Destroy()
        {
            Pool.Recycle(gameObject);
        }

        /// <summary>
        /// Walks every collected hit. A parent is removed only if the hit and its Parent both exist
        /// and the Parent's Removing flag is clear, so parents already flagged are skipped.
        /// </summary>
        private void Check()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i] != null)
                {
                    switch(ScanState)
                    {
                        // States 0 and 1 need no angle test, so every qualifying parent is
                        // removed.
                        case 0: //Wall Right
                            if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                            {
                                Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                            }
                            break;
                        case 1: //Wall Left
                            if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                            {
                                Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                            }
                            break;
                        // Each corner state accepts two axis-aligned angles a quarter turn apart
                        // plus the diagonal between them: 90, 135 and 180 here; 180, 225 and 270
                        // for state 3; 270, 315 and 0 for state 4; and 0, 45 and 90 for state 5.
                        case 2: //Corner 1
                            if (Items[i] != null)
                            {
                                // Mathf.RoundToInt turns eulerAngles.y, which lies in [0, 360),
                                // into a whole degree. For example, 134.6 rounds to 135 and the
                                // item is removed, while 100 matches no case and the item stays.
                                switch (Mathf.RoundToInt(Items[i].transform.eulerAngles.y))
                                {
                                    case 90:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 135:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 180:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case 3: //Corner 2
                            if (Items[i] != null)
                            {
                                switch (Mathf.RoundToInt(Items[i].transform.eulerAngles.y))
                                {
                                    case 180:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 225:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 270:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case 4: //Corner 3
                            if (Items[i] != null)
                            {
                                switch (Mathf.RoundToInt(Items[i].transform.eulerAngles.y))
                                {
                                    case 0:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 270:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 315:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    // 360 is needed beside 0 because an angle such as 359.7 rounds
                                    // up to 360; only angles below 0.5 round to 0.
                                    case 360:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case 5: //Corner 4
                            if (Items[i] != null)
                            {
                                switch (Mathf.RoundToInt(Items[i].transform.eulerAngles.y))
                                {
                                    case 0:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 45:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    case 90:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    // As in state 4, 360 catches angles just below a full turn
                                    // that round up.
                                    case 360:
                                        if (Items[i] != null && Items[i].Parent != null && !Items[i].Parent.Removing)
                                        {
                                            Brivenex.City.Design.Design.Instance.RemoveItem(Items[i].Parent);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // This is reached after every hit has been tested, so the probe is recycled whether or
            // not anything was removed.
            Destroy();
        }
    }
}
