/*
 * At start, resets LastChunkPosition to (-1, -1, -1). When no CKChunkProcessor is assigned in the
 * inspector, it takes the first one found in the scene.
 */
using UnityEngine;

public class LoadAroundChunks : MonoBehaviour
{
    public CKChunkProcessor Manager;

    public Vector3 LastChunkPosition;
    public int HorizonRange = 4;
    public int VerticalRange = 4;
    public bool DisableAfterFirstLoading = true;
    void Start()
    {
        LastChunkPosition = new Vector3(-1, -1, -1);
        if (Manager == null)
        {
            Manager = FindObjectOfType(typeof(CKChunkProcessor)) as CKChunkProcessor;
        }
    }

    void Update()
    {
        if (Manager == null || !Manager.IsLoaded) return;
    }
}
