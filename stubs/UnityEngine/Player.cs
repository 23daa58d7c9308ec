// Stand-in for the Unity engine's player services: Time, Application (paths and platform from settings), Debug, Screen,
// SystemInfo, QualitySettings and Input (keys the host presses for the next frame).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Only Reset and this type can change timeScale, so it stays 1. In Unity any script can
        /// set timeScale.
        /// </summary>
        public static float timeScale { get; private set; } = 1f;
        public static int frameCount { get { return EngineHost.FrameCount; } }
        public static float realtimeSinceStartup { get { return (float)watch.Elapsed.TotalSeconds; } }
        static readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>1/targetFrameRate a frame; 30 frames a second while no rate is set.</summary>
        internal static void Advance()
        {
            // Each frame advances by this fixed step, unlike Unity, where deltaTime follows the
            // real time the frame took.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            unscaledDeltaTime = 1f / fps;
            deltaTime = unscaledDeltaTime * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; timeScale = 1f; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
    }

    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        /// <summary>Settings: UNITY_DATA_PATH (default ./Assets), UNITY_PERSISTENT_DATA_PATH (default ./run/persistent),
        /// UNITY_PLATFORM (a RuntimePlatform name, default LinuxPlayer). The host may also set them here.</summary>
        public static string DataPathSetting = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
        public static string PersistentDataPathSetting = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        public static RuntimePlatform PlatformSetting = Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;

        public static string dataPath { get { return Full(DataPathSetting, "Assets"); } }
        public static string persistentDataPath { get { return Full(PersistentDataPathSetting, Path.Combine("run", "persistent")); } }
        public static RuntimePlatform platform { get { return PlatformSetting; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always ChineseSimplified here, while Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.ChineseSimplified; } }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        static string Full(string setting, string fallback)
        {
            string dir = Path.GetFullPath(string.IsNullOrEmpty(setting) ? fallback : setting).Replace('\\', '/').TrimEnd('/');
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Ends the player: the host's frame loop stops and the host ends the process.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineHost.QuitRequested = true;
            quitting?.Invoke();
        }

        internal static void Log(string message, string stack, LogType type) { logMessageReceived?.Invoke(message, stack, type); }
    }

    public static class Debug
    {
        static readonly object consoleLock = new object();

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored. Unity uses it to link the message to that object in the
        /// Editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (consoleLock) Console.WriteLine("[" + type + "] " + text);
            // Listeners always get an empty stack trace, where Unity passes the captured one.
            Application.Log(text, string.Empty, type);
        }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceUniqueIdentifier { get { return Environment.MachineName.GetHashCode().ToString("x8"); } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum KeyCode { None = 0, T = 116, Y = 121 }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();

        /// <summary>The host presses a key; GetKeyDown sees it during the next frame.</summary>
        public static void PressKey(KeyCode key) { lock (next) next.Add(key); }

        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }

        internal static void BeginFrame()
        {
            pressed.Clear();
            lock (next) { pressed.UnionWith(next); next.Clear(); }
        }

        internal static void Clear() { pressed.Clear(); lock (next) next.Clear(); }
    }
}
