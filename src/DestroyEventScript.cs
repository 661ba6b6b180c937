/*
 * Destroys its own GameObject, and the parent too when DestroyParent is set, once DestroyTime
 * real-time seconds have passed since it was enabled, calling OnDestroy first if that container is
 * set.
 */
using UnityEngine;

public class DestroyEventScript : MonoBehaviour
{
    public bool DestroyParent;

    public TerrainEngine.ActiveDisableContainer OnDestroy;
    public float DestroyTime = 5f;

    private float NextDestroy;

    private void OnEnable()
    {
        // Real time is used, so the countdown ignores Time.timeScale.
        NextDestroy = Time.realtimeSinceStartup + DestroyTime;
    }

    private void Update()
    {
        if (NextDestroy == 0f)
            return;

        if (NextDestroy < Time.realtimeSinceStartup)
        {
            if (OnDestroy != null)
                OnDestroy.Call();

            if (DestroyParent && transform.parent != null)
                Destroy(transform.parent.gameObject);

            Destroy(gameObject);
        }
    }
}
