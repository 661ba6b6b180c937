using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// The scenes of the game in build order, each built from the real classes as the scene held
/// them.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene(GameScene.Menu, GameScene.BuildMenu);
        EngineHost.RegisterScene(GameScene.Game, BuildGame);
    }

    static void BuildGame()
    {
        GameScene.BuildGame();
    }

    /// <summary>
    /// The terrain part of the game scene: the ActionProcessor that runs the engine's threads,
    /// the TerrainManager object (a TransvoxelManager with its MarchingPalette, height map and
    /// collider processors; Resources/Terrain/TerrainManager.prefab), started with the seed as
    /// Brivenex.TerrainEngineExpanded.Manager.Initialize starts it, and the viewer: the main
    /// camera carrying a TerrainObject and the LocalTerrainObjectServerScript that loads the
    /// terrain around it.
    /// </summary>
    public static TerrainManager BuildTerrain(int Seed)
    {
        float Start = Time.realtimeSinceStartup;
        Stopwatch Clock = Stopwatch.StartNew();
        EngineHost.FrameStart += delegate
        {
            // The engine's workers are real threads: frames keep Unity's real-time pace so the
            // game clock never runs ahead of them.
            double Ahead = Time.realtimeSinceStartup - Start - Clock.Elapsed.TotalSeconds;
            if (Ahead > 0)
                Thread.Sleep((int)(Ahead * 1000));
        };
        new GameObject("ActionProcessor").AddComponent<ActionProcessor>();
        GameObject Terrain = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Terrain/TerrainManager"));
        Terrain.name = "TerrainManager";
        TerrainManager Manager = Terrain.GetComponent<TerrainManager>();
        Manager.Informations.Init();
        Manager.Informations.Seed = "" + Seed;
        Manager.enabled = true;

        GameObject Viewer = new GameObject("Main Camera");
        Viewer.tag = "MainCamera";
        Viewer.transform.position = new Vector3(32, 50, 32);
        Viewer.AddComponent<Camera>();
        Viewer.AddComponent<TerrainObject>();
        Viewer.AddComponent<LocalTerrainObjectServerScript>().CTransform = Viewer.transform;
        return Manager;
    }
}
