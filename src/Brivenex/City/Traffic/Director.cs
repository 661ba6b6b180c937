/*
 * Controls one traffic light head at an intersection. The intersection's cycle calls SetStatus,
 * which lights only the lamps that match the status and copies their duration for the cycle's
 * waits. Vehicles on layer 12 that enter or leave the trigger are given this director or have it
 * taken away. Destroying the director unregisters it from its intersection and frees the socket it
 * occupied.
 */
using UnityEngine;

namespace Brivenex.City.Traffic
{
    public class Director : MonoBehaviour
    {
        [SerializeField]
        public Transform Container;

        [SerializeField]
        public Transform Socket;

        [SerializeField]
        public Intersection Intersection;

        [SerializeField]
        public TrafficLightStatus Status;

        [SerializeField]
        public TrafficLight[] Lights;

        [SerializeField]
        public float Duration;

        private void OnDestroy()
        {
            if (this.Intersection != null)
            {
                this.Intersection.RemoveTrafficLight(this);
            }

            // Re-enabling the socket lets another director be placed there once this one is gone.
            if (this.Socket != null)
            {
                Socket socket = this.Socket.GetComponent<Socket>();

                if (socket != null)
                {
                    socket.Enable();
                }
            }
        }

        public void SetStatus(TrafficLightStatus status)
        {
            this.Status = status;

            for (int i = 0; i < this.Lights.Length; i++)
            {
                if (this.Lights[i].Status == status)
                {
                    this.Lights[i].SetState(true);
                    // If several lights share the status, the last one's duration wins; if none
                    // matches, Duration keeps its previous value.
                    this.Duration = this.Lights[i].Duration;
                }
                else
                {
                    this.Lights[i].SetState(false);
                }
            }
        }

        public bool IgnoreCanFitAcrossIntersectionCheck()
        {
            // A missing or destroyed intersection counts as false, so the check is skipped only
            // when the intersection exists and its flag is set.
            if (this.Intersection && this.Intersection.IgnoreCanFitAcrossIntersectionCheck)
            {
                return true;
            }

            return false;
        }

        private void OnTriggerEnter(Collider collider)
        {
            if (collider.gameObject.layer == 12)
            {
                Vehicle vehicle = collider.transform.GetComponent<Vehicle>();

                if (vehicle != null)
                {
                    vehicle.AssignTrafficDirector(this);
                }
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (collider.gameObject.layer == 12)
            {
                Vehicle vehicle = collider.transform.GetComponent<Vehicle>();

                if (vehicle != null)
                {
                    vehicle.RemoveTrafficDirector(this);
                }
            }
        }
    }
}
