/*
 * Declares a Unity component whose Start and Update do nothing.
 */
using UnityEngine;

public class TerrainLineTool : MonoBehaviour
{
    public TerrainLineTool()
        : base()
    {
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
