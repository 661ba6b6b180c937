using Brivenex.City;
using UnityEngine;

/// <summary>
/// What a save holds, under the GameManager whose StoreInformation roots the level the game saves:
/// the city (its wallet, jobs and stats), its construction sites and buildings, and the player
/// (its place, stats and character sheet).
/// </summary>
public static class SceneSave
{
    public static void Build(GameObject Game)
    {
        CityControl.Instance.transform.SetParent(Game.transform, true);
        // Ids are given as the scene is built (the editor's part), so objects still asleep are found.
        _ = CityControl.Instance.gameObject.AddComponent<StoreInformation>().Id;
        _ = Game.transform.Find("Player").gameObject.AddComponent<StoreInformation>().Id;
        _ = CityControl.Instance.Construction.gameObject.AddComponent<StoreInformation>().Id;
        _ = CityControl.Instance.StructureControl.gameObject.AddComponent<StoreInformation>().Id;
    }
}
