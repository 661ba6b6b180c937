/*
 * Integration tests that drive a whole game session through helper steps. These steps stand the
 * player somewhere, turn, scan or lay road strips, design structures, click the interface and step
 * frames until a condition holds. Each test starts from NewGame or a loaded save and checks game
 * state directly: traffic lanes, lights and vehicles, residents and their pedestrians, the salon,
 * demolition, saving and loading, and crosswalks. BuildHouse and BuildJunction let several tests
 * lay the same house and corner junction relative to the spawn point. Every StepUntil has a step
 * budget and a message, so a test fails when its budget runs out.
 */
using System.Linq;
using Brivenex.City;
using Brivenex.City.Traffic;
using Brivenex.Environment;
using Brivenex.Pedestrian;
using Brivenex.UserInterface;
using Crosswalk = Brivenex.City.Traffic.Crosswalk;
using UnityEngine;
using Xunit;
using Road = Brivenex.City.Infrastructure.Road.Road;
using RoadPiece = Brivenex.City.Infrastructure.Road.Piece;
using House = Brivenex.City.Structure.Data;

public class TrafficTests : GameTest
{
    [Fact]
    public void BuiltJunctionGetsLanesAndLightsAndVehiclesDriveThem()
    {
        NewGame();
        // Laying a 9 by 3 corner makes Strip[4] the junction's middle piece, with the side road 6
        // units along +x from it.
        Vector3[] Strip = RoadTests.LayCorner(9, 3);
        Traffic Traffic = CityControl.Instance.Traffic;
        RoadPiece Middle = Road.Instance.get_Piece(Strip[4]);
        var Junction = Assert.IsType<Intersection>(Middle.TrafficPiece);
        Assert.Equal(Brivenex.City.Traffic.RoadType.THREEWAY, Junction.RoadType);
        Assert.Equal(4, Junction.IntersectionType);
        // The lane coming up from behind may go on straight or turn right into the side road.
        Piece Behind = Road.Instance.get_Piece(Strip[1]).TrafficPiece;
        Piece Ahead = Road.Instance.get_Piece(Strip[7]).TrafficPiece;
        Piece Side = Road.Instance.get_Piece(Strip[4] + new Vector3(6, 0, 0)).TrafficPiece;
        Assert.NotNull(Behind);
        Assert.NotNull(Ahead);
        Assert.NotNull(Side);
        // A vehicle in the lane from behind can change into junction node 4 to turn, and its Other
        // link leads straight on to Ahead.
        Assert.Contains(Junction.RightNodes[4], Behind.RightNodes[0].LaneChange);
        Assert.Same(Ahead.RightNodes[0], Behind.RightNodes[0].Other);
        // The turn path runs from node 4 through node 5 to the side road's first right node, so
        // both Local links must hold.
        Assert.Same(Side.RightNodes[0], Junction.RightNodes[5].Local);
        Assert.Same(Junction.RightNodes[5], Junction.RightNodes[4].Local);
        Assert.Equal(2, Traffic.Capacity);

        // The light is kept so its status can be watched. Afterward its socket should be disabled,
        // and both placed lights should show up in the middle piece's director data.
        Director Light = DecorateTests.PlaceLight(Junction.Sockets[2]);
        DecorateTests.PlaceLight(Junction.Sockets[0]);
        Run("wait 1");
        Assert.False(Junction.Sockets[2].Enabled);
        Assert.Equal(2, Middle.TrafficDirectorData.Count);
        // The junction carries no TrafficCollider child once the lights are in place.
        Assert.Null(Junction.transform.Find("TrafficCollider"));
        // The light at the junction's current LightIndex must be green at this point, so the test
        // reads it through the index rather than through a fixed light.
        Assert.Equal(TrafficLightStatus.GREEN, Junction.Lights[Junction.LightIndex].Status);
        TrafficLightStatus Before = Light.Status;
        StepUntil(() => Light.Status != Before, 600, "the lights change");

        StepUntil(() => Traffic.Vehicles.Count == Traffic.Capacity, 1500, "vehicles spawned up to capacity");
        Vehicle Car = Traffic.Vehicles[0];
        Vector3 Start = Car.transform.position;
        // The null check stops the wait if the vehicle is gone. The next assert then fails that
        // case, so the car must actually move more than 4 units.
        StepUntil(() => Car == null || Vector3.Distance(Car.transform.position, Start) > 4, 600, "a vehicle drives");
        Assert.NotNull(Car);
        // Round the dead ends and through the junction, past its lights.
        var Lanes = Junction.LeftNodes.Concat(Junction.RightNodes).ToList();
        StepUntil(() => Traffic.Vehicles.Any(V => V.TrafficDirector != null), 3600, "a vehicle comes up to a light");
        StepUntil(() => Traffic.Vehicles.Any(V => Lanes.Contains(V.NextNode)), 3600, "a vehicle takes the junction's lanes");
    }

    /// <summary>
    /// A walk of six tiles to the right (+x) from two units behind the spot, laid with the laser's
    /// sidewalk scan, and a house designed with the laser and the design screen from beside the
    /// walk's third tile (its door path starts there), completed; the crew builds both.
    /// </summary>
    static House BuildHouse(Vector3 Spot, out Vector3[] Walk)
    {
        // Standing two units back from the spot and turning to 90 makes the strip run along +x.
        StandAt(Spot.x, Spot.z - 2);
        ScannerTests.Turn(90);
        Walk = ScannerTests.ScanStrip(Substate.TOOL_LASER_SIDEWALK, 6);
        RoadTests.BuiltByTheCrew();
        // Standing two units off the third tile and turning to 0 sets where the house is designed.
        StandAt(Walk[2].x, Walk[2].z + 2);
        ScannerTests.Turn(0);
        ScannerTests.DesignAHouse(false);
        Run("click Complete", "wait 2");
        // Building is run at four times speed and set back to 1 afterward, so later waits run at
        // normal speed.
        Time.timeScale = 4;
        // The wait needs exactly one house, and the method returns List_HOUSE[0]. A house already
        // standing would make this wait time out.
        StepUntil(() => CityControl.Instance.StructureControl.List_HOUSE.Count == 1, 6000, "house built");
        Time.timeScale = 1;
        return CityControl.Instance.StructureControl.List_HOUSE[0];
    }

    // Back where the game started, facing ahead: the junction beside a house built there.
    static Vector3[] BuildJunction(Vector3 Spawn)
    {
        StandAt(Spawn.x, Spawn.z);
        ScannerTests.Turn(0);
        // Uses the same 9 by 3 corner as the first test, so callers can take Strip[4] as the
        // junction piece.
        return RoadTests.LayCorner(9, 3);
    }

    [Fact]
    public void FinishedHouseGetsResidentsWhoWalkTheSidewalksAndComeHome()
    {
        Vector3[] Walk;
        House Home = BuildHouse(NewGame().transform.position, out Walk);
        var Resident = Assert.Single(Home.Residents);
        Assert.NotNull(Resident.Personality);
        WeatherSystem Clock = CityControl.Instance.WeatherSystem;
        // Hour 10 is the daytime that sends the resident out.
        Clock.HourCounter = 10;
        StepUntil(() => Resident.IsActive, 60, "the resident leaves home");
        Pedestrian Walker = Resident.Pedestrian;
        Assert.NotNull(Walker.Body);
        Assert.Equal(Home.Key, Walker.HomeKey);
        // A resident whose personality picks home walks back in, and comes out again in the day.
        StepUntil(() => (Walker = Resident.Pedestrian) != null && Walker.MotionState == MotionState.MOVE_TO_POINT, 1200, "a walk along the sidewalk");
        // Every path point must lie within 1.5 units of a laid walk tile, so the route stays on
        // the sidewalk built by BuildHouse.
        Assert.All(Walker.Path, P => Assert.Contains(Walk, T => Vector3.Distance(T, (Vector3)P) < 1.5f));
        // What the walker thinks of shows above its head.
        Assert.Contains(UserInterface.Instance.Overhead.Icons, I => I.Target == Walker.transform);
        Vector3 From = Walker.transform.position;
        StepUntil(() => Vector3.Distance(Walker.transform.position, From) > 1, 300, "walking");

        // Hour 22 sends the resident home. Unity's overloaded equality makes Walker compare equal
        // to null once its object is destroyed.
        Clock.HourCounter = 22;
        StepUntil(() => Walker == null, 1200, "home again");
        Assert.True(Resident.IsHome);
        Assert.False(Resident.IsActive);
    }

    /// <summary>
    /// A salon designed with the laser and the design screen (its type picked on the drop-down)
    /// and built by the crew, then a house beside it: its resident, out in the day, goes into the
    /// salon and, the clock set on past the visit, comes out with other hair (a visit can pick the
    /// same of the template's heads again, so it may take another).
    /// </summary>
    [Fact]
    public void ResidentComesOutOfTheSalonWithOtherHair()
    {
        Vector3 Spawn = NewGame().transform.position;
        ScannerTests.DesignAHouse(false, Brivenex.City.Structure.StructureType.SALON);
        Run("click Complete", "wait 2");
        var Structures = CityControl.Instance.StructureControl;
        Time.timeScale = 4;
        // The wait also requires the design instance to be cleared, so the design screen has
        // closed before the house is designed.
        StepUntil(() => Structures.List_SALON.Count == 1 && Brivenex.City.Design.Design.Instance == null, 6000, "the salon built");
        Time.timeScale = 1;
        House Salon = Structures.List_SALON[0];
        // The house is set 14 units back along z, so its strips and walk stay apart from the salon
        // built at the spawn.
        var Resident = BuildHouse(Spawn - new Vector3(0, 0, 14), out _).Residents[0];
        WeatherSystem Clock = CityControl.Instance.WeatherSystem;
        int Hair = Resident.CharacterSheet.Head;
        // The loop keeps sending the resident to the salon until its head differs from the
        // starting one. The assert inside stops it after four visits.
        for (int Visit = 0; Resident.CharacterSheet.Head == Hair; Visit++)
        {
            Assert.True(Visit < 4, "four salon visits, the same hair");
            // The lambda sets the hour back to 10 on every step, so the clock stays in the day for
            // the whole wait. Otherwise the resident might never go out.
            StepUntil(() => { Clock.HourCounter = 10; return Salon.Visitors.Contains(Resident); }, 18000, "the resident goes into the salon");
            // While it is inside the salon, the resident has no pedestrian.
            Assert.True(Resident.Pedestrian == null);
            // Setting hour 14 moves the clock past the visit, so the resident leaves.
            Clock.HourCounter = 14;
            StepUntil(() => !Salon.Visitors.Contains(Resident), 120, "out of the salon");
        }
        // Once it is out with new hair, the resident walks again as a pedestrian.
        Assert.NotNull(Resident.Pedestrian);
    }

    [Fact]
    public void DemolishingTheHouseEvictsItsResidents()
    {
        House Home = BuildHouse(NewGame().transform.position, out _);
        var Resident = Home.Residents[0];
        CityControl.Instance.WeatherSystem.HourCounter = 10;
        StepUntil(() => Resident.IsActive, 60, "the resident leaves home");
        Pedestrian Walker = Resident.Pedestrian;
        // While out, the walker is parented under the pedestrian container.
        Assert.Same(CityControl.Instance.PedestrianControl.PedestrianContainer, Walker.transform.parent);
        // Demolishing the house must destroy the walker and clear IsHome, and leave the house list
        // empty.
        ConstructionTests.DemolishWithHammer(Home.Structure);
        StepUntil(() => Walker == null, 120, "the walker evicted");
        Assert.False(Resident.IsHome);
        Assert.Empty(CityControl.Instance.StructureControl.List_HOUSE);
        // After 120 more seconds no Pedestrian exists anywhere, so nothing spawns again for the
        // evicted resident.
        Run("wait 120");
        Assert.Empty(Object.FindObjectsOfType<Pedestrian>());
    }

    [Fact]
    public void AfterAQuickLoadTrafficAndCitizensGoOnWithOneSpawnLoop()
    {
        Vector3 Spawn = NewGame().transform.position;
        House Home = BuildHouse(Spawn, out _);
        Vector3[] Strip = BuildJunction(Spawn);
        // Placing one light at socket 2 lets the single-light check after the load confirm the
        // light came back once.
        DecorateTests.PlaceLight(((Intersection)Road.Instance.get_Piece(Strip[4]).TrafficPiece).Sockets[2]);
        CityControl.Instance.WeatherSystem.HourCounter = 10;
        StepUntil(() => Home.Residents[0].IsActive, 60, "the resident leaves home");
        StepUntil(() => CityControl.Instance.Traffic.Vehicles.Count > 0, 900, "traffic");
        Run("QuickSave");
        StepUntil(() => System.IO.File.Exists("GameData/SaveData/QuickSave/GameData.dat"), 60, "quick saved");
        Run("wait 2", "QuickLoad");
        // Waiting first for deserializing to start keeps the next wait from passing at once,
        // before the load has begun.
        StepUntil(() => LevelSerializer.IsDeserializing, 300, "loading");
        StepUntil(() => !LevelSerializer.IsDeserializing && Brivenex.GameManager.Instance.SaveLock == 0, 900, "load finished");

        Traffic Traffic = CityControl.Instance.Traffic;
        // After the load, capacity must be back at the 2 it had before the save.
        Assert.Equal(2, Traffic.Capacity);
        var Junction = Assert.IsType<Intersection>(Road.Instance.get_Piece(Strip[4]).TrafficPiece);
        Director Light = Assert.Single(Junction.Lights);
        TrafficLightStatus Before = Light.Status;
        StepUntil(() => Light.Status != Before, 600, "the lights change");
        // One loop spawns a vehicle and waits two seconds before the next.
        StepUntil(() => Traffic.Vehicles.Count > 0, 900, "a vehicle");
        int Frames = 0;
        StepUntil(() => { Frames++; return Traffic.Vehicles.Count == 2; }, 900, "a second vehicle");
        // The loop adds a second vehicle only after its two-second wait. If two loops were running
        // after the load, the second vehicle would come in fewer frames, so a low frame count is a
        // failure.
        Assert.True(Frames >= 110, "second vehicle after " + Frames + " frames");

        // The house is fetched again from the structure list, so the checks run against what the
        // load left in place.
        Home = CityControl.Instance.StructureControl.List_HOUSE[0];
        var Resident = Home.Residents[0];
        Pedestrian Walker = Resident.Pedestrian;
        Assert.NotNull(Walker);
        Assert.NotNull(Walker.Body);
        // The walker must share its resident's Personality instance, not hold a copy.
        Assert.Same(Resident.Personality, Walker.Personality);
        CityControl.Instance.WeatherSystem.HourCounter = 22;
        StepUntil(() => Walker == null, 1200, "home again");
        Assert.True(Resident.IsHome);
    }

    [Fact]
    public void AfterARestartAndALoadTheResidentsAreBackAndGoOn()
    {
        Vector3 Spawn = NewGame().transform.position;
        House Home = BuildHouse(Spawn, out _);
        BuildJunction(Spawn);
        CityControl.Instance.WeatherSystem.HourCounter = 10;
        StepUntil(() => Home.Residents[0].IsActive, 60, "the resident leaves home");
        StepUntil(() => CityControl.Instance.Traffic.Vehicles.Count > 0, 900, "traffic");
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => System.IO.File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");

        // Resetting the engine host and registering the scenes again starts from the front menu.
        // The save can then be loaded the way a player would load it.
        EngineHost.Reset();
        Scenes.Register();
        Run("wait 2", "click LoadGame", "wait 1", "click LoadSave");
        // The EQUIPMENT interface state marks that the player is in control of the loaded game.
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player in the loaded game");
        Traffic Traffic = CityControl.Instance.Traffic;
        Assert.Equal(2, Traffic.Capacity);
        // One loop spawns a vehicle and waits two seconds before the next.
        StepUntil(() => Traffic.Vehicles.Count > 0, 900, "a vehicle");
        int Frames = 0;
        StepUntil(() => { Frames++; return Traffic.Vehicles.Count == 2; }, 900, "a second vehicle");
        Assert.True(Frames >= 110, "second vehicle after " + Frames + " frames");

        Home = Assert.Single(CityControl.Instance.StructureControl.List_HOUSE);
        var Resident = Assert.Single(Home.Residents);
        // A population of 1 together with a single house and a single resident means the load did
        // not create the resident twice.
        Assert.Equal(1, CityControl.Instance.StructureControl.stats_Population);
        // The walker is restored out of doors, once, with its body and its resident's mind.
        Pedestrian Walker = Assert.Single(Object.FindObjectsOfType<Pedestrian>());
        Assert.Same(Walker, Resident.Pedestrian);
        Assert.Same(CityControl.Instance.PedestrianControl.PedestrianContainer, Walker.transform.parent);
        Assert.NotNull(Walker.Body);
        Assert.Same(Resident.Personality, Walker.Personality);
        CityControl.Instance.WeatherSystem.HourCounter = 22;
        StepUntil(() => Walker == null, 1200, "home again");
        Assert.True(Resident.IsHome);
        // After going home, the resident leaves again. There must still be exactly one Pedestrian,
        // so going out does not leave an extra one behind.
        CityControl.Instance.WeatherSystem.HourCounter = 10;
        StepUntil(() => Resident.IsActive, 60, "out again");
        Assert.Single(Object.FindObjectsOfType<Pedestrian>());
    }

    [Fact]
    public void UnlockedVehicleTypesSpawnAgainInAGameLoadedFromItsSave()
    {
        // A police station designed with the laser and the design screen and built unlocks police cars.
        ScannerTests.DesignAHouse(true, Brivenex.City.Structure.StructureType.POLICE_STATION);
        Run("click Complete", "wait 2");
        Time.timeScale = 4;
        StepUntil(() => CityControl.Instance.StructureControl.List_POLICE_STATION.Count == 1, 6000, "the police station built");
        Time.timeScale = 1;
        // Before saving, police cars must already be spawnable. The checks after the load then
        // show that the unlock was saved with the game.
        Assert.Contains(CityControl.Instance.Traffic.Spawnable, V => V.VehicleType == VehicleType.POLICE);
        Run("Menu", "wait 1", "click SaveMenu", "click NewSave");
        StepUntil(() => System.IO.File.Exists("GameData/SaveData/NewTown/GameData.dat"), 60, "saved");
        // This test loads through the in-game load menu, without resetting the engine.
        Run("wait 2", "click LoadMenu", "click LoadSave", "wait 2");
        StepUntil(() => UserInterface.Instance.InterfaceState == InterfaceState.EQUIPMENT, 1800, "player back after the load");
        Traffic Traffic = CityControl.Instance.Traffic;
        // Both the vehicle type list and the spawnable entries must contain police after the load.
        Assert.Contains(VehicleType.POLICE, Traffic.VehicleTypes);
        Assert.Contains(Traffic.Spawnable, V => V.VehicleType == VehicleType.POLICE);
    }

    [Fact]
    public void CrosswalkIsOccupiedWhileSomeoneIsOnIt()
    {
        Vector3 Spawn = NewGame().transform.position;
        RoadPiece Middle = DecorateTests.PlaceCrosswalk();
        Vector3 At = Middle.Center;
        // The walker is a resident of a house down the way.
        House Home = BuildHouse(Spawn - new Vector3(0, 0, 14), out _);
        // The crosswalk is found as a child of the middle piece's traffic piece.
        Crosswalk Crossing = Middle.TrafficPiece.GetComponentInChildren<Crosswalk>();
        Assert.Equal(Brivenex.City.Traffic.RoadType.NORMAL, Middle.TrafficPiece.RoadType);
        // A crosswalk piece stays a normal road piece, and its right lane still links to the piece
        // 2 units further along z.
        Assert.Same(Road.Instance.get_Piece(At + new Vector3(0, 0, 2)).TrafficPiece.RightNodes[0], Middle.TrafficPiece.RightNodes[0].Local);
        Assert.Equal(2, Crossing.gameObject.layer);

        CityControl.Instance.WeatherSystem.HourCounter = 10;
        StepUntil(() => Home.Residents[0].IsActive, 60, "the resident leaves home");
        Pedestrian Walker = Home.Residents[0].Pedestrian;
        // The walker is teleported onto the crossing, 3 units across from its centre, which should
        // switch the crossing's layer from 2 to 14.
        Walker.transform.position = At + new Vector3(3, 0.5f, 0);
        Run("wait 2");
        Assert.Equal(14, Crossing.gameObject.layer);
        // Moving the walker 6 units along z takes it off the crossing. The layer should go back to
        // 2 and the counter to 0, so entering and leaving are counted in pairs.
        Walker.transform.position = At + new Vector3(3, 0.5f, 6);
        Run("wait 2");
        Assert.Equal(2, Crossing.gameObject.layer);
        Assert.Equal(0, Crossing.Counter);
    }

    [Fact]
    public void BuiltTurnLeadsTheLanesRoundTheCorner()
    {
        NewGame();
        // A 7 by 2 corner gives a plain turn at Strip[4] instead of a three-way junction.
        Vector3[] Strip = RoadTests.LayCorner(7, 2);
        Piece Turn = Road.Instance.get_Piece(Strip[4]).TrafficPiece;
        Assert.Equal(Brivenex.City.Traffic.RoadType.TURN, Turn.RoadType);
        Assert.Equal(3, Turn.IntersectionType);
        Piece Behind = Road.Instance.get_Piece(Strip[1]).TrafficPiece;
        Piece After = Road.Instance.get_Piece(Strip[4] + new Vector3(6, 0, 0)).TrafficPiece;
        // Up the strip, round to the right and along the side road; and back.
        Assert.Same(Turn.RightNodes[0], Behind.RightNodes[0].Local);
        Assert.Same(Turn.RightNodes[1], Turn.RightNodes[0].Local);
        Assert.Same(After.RightNodes[0], Turn.RightNodes[1].Local);
        Assert.Same(Turn.LeftNodes[0], After.LeftNodes[0].Local);
        Assert.Same(Behind.LeftNodes[0], Turn.LeftNodes[1].Local);
        Vector3 Center = Strip[4];
        // These checks pin each node to a quadrant around the turn's centre. Both right nodes lie
        // at greater x and lower z. The left lane enters at greater x and greater z and leaves at
        // lower x and lower z.
        Assert.True(Turn.RightNodes[0].transform.position.z < Center.z && Turn.RightNodes[0].transform.position.x > Center.x);
        Assert.True(Turn.RightNodes[1].transform.position.x > Center.x && Turn.RightNodes[1].transform.position.z < Center.z);
        Assert.True(Turn.LeftNodes[0].transform.position.x > Center.x && Turn.LeftNodes[0].transform.position.z > Center.z);
        Assert.True(Turn.LeftNodes[1].transform.position.z < Center.z && Turn.LeftNodes[1].transform.position.x < Center.x);
    }
}
