using System.Collections.Generic;
using Brivenex.Customization;
using UnityEngine;

/// <summary>
/// The player's part of the game scene: the player on its layer (11, as interaction points
/// check), a second work outfit in the character template, so the
/// wardrobe has a choice to offer, and the trailer clips' receiver on the body.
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
                Root.transform.Find("Buildanaut").gameObject.AddComponent<TrailerClips>();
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

/// <summary>
/// Clip-event receiver for the trailer door clips (the clips are art): near the end of the entry or
/// exit clip it raises Enter or Exit through the player's dispatcher, which puts the body back
/// under the player, and the body returns to Locomotion.
/// </summary>
public class TrailerClips : MonoBehaviour
{
    const float Length = 1.4f;
    string State;
    float Start;

    void Update()
    {
        Animator Body = GetComponent<Animator>();
        AnimatorStateInfo Info = Body.GetCurrentAnimatorStateInfo(0);
        string Now = Info.IsName("Buildanaut.Trailer.Enter") ? "Enter" : Info.IsName("Buildanaut.Trailer.Exit") ? "Exit" : null;
        if (Now != State)
        {
            State = Now;
            Start = Time.time;
        }
        if (State == null || Time.time - Start < Length || Brivenex.Player.Player.Instance == null)
            return;
        Brivenex.Player.Player.Instance.Animator.AnimationEvent(State == "Enter" ? Brivenex.Player.AnimatorBehaviour.Enter : Brivenex.Player.AnimatorBehaviour.Exit);
        State = null;
        Body.Play("Locomotion");
    }
}
