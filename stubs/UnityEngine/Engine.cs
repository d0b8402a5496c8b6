// Stand-in for Unity (UnityEngine): Application, Debug, Time, Screen, Input, PlayerPrefs and the
// inspector attributes, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Set by the player (Unity's per-install data folder).</summary>
        public static string dataPath { get; set; } = "";
        /// <summary>Set by the player (the app version of the build).</summary>
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Always true in this stub; Unity returns false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;

        /// <summary>Asks the player loop to stop (StandIn.QuitRequested).</summary>
        public static void Quit() => Engine.quitRequested = true;

        /// <summary>
        /// Only prints the address to standard output; Unity opens it with the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
            Console.Out.Flush();
        }
    }

    public static class Debug
    {
        /// <summary>
        /// All four write plain lines to standard error, with a Warning, Error or Exception prefix,
        /// instead of Unity's console and log.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Time
    {
        /// <summary>Seconds the current frame advanced the game (the player's step).</summary>
        public static float deltaTime { get; internal set; }
        /// <summary>Game time since StandIn.Reset, advanced by each StandIn.Frame.</summary>
        public static float time => (float)Engine.time;
        /// <summary>Follows the player loop's frames, like time.</summary>
        public static float realtimeSinceStartup => (float)Engine.time;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;

        /// <summary>
        /// Changes width and height at once and ignores fullscreen; Unity applies a resolution
        /// switch at the end of the frame and also sets the window mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    /// <summary>
    /// Reports no touch hardware on any machine: touchCount stays 0, so every GetTouch index is out
    /// of range and throws.
    /// </summary>
    public static class Input
    {
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }

    // ---------------- attributes ----------------

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public sealed class HideInInspector : Attribute { }

    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    // ---------------- PlayerPrefs ----------------

    /// <summary>Kept in PlayerPrefs.json in the folder the player gives StandIn.Reset; written on every change.</summary>
    public static class PlayerPrefs
    {
        sealed class Entry
        {
            public string type { get; set; }
            public string value { get; set; }
        }

        static readonly Dictionary<string, Entry> prefs = new Dictionary<string, Entry>();
        static string file;

        internal static void SetFolder(string folder)
        {
            prefs.Clear();
            file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "PlayerPrefs.json");
            if (file == null || !File.Exists(file)) return;
            try
            {
                var loaded = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(file));
                if (loaded != null)
                    foreach (var kv in loaded)
                        if (kv.Value != null) prefs[kv.Key] = kv.Value;
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file could not be read: " + e.Message); }
        }

        static void Write()
        {
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(prefs, new JsonSerializerOptions { WriteIndented = true }));
        }

        static void Set(string key, string type, string value)
        {
            prefs[key] = new Entry { type = type, value = value };
            Write();
        }

        static string Get(string key, string type) => prefs.TryGetValue(key, out var e) && e.type == type ? e.value : null;

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        public static int GetInt(string key, int defaultValue)
        {
            var s = Get(key, "int");
            return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) => Set(key, "string", value ?? "");
        public static string GetString(string key, string defaultValue) => Get(key, "string") ?? defaultValue;

        public static bool HasKey(string key) => prefs.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (prefs.Remove(key)) Write();
        }

        public static void DeleteAll()
        {
            prefs.Clear();
            Write();
        }
    }
}
