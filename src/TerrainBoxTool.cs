/*
 * Declares a Unity component whose Start and Update do nothing.
 */
using UnityEngine;

public class TerrainBoxTool : MonoBehaviour
{
    public TerrainBoxTool()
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
