using Brivenex.City;
using UnityEngine;

/// <summary>
/// Roads and sidewalks are saved with the city: each holder is a stored object of its own.
/// </summary>
public static class SceneRoads
{
    public static void Build(GameObject City)
    {
        foreach (string Name in new[] { "Road", "Sidewalk" })
            _ = City.transform.Find(Name).gameObject.AddComponent<StoreInformation>().Id;
    }
}
