// Stand-in for the Unity engine (not the engine): Time, Input, Debug, Application, PlayerPrefs and
// the inspector attributes. Settings a host or test can set come from setters or from the
// environment variables UNITY_PERSISTENT_DATA_PATH, UNITY_STREAMING_ASSETS_PATH, UNITY_PLATFORM,
// UNITY_APP_VERSION and UNITY_SYSTEM_LANGUAGE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble;
        public static float time { get { return (float)timeAsDouble; } }
        public static float unscaledTime { get { return time; } }
        /// <summary>
        /// Here this is the same host-advanced clock as time and unscaledTime, while Unity's
        /// realtimeSinceStartup counts wall-clock seconds and keeps running while the game is
        /// paused.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { timeAsDouble += dt; deltaTime = dt; frameCount++; }
        internal static void Reset() { timeAsDouble = 0; deltaTime = 0; frameCount = 0; }
    }

    /// <summary>Keys, axes and controllers as a host sets them (SetKey, SetAxis, SetJoystickNames); a key pressed is "down" for the next frame.</summary>
    public static class Input
    {
        static readonly string[] namedKeys = { "space", "up", "down", "left", "right", "escape", "return", "enter", "tab", "backspace", "left shift", "right shift", "left ctrl", "right ctrl" };
        static readonly string[] axes = { "Horizontal", "Vertical", "Mouse X", "Mouse Y", "Mouse ScrollWheel" };
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly List<(string, bool)> pending = new List<(string, bool)>();
        static readonly Dictionary<string, float> axisValues = new Dictionary<string, float>();
        static string[] joystickNames = new string[0];

        /// <summary>Stand-in only: presses or releases a key, seen from the next frame on.</summary>
        public static void SetKey(string name, bool pressed) { pending.Add((Check(name), pressed)); }

        /// <summary>Stand-in only: sets an axis value until it is set again.</summary>
        public static void SetAxis(string axisName, float value) { axisValues[axisName] = value; }

        /// <summary>Stand-in only: the names of the connected controllers (none by default).</summary>
        public static void SetJoystickNames(params string[] names) { joystickNames = names; }

        public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }

        static string Check(string name)
        {
            name = name.ToLowerInvariant();
            // Only single letters or digits and the names listed above pass, so key names Unity
            // accepts, such as "f1" or "mouse 0", throw here.
            if ((name.Length == 1 && char.IsLetterOrDigit(name[0])) || namedKeys.Contains(name)) return name;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static bool GetKey(string name) { return held.Contains(Check(name)); }
        public static bool GetKeyDown(string name) { return down.Contains(Check(name)); }
        public static bool GetKeyUp(string name) { return up.Contains(Check(name)); }

        public static float GetAxis(string axisName)
        {
            // Only these five axis names exist here, whereas Unity takes the axes from the
            // project's Input Manager, so a project axis such as "Jump" throws in this stub.
            if (!axes.Contains(axisName)) throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            return axisValues.TryGetValue(axisName, out var v) ? v : 0f;
        }

        /// <summary>
        /// Gives the same value as GetAxis here; in Unity, GetAxis applies the axis's smoothing and
        /// GetAxisRaw does not.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        internal static void BeginFrame()
        {
            foreach (var (k, p) in pending)
            {
                if (p && held.Add(k)) down.Add(k);
                if (!p && held.Remove(k)) up.Add(k);
            }
            pending.Clear();
        }

        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); pending.Clear(); axisValues.Clear(); joystickNames = new string[0]; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Settable and true by default here; in Unity it is read-only and true only in the editor
        /// and in development builds.
        /// </summary>
        public static bool isDebugBuild { get; set; } = true;

        static void Write(LogType type, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            Application.RaiseLog(text, type);
            if (Application.echoLog) System.Console.WriteLine("[" + type + "] " + text);
        }

        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, context); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception, null); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception, context); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string Env(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        /// <summary>Stand-in only: settable; defaults from the environment.</summary>
        public static string persistentDataPath { get; set; } =
            Env("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "unity-persistent"));

        public static string streamingAssetsPath { get; set; } =
            Env("UNITY_STREAMING_ASSETS_PATH", Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));

        /// <summary>
        /// Gives the running assembly's folder here, while Unity points dataPath at the game's data
        /// folder, which is the Assets folder in the editor.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory; } }

        public static RuntimePlatform platform { get; set; } =
            Enum.TryParse(Env("UNITY_PLATFORM", ""), out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;

        public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android; } }

        public static string version { get; set; } = Env("UNITY_APP_VERSION", "1.0.0");
        public static string productName { get; set; } = "Player";

        public static SystemLanguage systemLanguage { get; set; } =
            Enum.TryParse(Env("UNITY_SYSTEM_LANGUAGE", ""), out SystemLanguage l) ? l : SystemLanguage.English;

        /// <summary>Stand-in only: whether log lines are written to standard output.</summary>
        public static bool echoLog { get; set; } = Environment.GetEnvironmentVariable("UNITY_LOG_QUIET") == null;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Listeners always get an empty stack trace here, while Unity by default passes the trace
        /// of the logging call.
        /// </summary>
        internal static void RaiseLog(string text, LogType type) { logMessageReceived?.Invoke(text, string.Empty, type); }

        public static void Quit() { Engine.Quit(); }
    }

    /// <summary>Kept in PlayerPrefs.json under persistentDataPath; read on first use, written by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        internal static void Reload() { values = null; }

        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public abstract class PropertyAttribute : Attribute { }

    /// <summary>
    /// These constructors drop their arguments here, whereas Unity keeps them in readonly fields
    /// such as header, tooltip and height.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
        public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Rendering
{
    /// <summary>Present because IBaseBehaviour imports the namespace.</summary>
    public enum ShadowCastingMode { Off, On }
}
