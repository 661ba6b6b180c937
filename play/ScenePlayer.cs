using System.Collections.Generic;
using Brivenex.Customization;
using UnityEngine;

/// <summary>
/// The player's part of the game scene: the player on its layer (11, as interaction points
/// check), a second work outfit in the character template, so the
/// wardrobe has a choice to offer.
/// </summary>
public static class ScenePlayer
{
    public static void Build(List<GameObject> Roots)
    {
        foreach (GameObject Root in Roots)
            if (Root.name == "GameManager")
                Root.transform.Find("Player").gameObject.layer = 11;
            else if (Root.name == "CharacterSpawner")
            {
                Transform Clothes = Root.transform.Find("Buildanaut/ContainerClothes");
                Clothes.GetChild(0).GetComponent<Clothing>().Name = "Coveralls";
                GameObject Item = new GameObject("Overalls");
                Item.transform.SetParent(Clothes, false);
                Item.SetActive(false);
                Clothing Piece = Item.AddComponent<Clothing>();
                Piece.Name = "Overalls";
                Piece.Type = ClothingType.BODY;
                Piece.SkinRenderer = new SkinnedMeshRenderer[0];
            }
    }
}
