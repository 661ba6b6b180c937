/*
 * Spawns a school of randomly chosen prefabs inside a box centred on this object and moves each
 * one toward its own random target point. Start fills three parallel arrays indexed by fish:
 * transforms, targets and velocities. Update steers each fish every frame and picks a new target
 * once the fish comes within Radius of its current one.
 */
using UnityEngine;

namespace Brivenex.Effects
{
    public class FishBehaviour : MonoBehaviour
    {
        [SerializeField]
        public Vector3 zoneSize = Vector3.one;
        [SerializeField]
        public GameObject[] ObjectChoices;
        [SerializeField]
        public int ObjectCount;
        [SerializeField]
        public float MaximumSpeed = 1;
        [SerializeField]
        public float Radius = 0.2f;

        private float sqrRadius;
        private Vector3[] Targets;
        private Transform[] Objects;
        private Vector3[] Velocities;

        void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            Targets = new Vector3[ObjectCount];
            Objects = new Transform[ObjectCount];
            Velocities = new Vector3[ObjectCount];

            Vector3 _V3;
            GameObject _go;
            for (int i = 0; i < ObjectCount; i++)
            {
                // Random.Range(-x, x) / 2 keeps the fish within half the zone on each axis, so
                // zoneSize is the full box size: an x of 10 gives offsets from -5 to 5. Integer
                // Random.Range excludes its upper bound, which keeps the prefab index within the
                // array.
                _go = (GameObject)Instantiate(ObjectChoices[Random.Range(0, ObjectChoices.Length)],
                    new Vector3(transform.position.x + Random.Range(-zoneSize.x, zoneSize.x) / 2.0f, transform.position.y + Random.Range(-zoneSize.y, zoneSize.y) / 2.0f, transform.position.z + Random.Range(-zoneSize.z, zoneSize.z) / 2.0f),
                    Quaternion.identity);

                _V3.x = transform.position.x + Random.Range(-zoneSize.x, zoneSize.x) / 2.0f;
                // Target height is clamped to world y 10 to 100; spawn height is not clamped.
                _V3.y = Mathf.Clamp(transform.position.y + Random.Range(-zoneSize.y, zoneSize.y) / 2.0f, 10, 100);
                _V3.z = transform.position.z + Random.Range(-zoneSize.z, zoneSize.z) / 2.0f;

                _go.transform.parent = transform;
                _go.transform.localScale += Vector3.one * Random.Range(-0.5f, 0.5f);
                Objects[i] = _go.transform;
                Targets[i] = _V3;
            }
            sqrRadius = Radius * Radius;
        }

        void Update()
        {
            Vector3 _V3;
            for (int i = 0; i < ObjectCount; i++)
            {
                Objects[i].LookAt(Targets[i]);
                // Velocities start at zero and are applied before being recomputed, so each move
                // uses the step computed in the previous frame.
                Objects[i].position += Velocities[i];

                _V3 = Targets[i] - Objects[i].position;
                // Comparing squared lengths against sqrRadius avoids a square root.
                if (_V3.sqrMagnitude > sqrRadius)
                {
                    _V3.Normalize();
                    _V3 *= MaximumSpeed * Time.deltaTime;
                    Velocities[i] = _V3;
                }
                else
                {
                    // Inside Radius, only the target changes; the velocity from the previous frame
                    // stays in place.
                    Vector3 _V3t;
                    _V3t.x = transform.position.x + Random.Range(-zoneSize.x, zoneSize.x) / 2.0f;
                    _V3t.y = Mathf.Clamp(transform.position.y + Random.Range(-zoneSize.y, zoneSize.y) / 2.0f, 10, 100);
                    _V3t.z = transform.position.z + Random.Range(-zoneSize.z, zoneSize.z) / 2.0f;
                    Targets[i] = _V3t;
                }
            }
        }
    }
}
