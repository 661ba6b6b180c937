using UnityEngine;

namespace Brivenex.Equipment.Decorate
{
    /// <summary>
    /// On the preview of a decoration being placed with the decorate tool. Each frame it checks
    /// that the item stands on ground and overlaps no placed item, road, sidewalk or building, and
    /// tells listeners on enable and whenever the answer changes. The events are static, so
    /// listeners hear every preview.
    /// </summary>
    public class Decorate : MonoBehaviour
    {
        public delegate void DecorateEvent(bool state);
        public static event DecorateEvent OnValidPlacement;

        /// <summary>
        /// Items 13, roads and sidewalks 17 to 20, structure meshes, items and roots 22, 23, 29.
        /// </summary>
        [SerializeField]
        public int BlockingMask = (1 << 13) | (1 << 17) | (1 << 18) | (1 << 19) | (1 << 20) | (1 << 22) | (1 << 23) | (1 << 29);
        [SerializeField]
        public float GroundDistance = 0.5f;

        public bool IsValid { get; private set; }

        private bool m_Reported;

        private void OnEnable()
        {
            m_Reported = false;
        }

        private void Update()
        {
            bool valid = CheckPlacement();

            if (!m_Reported || valid != IsValid)
            {
                IsValid = valid;
                m_Reported = true;

                if (OnValidPlacement != null)
                {
                    OnValidPlacement(valid);
                }
            }
        }

        public bool CheckPlacement()
        {
            Bounds bounds = GetBounds();

            // Ground (layer 8) must lie under the base, at most GroundDistance below it.
            if (!Physics.Raycast(bounds.center, Vector3.down, bounds.extents.y + GroundDistance, 1 << 8, QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            // The box is shrunk a little so that touching a neighbour does not count.
            foreach (Collider collider in Physics.OverlapBox(bounds.center, bounds.extents * 0.95f, Quaternion.identity, BlockingMask, QueryTriggerInteraction.Ignore))
            {
                if (!collider.transform.IsChildOf(transform))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// World bounds of the preview's solid colliders, else of its renderers, else a half-unit
        /// cube resting on the position.
        /// </summary>
        private Bounds GetBounds()
        {
            bool found = false;
            Bounds bounds = new Bounds(transform.position + Vector3.up * 0.25f, Vector3.one * 0.5f);

            foreach (Collider collider in GetComponentsInChildren<Collider>())
            {
                if (collider.isTrigger)
                {
                    continue;
                }

                if (found) bounds.Encapsulate(collider.bounds);
                else bounds = collider.bounds;
                found = true;
            }

            if (!found)
            {
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
                {
                    if (found) bounds.Encapsulate(renderer.bounds);
                    else bounds = renderer.bounds;
                    found = true;
                }
            }

            return bounds;
        }
    }
}
