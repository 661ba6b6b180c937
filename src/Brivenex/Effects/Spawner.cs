using System.Collections;
using UnityEngine;

namespace Brivenex.Effects
{
    /// <summary>
    /// Plays the spawn effects on the GameManager. An effect runs one shader value on every
    /// material under the target over the duration: 1 is hidden and 0 shown, so IN runs it down
    /// to 0 and OUT up to 1. IN first activates the target; OUT ends by destroying it, or by
    /// deactivating it when destroy is false.
    /// </summary>
    public class Spawner : MonoBehaviour
    {
        // The shader value each SpawnEffect drives, in SpawnEffect order.
        private static readonly string[] Properties = { "_Dissolve", "_Fade", "_Teleport" };

        public GameObject Instantiate(string path)
        {
            Object prefab = Resources.Load(path, typeof(GameObject));
            return prefab != null ? Instantiate(prefab) as GameObject : null;
        }

        public void Spawn(SpawnDirection direction, SpawnEffect effect, Transform target, float duration, bool destroy)
        {
            if (target != null)
            {
                Spawn(direction, effect, target.gameObject, duration, destroy);
            }
        }

        public void Spawn(SpawnDirection direction, SpawnEffect effect, GameObject target, float duration, bool destroy, Easetype easetype = Easetype.LINEAR)
        {
            if (target != null)
            {
                StartCoroutine(Play(direction, Properties[(int)effect], target, duration, destroy, easetype));
            }
        }

        private IEnumerator Play(SpawnDirection direction, string property, GameObject target, float duration, bool destroy, Easetype easetype)
        {
            if (direction == SpawnDirection.IN)
            {
                target.SetActive(true);
            }

            Renderer[] renderers = target.GetComponentsInChildren<Renderer>(true);
            for (float time = 0f; ; time += Time.deltaTime)
            {
                float t = Ease(duration > 0f ? Mathf.Clamp01(time / duration) : 1f, easetype);
                foreach (Renderer renderer in renderers)
                {
                    if (renderer != null)
                    {
                        foreach (Material material in renderer.materials)
                        {
                            material.SetFloat(property, direction == SpawnDirection.IN ? 1f - t : t);
                        }
                    }
                }

                if (time >= duration)
                {
                    break;
                }

                yield return null;

                if (target == null)
                {
                    yield break;
                }
            }

            if (direction == SpawnDirection.OUT)
            {
                if (destroy)
                {
                    Destroy(target);
                }
                else
                {
                    target.SetActive(false);
                }
            }
        }

        private static float Ease(float t, Easetype easetype)
        {
            const float overshoot = 1.70158f;
            switch (easetype)
            {
                case Easetype.EASE_IN_BACK:
                    return t * t * ((overshoot + 1f) * t - overshoot);
                case Easetype.EASE_OUT_BACK:
                    t -= 1f;
                    return 1f + t * t * ((overshoot + 1f) * t + overshoot);
                default:
                    return t;
            }
        }
    }
}
