using System.Collections;
using Brivenex.Environment;
using Brivenex.Items;
using Brivenex.Pedestrian;
using Pathfinding;
using UnityEngine;

namespace Brivenex.City
{
    /// <summary>
    /// The city root. It holds the city's controllers and saved state, runs the clock, and owns
    /// the pathfinder: graph 0 is the layered grid the scanner and entry search reshape, graph 1
    /// the pedestrian node graph. Missing controller components are looked up in the children or
    /// added here.
    /// </summary>
    public class CityControl : MonoBehaviour
    {
        public static CityControl Instance { get; private set; }

        [SerializeField]
        public Structure.StructureControl StructureControl;
        [SerializeField]
        public Construction.Construction Construction;
        [SerializeField]
        public Traffic.Traffic Traffic;

        [SerializeField]
        public Jobs.Jobs Jobs = new Jobs.Jobs();
        [SerializeField]
        public Wallet Wallet = new Wallet();
        [SerializeField]
        public ItemControl ItemControl = new ItemControl();
        [SerializeField]
        public PedestrianControl PedestrianControl = new PedestrianControl();
        [SerializeField]
        public WeatherSystem WeatherSystem = new WeatherSystem();
        [SerializeField]
        public Vehicles Vehicles = new Vehicles();

        [DoNotSerialize]
        public AstarPath AStarPath;

        private bool ScanPending;

        private void Awake()
        {
            Instance = this;

            StructureControl = Part(StructureControl);
            Construction = Part(Construction);
            Traffic = Part(Traffic);

            if (AStarPath == null)
            {
                AStarPath = FindObjectOfType<AstarPath>();
            }
            if (AStarPath == null)
            {
                AStarPath = gameObject.AddComponent<AstarPath>();
            }

            if (AStarPath.data.graphs.Length == 0)
            {
                AStarPath.data.AddGraph(typeof(LayerGridGraph));
                PointGraph nodes = AStarPath.data.AddGraph(typeof(PointGraph)) as PointGraph;
                // Sidewalk tiles are 2 apart, so 3 joins a node to its side and corner neighbours.
                nodes.searchTag = "PedestrianNode";
                nodes.maxDistance = 3f;
                nodes.mask = 1 << 22;
            }
        }

        private void OnDisable()
        {
            ScanPending = false;
        }

        private void Update()
        {
            WeatherSystem.Advance(Time.deltaTime);
        }

        private void OnDeserialized()
        {
            Vehicles.OnDeserialized();
        }

        public LayerGridGraph GetLayerGridGraph()
        {
            return AStarPath != null ? AStarPath.data.layerGridGraph : null;
        }

        /// <summary>
        /// Asks for one rescan of the pathfinding graphs. Requests made before it runs, in the
        /// same frame or while a scan is going, are served by that one scan; it waits a frame so
        /// node objects added or destroyed this frame are in place.
        /// </summary>
        public void BeginScan()
        {
            if (!ScanPending && AStarPath != null && isActiveAndEnabled)
            {
                ScanPending = true;
                StartCoroutine(DoScan());
            }
        }

        private IEnumerator DoScan()
        {
            yield return null;

            while (AStarPath.isScanning)
            {
                yield return null;
            }

            ScanPending = false;
            AStarPath.Scan();
        }

        private T Part<T>(T part) where T : Component
        {
            if (part != null)
            {
                return part;
            }

            T found = GetComponentInChildren<T>(true);
            return found != null ? found : gameObject.AddComponent<T>();
        }
    }
}
