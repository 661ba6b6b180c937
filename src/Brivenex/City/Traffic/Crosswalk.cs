/*
 * Counts how many colliders on layers 9 or 11 are inside this trigger. The crosswalk's own layer
 * is 14 while at least one of them is inside, and 2 once the count falls to zero.
 */
using UnityEngine;

namespace Brivenex.City.Traffic
{
    public class Crosswalk : MonoBehaviour
    {
        public BoxCollider BoxCollider;

        public int Counter;

        private void UpdateCollider()
        {
            if (this.Counter > 0)
            {
                this.gameObject.layer = 14;
            }
            else
            {
                this.gameObject.layer = 2;
            }
        }

        private void OnTriggerEnter(Collider collider)
        {
            if (collider.gameObject.layer == 9 || collider.gameObject.layer == 11)
            {
                this.Counter++;
                this.UpdateCollider();
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (collider.gameObject.layer == 9 || collider.gameObject.layer == 11)
            {
                // Each exit undoes one matching enter, so two overlapping objects keep layer 14
                // until both have left.
                this.Counter--;
                this.UpdateCollider();
            }
        }
    }
}
