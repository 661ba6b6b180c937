using Brivenex.City;
using UnityEngine;

/// <summary>
/// What a save holds, under the GameManager whose StoreInformation roots the level the game saves:
/// the city (its wallet, jobs and stats) and the player's place.
/// </summary>
public static class SceneSave
{
    public static void Build(GameObject Game)
    {
        CityControl.Instance.transform.SetParent(Game.transform, true);
        // Ids are given as the scene is built (the editor's part), so objects still asleep are found.
        _ = CityControl.Instance.gameObject.AddComponent<StoreInformation>().Id;
        _ = Game.transform.Find("Player").gameObject.AddComponent<UniqueIdentifier>().Id;
    }
}
