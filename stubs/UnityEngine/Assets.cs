// Stand-in for Unity (UnityEngine): assets (Sprite, TextAsset, AudioClip), Resources and
// JsonUtility, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset(string text) { content = text ?? ""; }

        public string text => content;
        public byte[] bytes => Encoding.UTF8.GetBytes(content);
    }

    public sealed class AudioClip : Object
    {
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    /// <summary>Reads the placeholder art under StandIn.ResourcesFolder.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        internal static void ClearCache() => cache.Clear();

        static string FindFile(string path)
        {
            var root = StandIn.ResourcesFolder;
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            int slash = path.LastIndexOf('/');
            string dirPart = slash >= 0 ? path.Substring(0, slash) : "";
            string namePart = slash >= 0 ? path.Substring(slash + 1) : path;
            string dir = root;
            foreach (var seg in dirPart.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(dir)) return null;
                var match = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), seg, StringComparison.OrdinalIgnoreCase));
                if (match == null) return null;
                dir = match;
            }
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), namePart, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
        }

        /// <summary>A Sprite named after the file at path (any extension), or null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = FindFile(path);
            if (file == null) return null;
            if (!cache.TryGetValue(file, out var sprite)) cache[file] = sprite = new Sprite { name = Path.GetFileNameWithoutExtension(file) };
            return sprite as T;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };
    }

    /// <summary>Public fields to and from JSON with System.Text.Json, keeping Unity's rules that the game relies on:
    /// compact or pretty printed (4-space indent) in declaration order; a string or array that the JSON leaves out
    /// comes back empty, not null; broken JSON throws.</summary>
    public static class JsonUtility
    {
        // made once each: System.Text.Json keeps what it learns of a type in the options instance
        static readonly JsonSerializerOptions compact = Options(false), pretty = Options(true);

        static JsonSerializerOptions Options(bool prettyPrint) =>
            new JsonSerializerOptions { IncludeFields = true, WriteIndented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);

        public static T FromJson<T>(string json)
        {
            object result = JsonSerializer.Deserialize<T>(json, compact);
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.GetValue(result) == null)
                    f.SetValue(result, f.FieldType == typeof(string) ? "" : Array.CreateInstance(f.FieldType.GetElementType(), 0));
            return (T)result;
        }
    }
}
