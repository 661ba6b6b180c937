/*
 * Runs the traffic-light cycle of a road intersection piece. Directors arrive in one of two ways.
 * AddTrafficDirector spawns a prefab into a free socket from saved data, and the public
 * AddTrafficLight overload also records the director on the road piece. Both end in the private
 * AddTrafficLight, which registers the director, starts the cycle coroutine and removes the
 * piece's traffic collider. RemoveTrafficLight can shrink the list while the coroutine waits, so
 * the coroutine checks LightIndex again after each wait.
 */
using Brivenex.Data;
using Brivenex.Items;
using Brivenex.City.Infrastructure.Road;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Traffic
{
    public class Intersection : Piece
    {
        [SerializeField]
        public bool Active;

        [DoNotSerialize]
        public List<Director> Lights = new List<Director>();

        [SerializeField]
        public int LightIndex;

        [SerializeField]
        public Socket[] Sockets;

        [SerializeField]
        public bool IgnoreCanFitAcrossIntersectionCheck = true;

        /// <summary>
        /// Handle of the running cycle, kept so ActivateLights can stop it before starting a new
        /// one.
        /// </summary>
        private Coroutine lightsCycle;

        public override void AddTrafficDirector(TrafficDirectorData trafficDirectorData)
        {
            // Sockets are disabled while a director sits in them, so saved data for an occupied
            // socket is ignored.
            if (this.Sockets[trafficDirectorData.SocketIndex].Enabled)
            {
                Items.Data data = DataManager.GetData(trafficDirectorData.ItemKey, ItemType.TRAFFIC);
                GameObject gameobject = UnityEngine.Object.Instantiate(Resources.Load(data.Path, typeof(GameObject)), this.Sockets[trafficDirectorData.SocketIndex].transform) as GameObject;

                if (gameobject == null)
                {
                    return;
                }
                // The prefab is parented to the socket and reset, so it takes on the socket's
                // position, rotation and scale.
                gameobject.transform.localPosition = Vector3.zero;
                gameobject.transform.localRotation = Quaternion.identity;
                gameobject.transform.localScale = Vector3.one;

                Director trafficLight = gameobject.GetComponentInChildren(typeof(Director), true) as Director;

                if (trafficLight == null)
                {
                    return;
                }

                trafficLight.gameObject.SetActive(true);

                trafficLight.Socket = this.Sockets[trafficDirectorData.SocketIndex].transform;

                // The socket stays blocked for a second director until this director's OnDestroy
                // enables it again.
                this.Sockets[trafficDirectorData.SocketIndex].Disable();

                this.AddTrafficLight(trafficLight);
            }
        }

        public void AddTrafficLight(Director trafficLight, int itemKey, int socketIndex)
        {
            Debug.Log("<color=orange>AddTrafficLight</color>: " + itemKey + ", " + socketIndex + ", " + this.SectionKey + ", " + this.PieceKey);

            // The road piece is looked up by this intersection's section and piece keys and gets
            // the item key and socket index recorded on it; the director is registered even if no
            // piece is found.
            Brivenex.City.Infrastructure.Road.Piece piece = Road.Instance[this.SectionKey, this.PieceKey];

            if (piece != null)
            {
                piece.AddTrafficDirector(itemKey, socketIndex);
            }

            this.AddTrafficLight(trafficLight);
        }

        private void AddTrafficLight(Director trafficLight)
        {
            // With no directors, Active is cleared so that ActivateLights below starts a fresh
            // cycle.
            if (this.Lights.Count <= 0)
            {
                this.Active = false;
            }

            // A director already in the list is not added twice, and the later steps are skipped
            // too.
            for (int i = 0; i < this.Lights.Count; i++)
            {
                if (this.Lights[i] == trafficLight)
                {
                    return;
                }
            }

            trafficLight.Intersection = this;

            this.Lights.Add(trafficLight);

            this.ActivateLights();

            this.RemoveTrafficCollider();
        }

        public void ActivateLights()
        {
            // A new cycle starts only when none is marked active, so adding a director to a
            // running intersection just lengthens the rotation.
            if (!this.Active && this.Lights.Count > 0)
            {
                this.Active = true;

                if (this.lightsCycle != null)
                {
                    StopCoroutine(this.lightsCycle);
                }

                this.lightsCycle = StartCoroutine(ActivateLightsAuto());
            }
        }

        private IEnumerator ActivateLightsAuto()
        {
            while (this.Active)
            {
                // Example with three directors and LightIndex 0: all turn red, and director 0
                // turns green and waits its green duration. It then turns yellow and red, each
                // with its own duration, and LightIndex moves to 1. After director 2 the index
                // wraps back to 0.
                if (this.LightIndex < this.Lights.Count)
                {
                    for (int i = 0; i < this.Lights.Count; i++)
                    {
                        this.Lights[i].SetStatus(TrafficLightStatus.RED);
                    }

                    this.Lights[this.LightIndex].SetStatus(TrafficLightStatus.GREEN);

                    yield return new WaitForSeconds(this.Lights[LightIndex].Duration);

                    // A director removed or destroyed during the wait can leave the index past the
                    // end or on a null entry, so the cycle stops here.
                    if (this.LightIndex >= this.Lights.Count || this.Lights[this.LightIndex] == null)
                    {
                        break;
                    }

                    this.Lights[this.LightIndex].SetStatus(TrafficLightStatus.YELLOW);

                    yield return new WaitForSeconds(this.Lights[LightIndex].Duration);

                    if (this.LightIndex >= this.Lights.Count || this.Lights[this.LightIndex] == null)
                    {
                        break;
                    }

                    this.Lights[this.LightIndex].SetStatus(TrafficLightStatus.RED);

                    yield return new WaitForSeconds(this.Lights[LightIndex].Duration);

                    this.LightIndex++;

                    if (this.LightIndex >= this.Lights.Count)
                    {
                        this.LightIndex = 0;
                    }
                }
                else if (this.Lights.Count <= 0)
                {
                    // With no directors left, the loop ends; an index past the end with directors
                    // left starts again from the first one.
                    this.Active = false;
                }
                else
                {
                    this.LightIndex = 0;
                }

                yield return null;
            }
            yield return null;
        }

        public void RemoveTrafficLight(Director trafficLight)
        {
            this.Lights.Remove(trafficLight);

            if (this.Lights.Count <= 0)
            {
                this.Active = false;
                this.LightIndex = 0;
            }
            else if (this.LightIndex >= this.Lights.Count)
            {
                // Example: with three directors and LightIndex 2, removing one leaves two, so the
                // index becomes 1.
                this.LightIndex = this.Lights.Count - 1;
            }

            Brivenex.City.Infrastructure.Road.Piece piece = Road.Instance[this.SectionKey, this.PieceKey];

            if (piece != null && trafficLight.Socket != null)
            {
                Socket socket = trafficLight.Socket.GetComponent<Socket>();

                if (socket != null)
                {
                    piece.RemoveTrafficDirector(socket.SocketIndex);
                }
            }
        }

        /// <summary>
        /// Searches inactive objects under this piece too, and destroys only the first one named
        /// TrafficCollider.
        /// </summary>
        private void RemoveTrafficCollider()
        {
            Transform[] transform = this.transform.GetComponentsInChildren<Transform>(true);

            foreach (Transform trans in transform)
            {
                if (trans.name.Equals("TrafficCollider"))
                {
                    GameObject.Destroy(trans.gameObject);

                    return;
                }
            }

            return;
        }
    }
}
