/*
 * Holds a named color gradient as component data.
 */
using UnityEngine;

using TerrainEngine;

public class GradientContainer : MonoBehaviour {
    public string Name;
    public Gradient Grad;
}
