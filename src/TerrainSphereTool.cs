using TerrainEngine;
using UnityEngine;
using Pathfinding;
using TerrainEngine.Deform;

public class TerrainSphereTool : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
