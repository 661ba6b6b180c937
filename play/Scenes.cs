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
    /// the TerrainManager object (Resources/Terrain/TerrainManager.prefab: a TransvoxelManager with
    /// its MarchingPalette, the game's processors and Brivenex's terrain Manager), started by
    /// Manager.Initialize with the seed, and the viewer: the main camera carrying a TerrainObject
    /// and the LocalTerrainObjectServerScript that loads the terrain around it. Parts, when given,
    /// adds a caller's own processors to the TerrainManager object before the terrain starts.
    /// </summary>
    public static TerrainManager BuildTerrain(int Seed, System.Action<GameObject> Parts = null)
    {
        // The menu's part: the build number and a new game profile (DataManager.GameData).
        GameObject Build = new GameObject("BuildNumber");
        Build.SetActive(false);
        Build.AddComponent<Brivenex.BuildNumber>().SpriteText = Build.AddComponent<SpriteText>();
        Build.SetActive(true);
        Brivenex.Data.DataManager.NewGame("Brivenex");

        GameObject Terrain = TerrainPart();
        if (Parts != null)
            Parts(Terrain);
        // As the terrain settings of a new game: the seed, half the object and grass densities.
        Terrain.GetComponent<Brivenex.TerrainEngineExpanded.Manager>().Initialize(Seed, 0.5f, 0.5f);

        GameObject Viewer = new GameObject("Main Camera");
        Viewer.tag = "MainCamera";
        Viewer.transform.position = new Vector3(32, 50, 32);
        Viewer.AddComponent<Camera>();
        Viewer.AddComponent<TerrainObject>();
        Viewer.AddComponent<LocalTerrainObjectServerScript>().CTransform = Viewer.transform;
        return Terrain.GetComponent<TerrainManager>();
    }

    /// <summary>
    /// The ActionProcessor that runs the engine's threads and the TerrainManager object, which waits
    /// for Manager.Initialize. Frames keep Unity's real-time pace from here on, since the engine's
    /// workers are real threads and the game clock must not run ahead of them.
    /// </summary>
    public static GameObject TerrainPart()
    {
        PaceStart = Time.realtimeSinceStartup;
        PaceClock = Stopwatch.StartNew();
        EngineHost.FrameStart -= Pace;
        EngineHost.FrameStart += Pace;
        new GameObject("ActionProcessor").AddComponent<ActionProcessor>();
        GameObject Terrain = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Terrain/TerrainManager"));
        Terrain.name = "TerrainManager";
        return Terrain;
    }

    static float PaceStart;
    static Stopwatch PaceClock;

    static void Pace()
    {
        double Ahead = Time.realtimeSinceStartup - PaceStart - PaceClock.Elapsed.TotalSeconds;
        if (Ahead > 0)
            Thread.Sleep((int)(Ahead * 1000));
    }
}
