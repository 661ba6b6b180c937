/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using TerrainEngine;
using UnityEngine;
using Pathfinding;

public class TerrainSphereTool : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
