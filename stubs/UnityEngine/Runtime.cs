// Stand-in for the Unity engine's Time, Application, PlayerPrefs, Debug, Resources and SystemInfo, so the
// game runs headless on .NET. Time is stepped by the frame loop; PlayerPrefs live in a file in the data folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float frameStep = 0.02f;
        internal static bool inFixedStep;
        static float scaledTime, frameDelta, fixedTime;
        public static float time { get { return inFixedStep ? fixedTime : scaledTime; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        /// <summary>
        /// This is fixed at 0.02 and read-only here, while Unity lets fixedDeltaTime be set.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static int frameCount { get; private set; }
        internal static void BeginFrame()
        {
            frameCount++;
            // Each frame advances by a fixed frameStep times timeScale rather than by the measured
            // wall-clock time Unity uses, so time and deltaTime are deterministic. Only
            // realtimeSinceStartup follows the real clock.
            frameDelta = frameStep * timeScale;
            scaledTime += frameDelta;
            fixedTime = scaledTime;
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback logCallback;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void LoadLevel(string name) { Loop.RequestLoad(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Loop.RequestLoad(name, true); }
        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// The URL is only recorded and printed, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { openedURLs.Add(url); Console.WriteLine("OpenURL: " + url); }
        public static void Quit() { Loop.quitAsked = true; }
        public static void CancelQuit() { Loop.quitCancelled = true; }

        // No renderer here: the screenshot is a blank image of the screen's size.
        public static void CaptureScreenshot(string path)
        {
            if (!Path.IsPathRooted(path)) path = Path.Combine(persistentDataPath, path);
            var tex = new Texture2D(Screen.width, Screen.height);
            File.WriteAllBytes(path, tex.EncodeToPNG());
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;
        public static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        // One line a key: type, key and value, tab-separated, with tabs, newlines and backslashes escaped.
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null && loadedFrom == FilePath) return prefs;
                prefs = new Dictionary<string, object>();
                loadedFrom = FilePath;
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] f = line.Split('\t');
                        if (f.Length != 3) continue;
                        string key = Unescape(f[1]), value = Unescape(f[2]);
                        prefs[key] = f[0] == "i" ? int.Parse(value) : f[0] == "f" ? float.Parse(value, System.Globalization.CultureInfo.InvariantCulture) : (object)value;
                    }
                return prefs;
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static void SetInt(string key, int value) { Prefs[key] = value; }
        public static void SetFloat(string key, float value) { Prefs[key] = value; }
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; } // null is kept as empty text
        public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); }
        public static void Save()
        {
            if (prefs == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Prefs.Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Escape(p.Key) + "\t" +
                Escape(p.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString())));
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        /// <summary>
        /// The context object is ignored here, while in Unity it marks the object the message
        /// refers to in the editor.
        /// </summary>
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e, e.StackTrace); }
        /// <summary>
        /// These lines are not drawn here, while Unity shows them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }

        static void Write(LogType type, object message, string stack = null)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.logCallback?.Invoke(text, stack ?? Environment.StackTrace, type);
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Func<Object>> registry = new Dictionary<string, Func<Object>>();
        internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        /// <summary>
        /// Objects come from factories registered in code rather than from a Resources folder. A
        /// path that was never registered gives null, as a missing asset does in Unity.
        /// </summary>
        public static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out Object o) && o) return o;
            if (!registry.TryGetValue(path, out Func<Object> create)) return null;
            return loaded[path] = create();
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.MachineName + "/" + Environment.UserName;
                var hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(id));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "Headless"; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsVibration { get { return false; } }
    }
}
