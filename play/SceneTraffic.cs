using Brivenex.City;
using Brivenex.Pedestrian;
using UnityEngine;
using Traffic = Brivenex.City.Traffic.Traffic;

/// <summary>
/// The city's traffic and pedestrian containers, under the city so that citizens out of their
/// homes are saved with it: vehicles and traffic pieces, pedestrian nodes and pedestrians.
/// </summary>
public static class SceneTraffic
{
    public static void Build(GameObject City)
    {
        Traffic Traffic = City.AddComponent<Traffic>();
        Traffic.VehicleContainer = Child("Vehicles", City);
        Traffic.PieceContainer = Child("TrafficPieces", City);
        PedestrianControl Pedestrians = City.GetComponent<CityControl>().PedestrianControl;
        Pedestrians.NodeContainer = Child("PedestrianNodes", City);
        Pedestrians.PedestrianContainer = Child("Pedestrians", City);
    }

    static Transform Child(string Name, GameObject Parent)
    {
        GameObject Go = new GameObject(Name);
        Go.transform.SetParent(Parent.transform, false);
        return Go.transform;
    }
}
