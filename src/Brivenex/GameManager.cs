using Brivenex.Effects;
using Brivenex.TerrainEngineExpanded;
using UnityEngine;
using Brivenex.UserInterface;
using Brivenex.Data;
using System.Collections;
using Brivenex.Input;
using Brivenex.City.Jobs;

namespace Brivenex {
    /// <summary>
    /// Unity adds a Spawner to this object if it lacks one.
    /// </summary>
    [RequireComponent(typeof(Spawner))]
    public class GameManager : MonoBehaviour
    {
        // Store information in this script.
        [SerializeField]
        public StoreInformation Storage;
        // Scene Loader
        [SerializeField]
        public SceneLoad SceneLoad;

        /// <summary>
        /// Nesting count of save blocks. Every BlockSave needs a matching AllowSave, and saving is
        /// refused while the count is above zero.
        /// </summary>
        [DoNotSerialize]
        public int SaveLock;
        // Quick Saving check.
        [DoNotSerialize]
        private bool QuickSaving;
        // Saving check.
        [DoNotSerialize]
        private bool Saving;

        // Spawner control
        [SerializeField]
        public Spawner Spawner;

        // Singleton instance of self
        public static GameManager Instance { get; private set; }


        private void Awake() {
            // If singleton is not already set
            if (Instance == null) {
                // Set self as singleton
                Instance = this;
            }
            else if (this != Instance) {
                // Destroy self; singleton already exists.
                Destroy(gameObject);
            }
        }

        // Start is called before the first frame update
        private void Start() {
            // Kick off initialization
            Initialize();
        }

        // Initializes game, either creating new world from settings, or loading world state from save.
        public void Initialize() {
            // A new game opens terrain settings. Otherwise the stored strings are parsed, where a
            // bad value throws and float.Parse follows the current culture's decimal separator.
            if (DataManager.GameData.NewGame) {
                UserInterface.UserInterface.Instance.SetState(InterfaceState.TERRAIN_SETTINGS, true);
            }
            else {
                int _seed = int.Parse(DataManager.GameData.Seed);
                float _obj = float.Parse(DataManager.GameData.ObjectDensity);
                float _grass = float.Parse(DataManager.GameData.GrassDensity);
                UserInterface.UserInterface.Instance.SetState(InterfaceState.LOADING_SCREEN, true);
                Manager.Instance.Initialize(_seed, _obj, _grass);
            }
        }

        private void OnEnable() {
            SystemInput.OnQuickSave += QuickSave;
            // Quick load goes to the parameterless Load, so it reloads the active directory.
            SystemInput.OnQuickLoad += Load;
        }

        private void OnDisable() {
            SystemInput.OnQuickSave -= QuickSave;
            SystemInput.OnQuickLoad -= Load;
        }

        public bool CanSave() {
            if (SaveLock > 0) {
                return false;
            }

            // Cannot save if paused in a mode that doesn't allow saving.
            if (UserInterface.UserInterface.Instance.InterfaceState == InterfaceState.PAUSE_MENU && UserInterface.UserInterface.Instance.PreviousInterfaceState == InterfaceState.DESIGN) {
                return false;
            }
            if (UserInterface.UserInterface.Instance.InterfaceState == InterfaceState.DESIGN) {
                return false;
            }
            if (UserInterface.UserInterface.Instance.InterfaceState == InterfaceState.BLUEPRINTS) {
                return false;
            }
            if (UserInterface.UserInterface.Instance.InterfaceState == InterfaceState.BLUEPRINTS_SAVE) {
                return false;
            }
            return true;
        }

        public void AllowSave() {
            Debug.Log($"<color=lime><b>AllowSave</b></color>: {SaveLock} -> {SaveLock - 1}");
            SaveLock--;
        }

        public void BlockSave() {
            Debug.Log($"<color=red><b>BlockSave</b></color>: {SaveLock} -> {SaveLock + 1}");
            SaveLock++;
        }


        public void QuickSave() {
            Debug.Log("<color=orange>QuickSave</color>");
            // The flags stop a second save from starting while one is already in progress.
            if (!QuickSaving && !Saving && CanSave()) {
                StartCoroutine(DoQuickSave());
            }
        }
        private IEnumerator DoQuickSave() {
            QuickSaving = true;

            // Waits up to 2 seconds of game time for the locks to clear and input to be allowed.
            // Otherwise it gives up without saving.
            float timer = Time.time + 2.0f;
            while (SaveLock > 0 || (!InputControl.Instance.AllowInput || !UIManager.instance.AllowInput())) {
                if (timer < Time.time) {
                    Debug.Log("QuickSave.<color=red>Break</color>");
                    QuickSaving = false;
                    yield break;
                }
                yield return null;
            }

            // Check game folder is present
            string path = System.IO.Directory.GetCurrentDirectory() + "/" + DataManager.GameDataDirectory;
            DataManager.CheckFolders(path);
            // Check save sub-folder is present
            path += "/" + DataManager.SaveDataDirectory;
            DataManager.CheckFolders(path);

            // Check if save is in quick sub-folder
            path += "/QuickSave";
            // When CheckFolders accepts "QuickSave" it is used. Otherwise "QuickSave 1",
            // "QuickSave 2" and so on are tried until one is accepted, with no upper limit.
            if (DataManager.CheckFolders(path)) {
                // Run game save function
                Save(path, true);
            }
            else {
                // Find an empty save directory
                int index = 1;
                while (!DataManager.CheckFolders(path + " " + index)) {
                    index++;
                }
                Save(path + " " + index, true);
            }

            // StartCoroutine ran DoSave up to its first yield, so Saving is already true here and
            // still blocks overlapping saves.
            QuickSaving = false;
        }


        // Start Save sequence
        public void Save(string path, bool quickSave) {
            Debug.Log("<color=orange>Save</color>");
            StartCoroutine(DoSave(path, quickSave));
        }
        private IEnumerator DoSave(string path, bool quickSave) {
            Saving = true;

            // Spawn a save overlay
            Instantiate(Resources.Load(@"Interface/SaveOverlay"), Vector3.zero, Quaternion.identity);

            // Pause the game
            yield return null;
            // The first yield gives the overlay a frame to appear before input is disabled and
            // time is frozen.
            InputControl.Instance.AllowInput = false;
            Time.timeScale = 0;

            // Unload unused resources
            AsyncOperation op = Resources.UnloadUnusedAssets();
            // The unload finishes before GC.Collect and the write.
            while (!op.isDone) {
                yield return null;
            }

            // Clean up
            System.GC.Collect();

            // Save the world!
            SaveGame(path, quickSave);
        }

        // Get all storage data from game, and save to file.
        private void SaveGame(string path, bool quickSave) {
            // Notify other game systems to perform any last actions before saving.
            TerrainManager.Instance.Server.SaveAll();

            // Store scene into file for later loading
            if (Storage == null) {
                // Attempt to locate for automatic correction
                Storage = gameObject.GetComponent<StoreInformation>();
            }
            // The write runs as a coroutine on this object. Saving is cleared right after it
            // starts, not when it ends.
            StartCoroutine(DataManager.SaveGame(Storage.Id, path, quickSave));

            Saving = false;
        }


        // Load game from last path
        public void Load() {
            Debug.Log("<color=magenta>Load</color>");

            // A new game has no save directory, so only the completion callback runs.
            if (!DataManager.GameData.NewGame) {
                StartCoroutine(DataManager.LoadGame(DataManager.GetPath_ActiveDirectory()));
            }
            else {
                DataManager.CallComplete();
            }
        }
        // Load game from a file
        public void Load(string path) {
            Debug.Log("<color=magenta>Load</color>: " + path);
            StartCoroutine(DataManager.LoadGame(path));
        }


        // Returns to main menu on command
        public void ReturnToMainMenu() {
            SceneLoad.Load();
        }
    }
}
