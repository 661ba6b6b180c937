using System.Linq;
using Brivenex.City;
using Brivenex.City.Traffic;
using Brivenex.Data;
using Brivenex.Items;
using UnityEngine;
using Xunit;
using Road = Brivenex.City.Infrastructure.Road.Road;
using RoadPiece = Brivenex.City.Infrastructure.Road.Piece;
using Player = Brivenex.Player.Player;

public class TrafficTests : GameTest
{
    // A strip along +z ahead of the player and a road ending at its middle from +x: a three-way
    // junction. Every piece is built as the build team builds its frame.
    static Vector3[] BuildJunction()
    {
        Vector3 Feet = Player.Instance.transform.position;
        Vector3[] Strip = new Vector3[9];
        for (int i = 0; i < 9; i++)
            Strip[i] = new Vector3(Mathf.Round(Feet.x * 0.5f) * 2, Mathf.Ceil(Feet.y), Mathf.Round(Feet.z * 0.5f) * 2 + 6 + i * 2);
        Road.Instance.Place(Strip, 0);
        Vector3 Side = Strip[4] + new Vector3(6, 0, 0);
        Road.Instance.Place(new[] { Side, Side + new Vector3(2, 0, 0), Side + new Vector3(4, 0, 0) }, 1);
        Run("wait 5");
        foreach (var Section in Road.Instance.SectionData.ToArray())
            foreach (RoadPiece Piece in Section.Pieces.ToArray())
                Section.Construct(Piece);
        // As the build team's Construction.Construct_Piece does after each piece.
        CityControl.Instance.Traffic.UpdateCapacity();
        Run("wait 90");
        return Strip;
    }

    // The decorate tool's commit: the traffic light item set into a free socket of the junction.
    static Director SetLight(Intersection Junction, int Socket)
    {
        GameObject Item = (GameObject)Object.Instantiate(Resources.Load(DataManager.GetData(400001, ItemType.TRAFFIC).Path));
        Director Light = Item.GetComponentInChildren<Director>(true);
        Light.gameObject.SetActive(true);
        Item.transform.SetParent(Junction.Sockets[Socket].transform, false);
        Light.Socket = Junction.Sockets[Socket].transform;
        Junction.Sockets[Socket].SetTrafficLight(Light, 400001);
        return Light;
    }

    [Fact]
    public void BuiltJunctionGetsLanesAndLightsAndVehiclesDriveThem()
    {
        NewGame();
        Vector3[] Strip = BuildJunction();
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
        Assert.Contains(Junction.RightNodes[4], Behind.RightNodes[0].LaneChange);
        Assert.Same(Ahead.RightNodes[0], Behind.RightNodes[0].Other);
        Assert.Same(Side.RightNodes[0], Junction.RightNodes[5].Local);
        Assert.Same(Junction.RightNodes[5], Junction.RightNodes[4].Local);
        Assert.Equal(2, Traffic.Capacity);

        Director Light = SetLight(Junction, 2);
        SetLight(Junction, 0);
        Run("wait 1");
        Assert.False(Junction.Sockets[2].Enabled);
        Assert.Equal(2, Middle.TrafficDirectorData.Count);
        Assert.Null(Junction.transform.Find("TrafficCollider"));
        Assert.Equal(TrafficLightStatus.GREEN, Junction.Lights[Junction.LightIndex].Status);
        TrafficLightStatus Before = Light.Status;
        StepUntil(() => Light.Status != Before, 600, "the lights change");

        StepUntil(() => Traffic.Vehicles.Count == Traffic.Capacity, 1500, "vehicles spawned up to capacity");
        Vehicle Car = Traffic.Vehicles[0];
        Vector3 Start = Car.transform.position;
        StepUntil(() => Car == null || Vector3.Distance(Car.transform.position, Start) > 4, 600, "a vehicle drives");
        Assert.NotNull(Car);
        // Round the dead ends and through the junction, past its lights.
        var Lanes = Junction.LeftNodes.Concat(Junction.RightNodes).ToList();
        StepUntil(() => Traffic.Vehicles.Any(V => Lanes.Contains(V.NextNode)), 3600, "a vehicle takes the junction's lanes");
    }
}
