// Stand-in for the Unity engine: Time, PlayerPrefs, Input, Application, Debug, Screen and SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// There is no time scale here, so unscaled time equals deltaTime. In Unity they differ
        /// whenever Time.timeScale is not 1.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; }
        internal static void Reset() { time = 0f; deltaTime = 0f; }
    }

    /// <summary>
    /// Kept in a plain text file, one "key\ttype\tvalue" line each: the file named by the
    /// PLAYERPREFS_FILE environment variable, else playerprefs.txt in the current directory.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, KeyValuePair<char, string>> values;
        static string file;

        public static void UseFile(string path)
        {
            file = path;
            values = new Dictionary<string, KeyValuePair<char, string>>();
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('\t');
                if (parts.Length == 3) values[parts[0]] = new KeyValuePair<char, string>(parts[1][0], parts[2]);
            }
        }

        static Dictionary<string, KeyValuePair<char, string>> Values
        {
            get
            {
                if (values == null) UseFile(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt");
                return values;
            }
        }

        static string Get(string key, char type) { return Values.TryGetValue(key, out var v) && v.Key == type ? v.Value : null; }
        static void Set(string key, char type, string value) { Values[key] = new KeyValuePair<char, string>(type, value); }

        public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
        public static float GetFloat(string key, float defaultValue = 0f) { var v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "\t" + pair.Value.Key + "\t" + pair.Value.Value);
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(file, lines);
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, LeftShift, RightShift
    }

    /// <summary>Answers what the host set: axes, keys pressed this frame, device tilt.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 acceleration { get; set; }

        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        public static void SetAxis(string axisName, float value) { axes[axisName] = Mathf.Clamp(value, -1f, 1f); }
        public static void SetKeyDown(KeyCode key) { keysDown.Add(key); }
        internal static void EndFrame() { keysDown.Clear(); }
        internal static void Reset() { axes.Clear(); keysDown.Clear(); acceleration = Vector3.zero; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static class Application
    {
        /// <summary>
        /// Settable here and set to LinuxPlayer at start. In Unity platform is read-only and
        /// reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Always true here. In Unity it is false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Only logs the URL here, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class Debug
    {
        /// <summary>Where log lines go (not in Unity); the console by default.</summary>
        public static Action<string> LogHandler = Console.WriteLine;
        public static void Log(object message) { LogHandler(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { LogHandler("Error: " + message); }
        /// <summary>
        /// Does nothing here, while Unity draws the line in the Editor.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// Fixed at 1920 by 1080 unless set here. Unity's Screen.width and height are read-only and
        /// follow the actual window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame; an unknown scene is logged as an error.</summary>
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex)
        {
            string name = Engine.SceneName(sceneBuildIndex);
            if (name == null) Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
            else Engine.RequestScene(name);
        }
        public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveSceneName, buildIndex = Engine.ActiveSceneIndex }; }
    }
}
