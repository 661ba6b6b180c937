// Stand-in for UnityEngine (engine not on this machine): Application, Debug, PlayerPrefs (a file), Screen, Cursor, QualitySettings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Engine-wide static services run on the local process: paths, language, platform and version
    /// are fixed values, logs are written to the console, and PlayerPrefs is kept in a JSON file in
    /// the working directory.
    /// </summary>
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>
        /// Both paths are the working directory here, while Unity gives separate folders chosen by
        /// the platform and build.
        /// </summary>
        public static string dataPath => Directory.GetCurrentDirectory();
        public static string persistentDataPath => Directory.GetCurrentDirectory();
        public static string streamingAssetsPath => Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isWebPlayer => false;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void Quit() => EngineHost.Quit();

        internal static void OnQuit() => quitting?.Invoke();
        internal static void ClearQuitting() => quitting = null;

        internal static void Log(string text, string stack, LogType type)
        {
            Console.WriteLine(text);
            logMessageReceived?.Invoke(text, stack, type);
        }
    }

    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Application.Log(Text(message), "", LogType.Log);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Application.Log(Text(message), "", LogType.Warning);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Application.Log(Text(message), "", LogType.Error);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Application.Log(exception.ToString(), exception.StackTrace ?? "", LogType.Exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// Drawing and Break do nothing here, whereas Unity draws lines in the Scene view and
        /// pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string[]> s_Values;

        /// <summary>
        /// Prefs are read from and saved to this file instead of Unity's per-platform store.
        /// </summary>
        static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json");

        static Dictionary<string, string[]> Values =>
            s_Values ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) : new Dictionary<string, string[]>();

        static string Get(string key, string kind) => Values.TryGetValue(key, out string[] v) && v[0] == kind ? v[1] : null;

        public static void SetInt(string key, int value) => Values[key] = new[] { "i", value.ToString(CultureInfo.InvariantCulture) };
        public static void SetFloat(string key, float value) => Values[key] = new[] { "f", value.ToString("R", CultureInfo.InvariantCulture) };
        public static void SetString(string key, string value) => Values[key] = new[] { "s", value };
        public static int GetInt(string key, int defaultValue = 0) => Get(key, "i") is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, "f") is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            if (s_Values != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values));
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// The new size shows at once, whereas Unity applies it only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public enum ShadowProjection { CloseFit = 0, StableFit = 1 }

    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }

    public static class QualitySettings
    {
        static int s_Level = 3;

        public static int GetQualityLevel() => s_Level;
        /// <summary>
        /// Only the index is stored and the other settings keep their values, unlike Unity, which
        /// applies the chosen level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = index;
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int antiAliasing { get; set; }
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static float shadowDistance { get; set; } = 150f;
        public static int shadowCascades { get; set; } = 4;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1f;
    }
}
