using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Brivenex;
using Brivenex.Camera;
using Brivenex.City;
using Brivenex.Customization;
using Brivenex.Effects;
using Brivenex.Input;
using Brivenex.Items;
using Brivenex.TerrainEngineExpanded;
using Brivenex.UserInterface;
using UnityEngine;
using UnityEngine.Events;
using Player = Brivenex.Player.Player;

/// <summary>
/// The menu scene and the game scene as the game holds them. Each is built inactive and woken
/// root by root at the end, as a scene load wakes its objects. Under the GameManager (where the
/// player returns after the trailer) sleep the Initializer, until a new game is loaded (its ground
/// search needs the terrain), and the player, until the Initializer spawns it.
/// </summary>
public static class GameScene
{
    public const string Menu = "2_Menu";
    public const string Game = "3_Game";

    static List<GameObject> Roots = new List<GameObject>();

    static GameObject Node(string Name, GameObject Parent = null)
    {
        GameObject Go = new GameObject(Name);
        if (Parent != null)
            Go.transform.SetParent(Parent.transform, false);
        else
        {
            Go.SetActive(false);
            Roots.Add(Go);
        }
        return Go;
    }

    static void Wake()
    {
        foreach (GameObject Go in Roots)
            Go.SetActive(true);
        Roots.Clear();
    }

    /// <summary>
    /// The screens' owner, EZ GUI's manager and the input classes under InputControl: what every
    /// scene holds.
    /// </summary>
    static void Interface()
    {
        Node("UIManager").AddComponent<UIManager>();
        GameObject Screens = Node("UserInterface");
        Screens.AddComponent<UserInterface>().Overhead = Node("Overhead", Screens).AddComponent<Brivenex.UserInterface.Overhead.Overhead>();
        GameObject Input = Node("InputControl");
        Input.AddComponent<InputControl>();
        foreach (System.Type T in new[] { typeof(SystemInput), typeof(MenuInput), typeof(InterfaceInput), typeof(CameraInput), typeof(DesignInput), typeof(BuildanautInput), typeof(ScannerInput), typeof(VehicleInput) })
            Input.AddComponent(T);
    }

    public static void BuildMenu()
    {
        GameObject Build = Node("BuildNumber");
        BuildNumber Number = Build.AddComponent<BuildNumber>();
        Number.Renderer = Build.AddComponent<MeshRenderer>();
        Number.SpriteText = Build.AddComponent<SpriteText>();
        Interface();
        Node("Main Camera").AddComponent<Camera>().tag = "MainCamera";
        Node("MenuStart").AddComponent<Brivenex.UserInterface.MainMenu.MenuStart>();
        Node("SteamManager").AddComponent<Brivenex.Steam.SteamManager>();
        Wake();
    }

    public static void BuildGame()
    {
        GameObject Game = Node("GameManager");
        GameObject Root = Game;
        GameManager Manager = Root.AddComponent<GameManager>();
        Manager.Storage = Root.AddComponent<StoreInformation>();
        Manager.SceneLoad = Root.AddComponent<SceneLoad>();
        Manager.SceneLoad.Scene = Menu;
        Manager.Spawner = Root.GetComponent<Spawner>();

        Interface();

        Root = Node("GameCamera");
        Root.tag = "MainCamera";
        GameCamera View = Root.AddComponent<GameCamera>();
        View.Camera = Root.AddComponent<Camera>();
        // Only a new game's first spawn unlocks the camera (Initializer.CreatePlayer).
        View.LockCamera = Brivenex.Data.DataManager.GameData.NewGame;

        Root = Node("CityControl");
        Root.AddComponent<CityControl>();
        GameObject Roads = Node("Road", Root);
        Roads.AddComponent<Brivenex.City.Infrastructure.Road.Road>().Container = Roads.transform;
        GameObject Sidewalks = Node("Sidewalk", Root);
        Sidewalks.AddComponent<Brivenex.City.Infrastructure.Sidewalk.Sidewalk>().Container = Sidewalks.transform;
        SceneRoads.Build(Root);
        SceneTraffic.Build(Root);
        Root = Node("ItemPreview");
        ItemPreview Preview = Root.AddComponent<ItemPreview>();
        Preview.preview_TrafficDirector = Node("TrafficDirector", Root);
        Preview.preview_Crosswalk = Node("Crosswalk", Root);

        BuildCharacterSpawner();
        SceneItems.Build(Roots);
        Transform Body = BuildPlayer(Game);

        Root = Node("Initializer", Game);
        // A loaded game's Initializer wakes with the scene: it dresses the player before the level is
        // deserialized over it, and again on LoadComplete.
        Root.SetActive(!Brivenex.Data.DataManager.GameData.NewGame);
        Initializer Start = Root.AddComponent<Initializer>();
        Start.Player = Body;
        // A loaded game's player stands where it was saved: no ground search (the first spawn of the
        // saved game cleared FirstLoad and removed the aligners).
        Start.FirstLoad = Brivenex.Data.DataManager.GameData.NewGame;
        Start.container_TerrainObjectGroundAligners = Start.FirstLoad ? Node("GroundAligners") : null;
        foreach (Vector2 Point in Start.FirstLoad ? new[] { new Vector2(25, 25), new Vector2(-50, 25), new Vector2(25, -50), new Vector2(-50, -50) } : new Vector2[0])
        {
            GameObject Aligner = Node("GroundAligner", Start.container_TerrainObjectGroundAligners);
            Aligner.transform.position = new Vector3(Point.x, 32, Point.y);
            Start.TerrainObjectGroundAligners.Add(Aligner.AddComponent<TerrainObject>());
        }
        ScenePlayer.Build(Roots);

        BuildTerrain(Manager, Body, Root);
        SceneConstruction.Build(Roots);
        SceneAudio.Build(Roots);
        Wake();
        SceneSave.Build(Game);
        SceneDecorate.Build();
    }

    /// <summary>
    /// The character template the spawner dresses: eight heads (so a salon can change them;
    /// ScenePlayer adds a second clothes), one choice of the other clothing types, a face and a
    /// skin, and the bones the player looks up (Bip01, the tool node in the right hand, CarryNode).
    /// </summary>
    static void BuildCharacterSpawner()
    {
        GameObject Root = Node("CharacterSpawner");
        GameObject Template = Node("Buildanaut", Root);
        Template.SetActive(false);
        Template.AddComponent<Animator>();
        Container Container = Template.AddComponent<Container>();
        Container.Body = Node("Body", Template).transform;
        GameObject Bones = Node("Bip01", Template);
        Node("Tool_Attachment_Node", Node("Bip01 R Hand", Bones));
        Node("CarryNode", Bones);
        Container.Helmet = Node("Helmet", Bones).transform;
        Container.ContainerHats = Clothing(Node("ContainerHats", Template), "Hat", ClothingType.HAT);
        Container.ContainerHeads = Clothing(Node("ContainerHeads", Template), "Head", ClothingType.HEAD, 8);
        Container.ContainerClothes = Clothing(Node("ContainerClothes", Template), "Clothes", ClothingType.BODY);
        Container.ContainerBelts = Clothing(Node("ContainerBelts", Template), "Belt", ClothingType.BELT);
        Container.Faces.Add(new ClothingMaterial());
        Container.Skin.Add(new ClothingMaterial());
        Root.AddComponent<CharacterSpawner>().Container = Container;
    }

    static GameObject Clothing(GameObject Holder, string Name, ClothingType Type, int Count = 1)
    {
        for (int i = 0; i < Count; i++)
        {
            GameObject Item = Node(Name + (i > 0 ? i.ToString() : ""), Holder);
            Item.SetActive(false);
            Clothing Piece = Item.AddComponent<Clothing>();
            Piece.Type = Type;
            Piece.SkinRenderer = new SkinnedMeshRenderer[0];
        }
        return Holder;
    }

    /// <summary>
    /// The player, asleep with its Player component off until the Initializer spawns it.
    /// </summary>
    static Transform BuildPlayer(GameObject Game)
    {
        GameObject Root = Node("Player", Game);
        Root.SetActive(false);
        Root.transform.position = new Vector3(0, 32, 0);
        CharacterController Controller = Root.AddComponent<CharacterController>();
        Controller.center = new Vector3(0, 1, 0);
        Controller.height = 2;
        Controller.radius = 0.4f;
        Rigidbody Body = Root.AddComponent<Rigidbody>();
        Body.isKinematic = true;
        Body.useGravity = false;
        Root.AddComponent<TerrainObject>();
        Player Player = Root.AddComponent<Player>();
        Player.enabled = false;
        Player.CharacterController = Controller;
        Player.Rigidbody = Body;
        Player.m_Equipment = Root.GetComponent<Brivenex.Player.Equipment>();
        Player.CameraTarget = Node("CameraTarget", Root).AddComponent<Target>();
        Player.CharacterSheet = new CharacterSheet();
        return Root.transform;
    }

    /// <summary>
    /// The terrain part, waiting for Manager.Initialize (the terrain settings or a loaded game):
    /// the ActionProcessor, the TerrainManager prefab with the Brivenex Manager over it and the
    /// loading processor whose terrain-loaded event finishes the load (GameManager.Load) and whose
    /// game-loaded event wakes the Initializer, and the server script loading terrain around the
    /// player.
    /// </summary>
    static void BuildTerrain(GameManager Game, Transform Body, GameObject Initializer)
    {
        GameObject Terrain = Scenes.TerrainPart();
        Terrain.SetActive(false);
        Roots.Add(Terrain);

        BrivenexLoadingProcessor Loading = Terrain.GetComponentInChildren<BrivenexLoadingProcessor>(true);
        Loading.m_OnTerrainLoaded = new UnityEvent();
        Loading.m_OnTerrainLoaded.m_PersistentCalls.Add(new PersistentCall { target = Game, methodName = "Load" });
        Loading.m_OnGameLoaded = new UnityEvent();
        Loading.m_OnGameLoaded.m_PersistentCalls.Add(new PersistentCall { target = Initializer, methodName = "SetActive", boolArgument = true });

        Terrain.AddComponent<LocalTerrainObjectServerScript>().CTransform = Body;
    }
}
