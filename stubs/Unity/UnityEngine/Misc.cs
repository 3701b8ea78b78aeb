// Stand-in for the Unity engine's Time, Debug, Application, PlayerPrefs, Resources, Screen, Input, ScriptableObject and attributes (the engine is not on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Imitates engine services for a host that drives them. Time moves only through Advance. Debug
    /// writes each message to standard output and hands it to Application.logMessageReceived.
    /// PlayerPrefs keeps ints and strings in one JSON file, Resources answers from
    /// EngineHost.resources and the loaded scenes, and Input reports only the keys held in its
    /// sets.
    /// </summary>
    public static class Time
    {
        static float frameDelta, unscaledDelta, smoothDelta;
        internal static float fixedAccumulator;
        internal static bool inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => inFixedStep ? fixedUnscaledDeltaTime : unscaledDelta;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime;
        public static float smoothDeltaTime => smoothDelta;

        /// <summary>
        /// Every clock moves only by the dt passed in, so realtimeSinceStartup is the sum of those
        /// steps, not real elapsed time as in Unity.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            realtimeSinceStartup += dt;
            unscaledDelta = Mathf.Min(dt, maximumDeltaTime);
            unscaledTime += unscaledDelta;
            frameDelta = unscaledDelta * timeScale;
            time += frameDelta;
            smoothDelta = frameCount == 1 ? frameDelta : smoothDelta + (frameDelta - smoothDelta) * 0.2f;
        }

        internal static void Reset()
        {
            time = unscaledTime = realtimeSinceStartup = fixedTime = 0f;
            frameDelta = unscaledDelta = smoothDelta = fixedAccumulator = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object gate = new object();

        /// <summary>
        /// Fixed to true, whereas Unity gives false in a release player build.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message, null);
        /// <summary>
        /// The context is ignored by every overload, and Log, LogWarning and LogError pass no stack
        /// trace, so log handlers get an empty one where Unity passes the caller's trace by
        /// default.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        /// <summary>
        /// Draws nothing, whereas Unity shows the ray in the editor's Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }

        // One line on standard output, then Application.logMessageReceived.
        static void Write(LogType type, object message, string stackTrace)
        {
            var text = message?.ToString() ?? "Null";
            lock (gate)
            {
                var prefix = type == LogType.Log ? "" : type + ": ";
                var where = stackTrace?.Split('\n').FirstOrDefault()?.Trim();
                Console.WriteLine(prefix + text.Replace("\n", " | ") + (string.IsNullOrEmpty(where) ? "" : " (" + where + ")"));
                Application.RaiseLog(text, stackTrace ?? "", type);
            }
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.example.game";
        /// <summary>
        /// Fixed to false, whereas Unity gives true inside the editor.
        /// </summary>
        public static bool isEditor => false;

        public static void Quit() => EngineHost.Quit();

        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try
                {
                    h(condition, stackTrace, type);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception in a log handler: " + e.Message);
                }
            }
        }
    }

    // Persists to the file EngineHost.PlayerPrefsPath names (in memory while it names none).
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;

        static Store S
        {
            get
            {
                if (store != null) return store;
                var path = EngineHost.PlayerPrefsPath;
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    try
                    {
                        store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                    }
                }
                return store ??= new Store();
            }
        }

        internal static void Reload() => store = null;

        public static bool HasKey(string key) => S.Ints.ContainsKey(key) || S.Strings.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => S.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.Strings.TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>
        /// Writes the file on every set, whereas Unity writes only on Save or when the application
        /// quits.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            S.Strings.Remove(key);
            S.Ints[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            S.Ints.Remove(key);
            S.Strings[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            store = new Store();
            Save();
        }

        public static void Save()
        {
            var path = EngineHost.PlayerPrefsPath;
            if (!string.IsNullOrEmpty(path)) File.WriteAllText(path, JsonSerializer.Serialize(S));
        }
    }

    // Answers from what the host registered (EngineHost.RegisterResource).
    public static class Resources
    {
        static Object As(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            return o is GameObject g && (typeof(Component).IsAssignableFrom(type) || type.IsInterface) ? g.GetComponent(type) : null;
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (var (p, asset) in EngineHost.resources)
                if (p == path && asset && As(asset, systemTypeInstance) is Object o) return o;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = path.Trim('/');
            return EngineHost.resources
                .Where(r => r.asset && (path == "" || r.path == path || r.path.StartsWith(path + "/")))
                .Select(r => As(r.asset, systemTypeInstance)).Where(o => (object)o != null).ToArray();
        }

        // The registered assets and every object of the loaded scenes, inactive ones included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var all = new List<Object>();
            foreach (var (_, asset) in EngineHost.resources)
            {
                if (!asset) continue;
                if (asset is GameObject g) all.AddRange(g.GetComponentsInChildren(typeof(Component), true).Cast<Object>().Prepend(g));
                else all.Add(asset);
            }
            foreach (var go in EngineHost.SceneObjects())
            {
                all.Add(go);
                all.AddRange(go.components);
            }
            return all.Where(type.IsInstanceOfType).Distinct().ToArray();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable, with fixed defaults, whereas in Unity width and height are read-only and
        /// follow the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    // No input devices here: only the keys the host presses (EngineHost.PressKey).
    public static class Input
    {
        internal static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>
        /// Both methods read the down set, so GetKey and GetKeyDown always agree, whereas in Unity
        /// GetKey stays true while a key is held and GetKeyDown is true only in the frame it went
        /// down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => false;
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(so, 0);
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
