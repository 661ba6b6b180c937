/*
 * Swings each fish's local yaw back and forth while its renderer is visible. The swing grows while
 * the fish is moving and dies down while it stays still, judged against a position snapshot
 * refreshed once per real-time second.
 */
using UnityEngine;

namespace Brivenex.Effects
{
    public class FishMovement : MonoBehaviour
    {
        [SerializeField]
        public Renderer Renderer;
        [SerializeField]
        public float Speed = 3;
        [SerializeField]
        public float Amplitude = 5;

        [SerializeField]
        public float NewSpeed;

        private Vector3 LastPosition;
        private float NextUpdate;
        private float Offset;

        void Start()
        {
            Initialize();
        }

        void Initialize()
        {
            Speed += Random.Range(0f, 2f);
            Amplitude += Random.Range(0f, 20f);
            Offset = Random.Range(-1000, 1000);
            LastPosition = transform.position;
        }

        void Update()
        {
            if (Renderer.isVisible)
            {

                // Moving less than 0.1 units from the snapshot (0.01 squared) counts as still.
                // NewSpeed then falls by 2 per second, and otherwise rises by 1 per second, always
                // within 0.1 to 1.
                if ((LastPosition - transform.position).sqrMagnitude < 0.01f)
                {
                    NewSpeed = Mathf.Clamp(NewSpeed - Time.deltaTime * 2, 0.1f, 1.0f);
                }
                else
                {
                    NewSpeed = Mathf.Clamp(NewSpeed + Time.deltaTime, 0.1f, 1.0f);
                }

                if (NextUpdate < Time.realtimeSinceStartup)
                {
                    LastPosition = transform.position;
                    NextUpdate = Time.realtimeSinceStartup + 1f;
                }

                Vector3 _V3 = transform.localRotation.eulerAngles;
                // The random Offset puts the fish out of step with each other. NewSpeed scales the
                // ping-pong phase, so a still fish uses only the first tenth of the curve from 0
                // to Amplitude.
                _V3.y = Mathfx.Hermite(0, Amplitude, Mathf.PingPong((Time.realtimeSinceStartup + Offset) * Speed, 1.0f) * NewSpeed);
                transform.localRotation = Quaternion.Euler(_V3);
            }
        }
    }
}
