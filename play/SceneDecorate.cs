using Brivenex.City;
using Brivenex.TerrainEngineExpanded;
using UnityEngine;

/// <summary>
/// Where the decorate tool puts town items, lights and crosswalks: the terrain Manager's
/// PlacedItemContainer, under the stored city, so the save holds what is placed.
/// </summary>
public static class SceneDecorate
{
    public static void Build()
    {
        GameObject Placed = new GameObject("PlacedItems");
        Placed.transform.SetParent(CityControl.Instance.transform, false);
        Manager.Instance.PlacedItemContainer = Placed.transform;
    }
}
