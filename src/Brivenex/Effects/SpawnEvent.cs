using System;
using UnityEngine;

namespace Brivenex.Effects
{
    /// <summary>
    /// An effect object played where something happens, e.g. when a terrain item is removed:
    /// Prefab is placed at the target (for a renderer, at the Position of its bounds) and run
    /// through the Spawner. An IN effect stays once shown; an OUT one is destroyed when done.
    /// </summary>
    [Serializable]
    public class SpawnEvent
    {
        [SerializeField]
        public GameObject Prefab;
        [SerializeField]
        public SpawnDirection Direction = SpawnDirection.OUT;
        [SerializeField]
        public SpawnEffect Effect;
        [SerializeField]
        public float Duration = 1.0f;
        [SerializeField]
        public Easetype Easetype;
        [SerializeField]
        public Position Position;

        public void Activate(Transform target)
        {
            Play(target.position, target.rotation);
        }

        public void Activate(Renderer renderer)
        {
            Bounds bounds = renderer.bounds;
            Vector3 point = renderer.transform.position;
            switch (Position)
            {
                case Position.TOP:
                    point = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
                    break;
                case Position.CENTER:
                    point = bounds.center;
                    break;
                case Position.BOTTOM:
                    point = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
                    break;
            }
            Play(point, renderer.transform.rotation);
        }

        private void Play(Vector3 point, Quaternion rotation)
        {
            if (Prefab == null || GameManager.Instance == null)
            {
                return;
            }

            GameObject effect = UnityEngine.Object.Instantiate(Prefab, point, rotation) as GameObject;
            GameManager.Instance.Spawner.Spawn(Direction, Effect, effect, Duration, true, Easetype);
        }
    }
}
