/*
 * Scene-wide singleton that holds the terrain system's components and prepares a new world.
 * Initialize writes the seed and densities into TerrainManager.Informations and
 * DataManager.GameData. It then applies the densities to the object and grass processors and only
 * after that enables TerrainManager. SetNetwork creates a network modification interface and
 * copies its settings from the scene's LocalTerrainObjectServerScript.
 */
using Brivenex.Data;
using Brivenex.Networking;
using UnityEngine;

namespace Brivenex.TerrainEngineExpanded {
    public class Manager : MonoBehaviour
    {
        [SerializeField]
        public TerrainManager TerrainManager;

        [SerializeField]
        public MarchingPalette Palette;

        [SerializeField]
        public AdvancedHeightMap AdvancedHeightMap;

        [SerializeField]
        public GameObjectProcessor GameObjectProcessor;

        [SerializeField]
        public AdvancedGrass AdvancedGrassProcessor;

        [SerializeField]
        public HandPlacedProcessor HandPlacedProcessor;

        [SerializeField]
        public Transform PlacedItemContainer;

        public static Manager Instance
        {
            get; private set;
        }

        /// <summary>
        /// The first Manager to wake becomes Instance. Any later one destroys its whole GameObject,
        /// which removes other components on that object too.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (this != Instance)
            {
                Destroy(gameObject);
            }
        }

        public void Initialize(int seed, float objectDensity, float grassDensity)
        {
            TerrainManager.Informations.Init();

            // The seed and densities are stored as strings through concatenation with an empty
            // string.
            TerrainManager.Informations.Seed = "" + seed;
            TerrainManager.Informations.Name = DataManager.GameData.ProfileName;
            TerrainManager.Informations.FolderName = DataManager.GameDataDirectory + "/" + DataManager.ActiveDirectory;

            DataManager.GameData.Seed = "" + seed;
            DataManager.GameData.ObjectDensity = "" + objectDensity;
            DataManager.GameData.GrassDensity = "" + grassDensity;

            SetDensity(objectDensity, grassDensity);

            // TerrainManager is enabled last, so it starts only after the seed, folder and
            // densities are in place.
            TerrainManager.enabled = true;
        }

        public void SetDensity(float objectDensity, float grassDensity) {

            // Inputs are taken as fractions from 0 to 1. For example, 0.5 gives an object density
            // of 10 and a grass density of 50. Values above 1 clamp to 20 and 100, and negative
            // values clamp to 0.
            objectDensity = Mathf.Clamp(objectDensity * 20f, 0f, 20f);
            grassDensity = Mathf.Clamp(grassDensity * 100, 0f, 100f);

            this.GameObjectProcessor.Density.x = objectDensity;
            this.AdvancedGrassProcessor.Density.x = grassDensity;

        }

        public void SetNetwork()
        {
            Debug.Log("<color=red>SetNetwork</color>");
            NetworkTerrainModificationInterface Network;

            LocalTerrainObjectServerScript script = FindObjectOfType<LocalTerrainObjectServerScript>();
            if (script == null)
            {
                Debug.LogError("No Player. Please add LocalTerrainObjectServerScript and link your player object");
                return;
            }

            // The interface is placed on a new empty GameObject and is not kept in a field. It
            // takes the transform and fixed positions from the first
            // LocalTerrainObjectServerScript found in the scene.
            Network = new GameObject().AddComponent<NetworkTerrainModificationInterface>();
            Network.CTransform = script.CTransform;
            Network.FixedPositions = script.FixedPositions;
        }
    }
}
