// Stand-in for UnityEngine.SceneManagement (engine not on this machine): scenes are the builders the host registered.

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        internal static Scene s_Active = new Scene(null, -1);

        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => EngineHost.s_Scenes.Count;
        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, mode, null);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), mode, null);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, mode, new AsyncOperation());
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), mode, new AsyncOperation());

        static int IndexOf(string name) => EngineHost.s_Scenes.FindIndex(s => s.name == name || s.name.EndsWith("/" + name));

        static AsyncOperation Queue(int index, LoadSceneMode mode, AsyncOperation op)
        {
            if (index < 0 || index >= EngineHost.s_Scenes.Count)
            {
                // An unknown name arrives as index -1, so the message shows -1 where Unity names
                // the scene.
                Debug.LogError("Scene " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            EngineHost.s_PendingScene = (index, mode, op);
            return op;
        }

        internal static void OnLoaded(LoadSceneMode mode) => sceneLoaded?.Invoke(s_Active, mode);

        internal static void Clear()
        {
            s_Active = new Scene(null, -1);
            sceneLoaded = null;
        }
    }
}
