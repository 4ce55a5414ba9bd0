// Stand-in for Unity's engine: Time, Debug (to the console), Application, and PlayerPrefs kept in a file under persistentDataPath.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal static float timeValue;
        internal static float fixedTimeValue;
        internal static bool inFixedStep;
        private static float frameDelta;
        private static float unscaledFrameDelta;
        internal const float maximumDeltaTime = 1f / 3f;

        public static float time => inFixedStep ? fixedTimeValue : timeValue;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => unscaledFrameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            unscaledFrameDelta = unscaledDelta;
            frameDelta = unscaledDelta * timeScale;
            timeValue += frameDelta;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly ConcurrentQueue<string[]> queued = new ConcurrentQueue<string[]>();

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored here; in the Unity Editor it selects that object when the
        /// console message is clicked.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
            => Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());

        /// <summary>
        /// Does nothing in this stub; in the Unity Editor, Break pauses play mode.
        /// </summary>
        public static void Break() { }

        /// <summary>
        /// Draws nothing here; Unity draws the line in the Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        private static void Write(LogType type, object message)
            => Emit(type, message?.ToString() ?? "Null", Application.HasLogListeners ? new System.Diagnostics.StackTrace(2, true).ToString() : "");

        private static void Emit(LogType type, string condition, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(prefix + condition);
            if (type == LogType.Exception) Console.Error.WriteLine(stackTrace);
            if (EngineLoop.IsMainThread) Application.RaiseLog(condition, stackTrace, type);
            else queued.Enqueue(new[] { condition, stackTrace, ((int)type).ToString() });
        }

        internal static void DeliverQueued()
        {
            while (queued.TryDequeue(out var e)) Application.RaiseLog(e[0], e[1], (LogType)int.Parse(e[2]));
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        private static string dataPath;

        /// <summary>Settable by the host; by default a folder under the user's local application data. Created when read.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(dataPath))
                    dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", productName);
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set => dataPath = value;
        }

        public static string productName { get; set; } = "UnityPlayer";
        /// <summary>
        /// Fixed values: isPlaying is always true and platform always LinuxPlayer, whatever the
        /// host; Unity reports the real play state and platform.
        /// </summary>
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Opens nothing in this stub; Unity opens the URL in the system's default browser.
        /// </summary>
        public static void OpenURL(string url) { }

        /// <summary>There are no build settings here: every named scene can be loaded.</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => !string.IsNullOrEmpty(levelName);

        public static void Quit() => EngineLoop.RequestQuit();

        internal static bool HasLogListeners => logMessageReceived != null;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("logMessageReceived handler failed: " + e); }
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> prefs;

        /// <summary>
        /// Prefs are kept in a tab-separated text file under persistentDataPath, one line per key
        /// holding kind, key and value; Unity keeps them in a platform store instead, such as the
        /// registry on Windows.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        var parts = line.Split(new[] { '\t' }, 3);
                        if (parts.Length < 3) continue;
                        string key = Unescape(parts[1]), raw = Unescape(parts[2]);
                        object v = parts[0] == "i" ? int.Parse(raw) : parts[0] == "f" ? float.Parse(raw, System.Globalization.CultureInfo.InvariantCulture) : (object)raw;
                        prefs[key] = v;
                    }
                return prefs;
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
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

        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => Prefs.TryGetValue(key, out var v) && v is float f ? f : 0f;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();

        public static void Save()
        {
            if (prefs == null) return;
            var sb = new StringBuilder();
            foreach (var kv in prefs)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string raw = kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString();
                sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(raw)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
        }
    }
}
