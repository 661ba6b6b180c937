/*
 * Marks the linked Modification invalid while a collider on one of its InvalidLayers touches this
 * trigger, and valid when such a collider leaves. Because of OnTriggerStay, if another invalid
 * collider still overlaps after one leaves, the position turns invalid again on the next physics
 * step.
 */
using UnityEngine;

namespace Brivenex.TerrainEngineExpanded
{
    public class PlayerLocator : MonoBehaviour
    {
        [SerializeField]
        public Modification Modification;
	
        void OnTriggerEnter (Collider collider)
        {
            // The collider's layer becomes a single bit and is tested against the mask. For
            // example, layer 9 gives 512, which matches only if bit 9 is set in InvalidLayers.
            if (((1 << collider.gameObject.layer) & Modification.InvalidLayers) != 0)
            {
                Modification.SetValid (false);
            }
        }

        void OnTriggerExit (Collider collider)
        {
            if (((1 << collider.gameObject.layer) & Modification.InvalidLayers) != 0)
            {
                Modification.SetValid (true);
            }
        }

        void OnTriggerStay (Collider collider)
        {
            if (((1 << collider.gameObject.layer) & Modification.InvalidLayers) != 0)
            {
                Modification.SetValid (false);
            }
        }
    }
}
