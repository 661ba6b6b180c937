using UnityEngine;

/// <summary>
/// The scenes of the game in build order, each built from the real classes as the scene held
/// them.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("Game", BuildGame);
    }

    static void BuildGame()
    {
        new GameObject("Main Camera").tag = "MainCamera";
    }
}
