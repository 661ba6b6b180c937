/*
 * Marks a slot on an intersection where a traffic director can be placed. While enabled it is
 * subscribed to ItemPreview's preview event and adds a preview director at its own position and
 * rotation. Its trigger collider links traffic items on layer 24 to it. SetTrafficLight registers
 * a light with the Intersection and then disables the socket, which turns off the collider,
 * unlinks nearby items and unsubscribes. Enabled and Subscribed change together, and only inside
 * Subscribe.
 */
using UnityEngine;
using Brivenex.City.Infrastructure;
using Brivenex.Items;

namespace Brivenex.City.Traffic
{
    public class Socket : MonoBehaviour
    {
        /// <summary>
        /// Slot number handed to Intersection.AddTrafficLight, telling the intersection which slot
        /// the light fills.
        /// </summary>
        [SerializeField] public int SocketIndex;
        [SerializeField] public bool Enabled;
        [SerializeField] private bool Subscribed;
        [SerializeField] private bool Destroying;
        [SerializeField] public Intersection Intersection;

        void OnEnable()
        {
            Subscribe(true);
        }

        void OnDisable()
        {
            Subscribe(false);
        }

        void OnDestroy()
        {
            // Set before unsubscribing so that a later Enable call on this dying object cannot
            // subscribe it again.
            Destroying = true;

            Subscribe(false);
        }

        public void SetTrafficLight(Director trafficLight, int itemKey)
        {
            if (trafficLight != null)
            {
                this.Intersection.AddTrafficLight(trafficLight, itemKey, SocketIndex);

                Disable();
            }
        }

        public void Enable()
        {
            Collider boxCollider = this.gameObject.GetComponent(typeof(Collider)) as Collider;

            if (boxCollider != null)
            {
                boxCollider.enabled = true;
            }

            Subscribe(true);
        }

        public void Disable()
        {
            Collider boxCollider = this.gameObject.GetComponent(typeof(Collider)) as Collider;

            if (boxCollider != null)
            {
                boxCollider.enabled = false;
            }

            RemoveSocketReference();

            // Must come before Subscribe(false), which clears Enabled; otherwise the preview
            // director added at this position would stay.
            if (Enabled)
            {
                ItemPreview.Instance.remove_TrafficDirector(this.transform.position);
            }

            Subscribe(false);
        }

        private void RemoveSocketReference()
        {
            // Sweeps a 1-unit cube 0.5 units upward, hitting only layer 24, and clears the socket
            // link on every traffic item found.
            RaycastHit[] hits = Physics.BoxCastAll(this.transform.position, new Vector3(0.5f, 0.5f, 0.5f), Vector3.up, Quaternion.identity, 0.5f, 1 << 24);

            if (hits.Length > 0)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    TrafficItem trafficItem = hits[i].collider.gameObject.GetComponent(typeof(TrafficItem)) as TrafficItem;

                    if (trafficItem != null)
                    {
                        trafficItem.SetState(false);
                    }
                }
            }
        }

        void OnTriggerEnter(Collider collider)
        {
            if (collider.gameObject.layer == 24)
            {
                TrafficItem trafficItem = collider.gameObject.GetComponent(typeof(TrafficItem)) as TrafficItem;

                if (trafficItem != null)
                {
                    // Passing this socket tells the item which socket it now sits on.
                    trafficItem.SetState(true, this);
                }
            }
        }

        void OnTriggerExit(Collider collider)
        {
            if (collider.gameObject.layer == 24)
            {
                TrafficItem trafficItem = collider.gameObject.GetComponent(typeof(TrafficItem)) as TrafficItem;

                if (trafficItem != null)
                {
                    trafficItem.SetState(false);
                }
            }
        }

        private void Subscribe(bool state)
        {
            // The Subscribed flag keeps the handler from being added twice when OnEnable and
            // Enable both run, and Destroying blocks any subscribe after OnDestroy.
            if (state && !Destroying)
            {
                if (Subscribed == false)
                {
                    ItemPreview.OnPreviewTrafficDirectors += OnPreviewTrafficDirectors;
                    Enabled = true;
                    Subscribed = true;
                }
            }
            else
            {
                if (Subscribed == true)
                {
                    ItemPreview.OnPreviewTrafficDirectors -= OnPreviewTrafficDirectors;
                    Enabled = false;
                    Subscribed = false;
                }
            }
        }

        private void OnPreviewTrafficDirectors()
        {
            if (Enabled)
            {
                ItemPreview.Instance.add_TrafficDirector(this.transform.position, this.transform.rotation);
            }
        }
    }
}
