/*
 * Marks a point on a traffic lane and links it to the points a vehicle may move to next.
 * GetNextNode picks one of those links by a fixed priority, with a chance of a random lane change.
 * OnDrawGizmos draws the links in the editor, colored by drive side and by kind of link.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Traffic
{
    public class Node : MonoBehaviour
    {
        [SerializeField]    public DriveSide        DriveSide;
        [SerializeField]    public Node             Fallback;
        [SerializeField]    public Node             Other;
        [SerializeField]    public Node             Local;
        [SerializeField]    public List<Node>       LaneChange              = new List<Node>();
        
        #region Public
        
        /// <summary>
        /// Priority: Local when set. Otherwise, if lane changes exist, a 25% roll picks a random
        /// lane change, and any roll does when Other is missing. After that come Other, then
        /// Fallback, then null. Example: with Other set and two lane changes, a roll of 0.1 picks
        /// one of the two, while 0.6 returns Other.
        /// </summary>
        public Node GetNextNode()
        {
            if (this.Local != null)
            {
                return this.Local;
            }
            else if (this.LaneChange != null && this.LaneChange.Count > 0)
            {
                if (Random.Range(0f, 1f) <= 0.25f || this.Other == null)
                {
                    Node node = this.GetLaneChange();

                    // A null entry in the list falls through to Other or Fallback.
                    if (node != null)
                    {
                        return node;
                    }
                }
            }

            if (this.Other != null)
            {
                return this.Other;
            }
            else if (this.Fallback != null)
            {
                return this.Fallback;
            }

            return null;
        }

        private Node GetLaneChange()
        {
            if (this.LaneChange != null && this.LaneChange.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so the index stays between 0
                // and Count - 1.
                int random = Random.Range(0, this.LaneChange.Count);

                return this.LaneChange[random];
            }

            return null;
        }

        #endregion

        #region MonoBehaviour

        private void OnDrawGizmos()
        {
            bool drawing = true;

            if (this.DriveSide == DriveSide.LEFT)
                Gizmos.color = Color.blue;
            else
                Gizmos.color = Color.red;

            if (this.Local != null)
            {
                Gizmos.DrawLine(this.transform.position, this.Local.transform.position);

                drawing = false;
            }

            // Only the first two lane changes are drawn, in the drive-side color.
            if (this.LaneChange.Count >= 1 && this.LaneChange[0] != null)
            {
                Gizmos.DrawLine(this.transform.position, this.LaneChange[0].transform.position);

                drawing = false;
            }

            if (this.LaneChange.Count >= 2 && this.LaneChange[1] != null)
            {
                Gizmos.DrawLine(this.transform.position, this.LaneChange[1].transform.position);

                drawing = false;
            }

            if (this.Other != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(this.transform.position, this.Other.transform.position);

                drawing = false;
            }

            // Fallback is drawn in yellow only when no other link was drawn.
            if (drawing)
            {
                Gizmos.color = Color.yellow;

                if (this.Fallback != null)
                {
                    Gizmos.DrawLine(this.transform.position, this.Fallback.transform.position);
                }
            }
        }

        #endregion
    }
}
