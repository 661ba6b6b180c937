// Stand-in for Ultimate Fracturing's FracturedObject: Explode frees the chunks (child objects) within the radius; no simulation, nothing drawn.
using UnityEngine;

public class FracturedObject : MonoBehaviour
{
    public float chunkLifeTime = 3f;

    // Freed chunks leave the object, get an outward velocity falling off with distance, and are removed after chunkLifeTime.
    public void Explode(Vector3 position, float force, float radius, bool playSound, bool spawnPrefabs, bool alsoFreeChunks, bool checkIntegrity)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform chunk = transform.GetChild(i);
            float d = Vector3.Distance(chunk.position, position);
            if (d > radius)
            {
                continue;
            }
            chunk.SetParent(null, true);
            Rigidbody body = chunk.GetComponent<Rigidbody>();
            if (body != null)
            {
                body.isKinematic = false;
                body.velocity = (chunk.position - position).normalized * force * (1f - d / Mathf.Max(radius, 1e-4f));
            }
            Destroy(chunk.gameObject, chunkLifeTime);
        }
    }
}
