/*
 * Runs city traffic. CreatePiece builds a traffic piece for each road piece and may attach a
 * Spawner to it. The TrafficControl coroutine keeps asking random spawners to spawn until Vehicles
 * reaches Capacity. SpawnVehicle instantiates a random prefab from Spawnable, which AddToSpawnList
 * fills per VehicleType from Resources, and registers it under a random key that no other vehicle
 * in Vehicles holds. When the last spawner is destroyed, a new one is placed on the first suitable
 * straight piece. After a level load, OnDeserialized rebuilds Spawnable from VehicleTypes and
 * starts the loop in place of Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brivenex.City.Infrastructure.Road;

namespace Brivenex.City.Traffic
{
    public class Traffic : MonoBehaviour
    {
        [SerializeField] public Transform VehicleContainer;
        [SerializeField] public Transform PieceContainer;
        [SerializeField] public int Capacity;
        [SerializeField, Range(0, 5)] public float SpeedVariation;
        [SerializeField, Range(0, 0.4f)] public float LanePositionVariation;
        [SerializeField] public List<VehicleType> VehicleTypes = new List<VehicleType>();
        /// <summary>
        /// Prefabs to pick from at spawn time; only AddToSpawnList adds to this list.
        /// </summary>
        [DoNotSerialize] public List<Vehicle> Spawnable = new List<Vehicle>();
        [DoNotSerialize] public List<Vehicle> Vehicles = new List<Vehicle>();
        [DoNotSerialize] public List<Spawner> Spawners = new List<Spawner>();
        [SerializeField] public int SpeedLimit = 5;

        #region Traffic

        void Start()
        {
            // During a load OnDeserialized does the setup, using the saved VehicleTypes rather
            // than only REGULAR.
            if (LevelSerializer.IsDeserializing)
            {
                return;
            }

            Initialize();
        }

        private void Initialize()
        {
            AddToSpawnList(VehicleType.REGULAR);

            StartCoroutine(TrafficControl());
        }

        void OnDeserialized()
        {
            // Only the list is emptied; no vehicle objects are touched here.
            this.Vehicles.Clear();

            // Each type is already in VehicleTypes, so AddToSpawnList never adds to the list being
            // enumerated.
            foreach (VehicleType type in VehicleTypes)
            {
                AddToSpawnList(type);
            }

            // One loop, whether or not Start already ran one.
            StopAllCoroutines();
            StartCoroutine(TrafficControl());
        }

        #region Pieces

        public Piece CreatePiece(Infrastructure.Road.Piece piece, byte unitRotation)
        {
            GameObject trafficPiece = null;

            Piece trafficItem = null;

            switch (piece.RoadType)
            {
                case Infrastructure.Road.RoadType.STRAIGHT:

                    // unitRotation counts quarter turns about Y, so a value of 3 gives 270
                    // degrees.
                    trafficPiece = Instantiate(Resources.Load("Infrastructure/Traffic/Pieces/TrafficPiece_Normal")) as GameObject;
                    if (trafficPiece != null)
                    {
                        trafficPiece.transform.rotation = Quaternion.Euler(new Vector3(0, unitRotation * 90, 0));
                    }

                    break;
                case Infrastructure.Road.RoadType.CROSSWALK:
                    trafficPiece = Instantiate(Resources.Load("Infrastructure/Traffic/Pieces/TrafficPiece_Crosswalk")) as GameObject;
                    if (trafficPiece != null)
                    {
                        trafficPiece.transform.rotation = Quaternion.Euler(new Vector3(0, unitRotation * 90, 0));
                    }
                    break;
                case Infrastructure.Road.RoadType.TURN:
                    trafficPiece = Instantiate(Resources.Load("Infrastructure/Traffic/Pieces/TrafficPiece_Turn")) as GameObject;
                    if (trafficPiece != null)
                    {
                        trafficPiece.transform.rotation = Quaternion.Euler(new Vector3(0, unitRotation * 90, 0));
                    }
                    break;
                // Three-way and four-way pieces keep the prefab's own rotation.
                case Infrastructure.Road.RoadType.THREEWAY:
                    trafficPiece = Instantiate(Resources.Load("Infrastructure/Traffic/Pieces/TrafficPiece_Threeway")) as GameObject;
                    break;
                case Infrastructure.Road.RoadType.FOURWAY:
                    trafficPiece = Instantiate(Resources.Load("Infrastructure/Traffic/Pieces/TrafficPiece_Fourway")) as GameObject;
                    break;
                // Any other road type creates no object, and the method returns null.
                default:
                    break;
            }

            if (trafficPiece != null)
            {
                // trafficItem stays null if the prefab has no Piece component, and the setup below
                // is then skipped.
                trafficItem = trafficPiece.GetComponent(typeof(Piece)) as Piece;
                trafficPiece.transform.position = piece.Center;
                trafficPiece.transform.parent = PieceContainer;
            }

            if (trafficItem != null)
            {
                // The piece gets the section and piece keys of its road piece before a spawner may
                // be attached.
                trafficItem.Initialize(piece.SectionKey, piece.Key);
                CreateSpawner(trafficItem);
                trafficItem.UpdateTraffic();
            }

            return trafficItem;
        }

        public void UpdateCapacity()
        {
            // Allows one vehicle per ten of Road.Instance.Count, floored and capped at 100: a
            // count of 237 gives 23, and 1500 gives 100.
            Capacity = Mathf.Clamp(Mathf.FloorToInt(Road.Instance.Count / (float)10), 0, 100) ;
        }

        #region Spawner

        private void CreateSpawner(Piece piece)
        {
            // Only pieces whose RoadType is NORMAL get spawners.
            if (piece.RoadType != RoadType.NORMAL)
            {
                return;
            }

            // The first spawner is always made. After that each piece has a 1 in 15 chance,
            // because the int overload of Random.Range excludes the upper bound.
            if (Spawners.Count < 1 || Random.Range(0, 15) == 0)
            {
                GameObject traffic_Spawner = Instantiate(Resources.Load("Infrastructure/Traffic/Pieces/TrafficSpawner", typeof(GameObject)) as GameObject);
                traffic_Spawner.name = "TrafficSpawner";
                Spawner spawner = traffic_Spawner.GetComponent(typeof(Spawner)) as Spawner;

                // Picks the first left or the first right node with equal odds, so the spawner
                // feeds one direction of the road.
                if (Random.Range(0, 2) == 0)
                {
                    spawner.Node = piece.LeftNodes[0];
                    spawner.transform.parent = piece.LeftNodes[0].transform;
                }
                else
                {
                    spawner.Node = piece.RightNodes[0];
                    spawner.transform.parent = piece.RightNodes[0].transform;
                }

                // Zeroed local position and rotation put the spawner on the node, facing the same
                // way.
                spawner.transform.localPosition = Vector3.zero;
                spawner.transform.localEulerAngles = Vector3.zero;
                
                Spawners.Add(spawner);
            }
        }

        public void UnregisterSpawner(Spawner spawner)
        {
            // The last spawner is not simply removed. The list is emptied and a replacement is
            // sought, so traffic keeps a source while a suitable piece exists.
            if(Spawners.Count == 1)
            {
                Spawners.Clear();
                CreateSpawner();
            }
            else
            {
                Spawners.Remove(spawner);
            }
        }

        private IEnumerator TrafficControl()
        {
            while (true)
            {
                yield return new WaitForSeconds(5f);

                while (Vehicles.Count < Capacity && Spawners.Count > 0)
                {
                    // A new random spawner is picked after every failed try, one second apart. The
                    // count check keeps the loop from indexing an emptied list, since
                    // Random.Range(0, 0) returns 0.
                    while (Spawners[Random.Range(0, Spawners.Count)].Spawn() == false)
                    {
                        yield return new WaitForSeconds(1f);

                        if(Spawners.Count <= 0)
                        {
                            break;
                        }
                    }
                    // Spawn also reports success when SpawnVehicle found Spawnable empty and only
                    // reloaded it, so not every pass adds a vehicle.
                    yield return new WaitForSeconds(2f);
                }
            }
        }

        private void CreateSpawner()
        {
            // Takes only the first constructed straight piece with a traffic piece, in a section
            // that is not an intersection. If none exists, no spawner is made.
            for(int i = 0; i < Road.Instance.SectionData.Count; i++)
            {
                if(Road.Instance.SectionData[i].Intersection == true)
                {
                    continue;
                }

                for (int j = 0; j < Road.Instance.SectionData[i].Pieces.Count; j++)
                {
                    if (Road.Instance.SectionData[i].Pieces[j].RoadType == Infrastructure.Road.RoadType.STRAIGHT && 
                        Road.Instance.SectionData[i].Pieces[j].Constructed == true && 
                        Road.Instance.SectionData[i].Pieces[j].TrafficPiece != null)
                    {
                        CreateSpawner(Road.Instance.SectionData[i].Pieces[j].TrafficPiece);
                        return;
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Vehicles

        public void RegisterVehicle(Vehicle vehicle)
        {
            vehicle.transform.parent = VehicleContainer;

            int key = GetKey();
            vehicle.Key = key;
            // The key is appended to the name, so a prefab named Bus with key 42 becomes
            // "Bus-(42)".
            vehicle.gameObject.name = "" + vehicle.gameObject.name + "-(" + key + ")";

            this.Vehicles.Add(vehicle);
        }

        public void UnregisterVehicle(Vehicle vehicle)
        {
            // With one vehicle left, the list is emptied whichever vehicle is passed.
            if(this.Vehicles.Count == 1)
            {
                this.Vehicles.Clear();
            }
            else
            {
                this.Vehicles.Remove(vehicle);
            }
        }

        public int GetKey()
        {
            // The int overload never returns int.MaxValue. Draws repeat until no registered
            // vehicle holds the key.
            int key = Random.Range(int.MinValue, int.MaxValue);

            while (Contains(key))
            {
                key = Random.Range(int.MinValue, int.MaxValue);
            }

            return key;
        }

        public bool Contains(int key)
        {
            // A linear scan, so each GetKey draw costs time in proportion to the number of
            // vehicles.
            for (int i = this.Vehicles.Count - 1; i >= 0; i--)
            {
                if (this.Vehicles[i].Key == key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each vehicle type is loaded at most once: a type with vehicles in Spawnable is skipped.
        /// A type is recorded in VehicleTypes even when its Resources folder holds no prefabs.
        /// </summary>
        public void AddToSpawnList(VehicleType type)
        {
            if (Contains(type) == false)
            {
                if (VehicleTypes.Contains(type) == false)
                {
                    VehicleTypes.Add(type);
                }

                switch (type)
                {
                    case VehicleType.REGULAR:

                        // An empty folder adds nothing, so Contains(type) stays false and a later
                        // call loads the folder again.
                        Vehicle[] v_Regular = Resources.LoadAll<Vehicle>("Infrastructure/Traffic/Vehicles/Regular");

                        if(v_Regular.Length > 0)
                        {
                            this.Spawnable.AddRange(v_Regular);
                        }
                        break;
                    case VehicleType.POLICE:

                        Vehicle[] v_Police = Resources.LoadAll<Vehicle>("Infrastructure/Traffic/Vehicles/Police");
                        
                        if (v_Police.Length > 0)
                        {
                            this.Spawnable.AddRange(v_Police);
                        }
                        break;
                    case VehicleType.FIRETRUCK:
                        Vehicle[] v_Fire = Resources.LoadAll<Vehicle>("Infrastructure/Traffic/Vehicles/Fire");
                        
                        if (v_Fire.Length > 0)
                        {
                            this.Spawnable.AddRange(v_Fire);
                        }
                        break;
                    case VehicleType.AMBULANCE:
                        Vehicle[] v_Ambulance = Resources.LoadAll<Vehicle>("Infrastructure/Traffic/Vehicles/Hospital");
                        
                        if (v_Ambulance.Length > 0)
                        {
                            this.Spawnable.AddRange(v_Ambulance);
                        }
                        break;
                    case VehicleType.MAIL:
                        Vehicle[] v_Mail = Resources.LoadAll<Vehicle>("Infrastructure/Traffic/Vehicles/Mail");
                        
                        if (v_Mail.Length > 0)
                        {
                            this.Spawnable.AddRange(v_Mail);
                        }
                        break;
                    case VehicleType.GARBAGE:
                        Vehicle[] v_Garbage = Resources.LoadAll<Vehicle>("Infrastructure/Traffic/Vehicles/Garbage");
                        
                        if (v_Garbage.Length > 0)
                        {
                            this.Spawnable.AddRange(v_Garbage);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// A type counts as loaded when any prefab in Spawnable carries it.
        /// </summary>
        private bool Contains(VehicleType type)
        {
            for (int i = 0; i < Spawnable.Count; i++)
            {
                if (Spawnable[i].VehicleType == type)
                {
                    return true;
                }
            }

            return false;
        }

        public void SpawnVehicle(Node node)
        {
            if (Spawnable.Count > 0)
            {
                int index = Random.Range(0, Spawnable.Count);
                Vehicle vehicle = Instantiate(Spawnable[index], node.transform.position, node.transform.rotation);
                // Resetting the name drops the "(Clone)" suffix that Instantiate adds, before
                // RegisterVehicle appends the key.
                vehicle.gameObject.name = Spawnable[index].name;

                // The vehicle starts out heading to the spawner's node.
                vehicle.NextNode = node;

                RegisterVehicle(vehicle);
            }
            else
            {
                // No vehicle is created this time; the regular prefabs are loaded for the next
                // call.
                AddToSpawnList(VehicleType.REGULAR);
            }
        }

        #endregion

        #endregion
    }
}
