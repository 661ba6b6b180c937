/*
 * Holds the grass info list and grass noise objects; GetInfo returns the first entry with the
 * given name, or null.
 */
using System.Collections.Generic;
using UnityEngine;

using TerrainEngine;

public class GrassContainer : MonoBehaviour {
    public List<GrassInfo> Grass;

    public BiomeObjectsContainer GrassNoises;

    private void Awake()
    {
        // Ensures the list exists so GetInfo can iterate it.
        if (Grass == null)
            Grass = new List<GrassInfo>();
    }

    public GrassInfo GetInfo(string Name)
    {
        foreach (GrassInfo Row in Grass)
        {
            if (Row.Name == Name)
                return Row;
        }
        return null;
    }
}
