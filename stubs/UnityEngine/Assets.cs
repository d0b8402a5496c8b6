// Stand-in for Unity (UnityEngine): assets (Sprite, TextAsset, AudioClip), Resources and
// JsonUtility, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text ?? ""; }

        public string text => content;
        public byte[] bytes => Encoding.UTF8.GetBytes(content);
        public override string ToString() => content;
    }

    public sealed class AudioClip : Object
    {
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    /// <summary>Reads the placeholder art under StandIn.ResourcesFolder.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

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

        /// <summary>A Sprite or TextAsset named after the file at path (any extension), or null.</summary>
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            var file = FindFile(path);
            if (file == null) return null;
            string key = type.FullName + "|" + file;
            if (cache.TryGetValue(key, out var cached)) return cached;
            string name = Path.GetFileNameWithoutExtension(file);
            Object result = null;
            if (type.IsAssignableFrom(typeof(Sprite)))
                result = new Sprite { name = name };
            else if (type == typeof(TextAsset))
                result = new TextAsset(File.ReadAllText(file)) { name = name };
            if (result != null) cache[key] = result;
            return result;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };
    }

    /// <summary>Public fields of [Serializable] types (and private ones marked [SerializeField]) to and from JSON,
    /// like Unity's: a missing string comes back "", a missing array or list comes back empty.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                object target = CreateInstance(type);
                FillObject(target, type, doc.RootElement);
                return target;
            }
        }

        // ---- reflection ----

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType)
                 && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    yield return f;
                }
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (IsList(t)) return IsElementType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && !IsList(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static bool IsElementType(Type t) => !t.IsArray && !IsList(t) && IsSerializableType(t);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
        }

        /// <summary>What Unity's serializer gives a field that the JSON does not set and that is null.</summary>
        static object EmptyValue(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && depth < 7)
            {
                var o = CreateInstance(t);
                Normalize(o, t, depth + 1);
                return o;
            }
            return null;
        }

        static void Normalize(object target, Type type, int depth)
        {
            foreach (var f in SerializedFields(type))
            {
                if (f.FieldType.IsValueType)
                {
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && depth < 7)
                    {
                        var boxed = f.GetValue(target);
                        Normalize(boxed, f.FieldType, depth + 1);
                        f.SetValue(target, boxed);
                    }
                    continue;
                }
                if (f.GetValue(target) == null)
                {
                    var e = EmptyValue(f.FieldType, depth);
                    if (e != null) f.SetValue(target, e);
                }
            }
        }

        // ---- reading ----

        static void FillObject(object target, Type type, JsonElement element)
        {
            foreach (var f in SerializedFields(type))
            {
                if (element.TryGetProperty(f.Name, out var value))
                {
                    if (ReadValue(value, f.FieldType, f.GetValue(target), out var result)) f.SetValue(target, result);
                }
            }
            Normalize(target, type, 0);
        }

        static bool ReadValue(JsonElement e, Type t, object current, out object result)
        {
            result = null;
            try
            {
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (t == typeof(string))
                {
                    if (e.ValueKind == JsonValueKind.String) { result = e.GetString(); return true; }
                    if (e.ValueKind == JsonValueKind.Null) { result = ""; return true; }
                    if (e.ValueKind == JsonValueKind.Number || e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) { result = e.GetRawText(); return true; }
                    return false;
                }
                if (t == typeof(bool))
                {
                    if (e.ValueKind == JsonValueKind.True) { result = true; return true; }
                    if (e.ValueKind == JsonValueKind.False) { result = false; return true; }
                    if (e.ValueKind == JsonValueKind.Number) { result = e.GetDouble() != 0; return true; }
                    return false;
                }
                if (t.IsEnum)
                {
                    if (e.ValueKind == JsonValueKind.Number) { result = Enum.ToObject(t, e.TryGetInt64(out long l) ? l : (long)e.GetDouble()); return true; }
                    if (e.ValueKind == JsonValueKind.String && Enum.TryParse(t, e.GetString(), true, out var ev)) { result = ev; return true; }
                    return false;
                }
                if (t.IsPrimitive)
                {
                    double d;
                    if (e.ValueKind == JsonValueKind.Number) d = e.GetDouble();
                    else if (e.ValueKind == JsonValueKind.String && double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                    else return false;
                    if (t == typeof(float) || t == typeof(double)) result = Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
                    else if (t == typeof(char)) result = (char)(int)d;
                    else if (e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out long l)) result = Convert.ChangeType(l, t, CultureInfo.InvariantCulture);
                    else result = Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (t.IsArray || IsList(t))
                {
                    var elemType = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = new List<object>();
                    if (e.ValueKind == JsonValueKind.Array)
                        foreach (var item in e.EnumerateArray())
                            items.Add(ReadValue(item, elemType, null, out var r) ? r : (elemType.IsValueType ? Activator.CreateInstance(elemType) : EmptyValue(elemType, 0)));
                    else if (e.ValueKind != JsonValueKind.Null) return false;
                    if (t.IsArray)
                    {
                        var arr = Array.CreateInstance(elemType, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        result = arr;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (var i in items) list.Add(i);
                        result = list;
                    }
                    return true;
                }
                if (e.ValueKind == JsonValueKind.Object)
                {
                    var obj = current ?? CreateInstance(t);
                    FillObject(obj, t, e);
                    result = obj;
                    return true;
                }
                return false;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
                return false;
            }
        }

        // ---- writing ----

        static void Indent(StringBuilder sb, bool pretty, int level)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', level * 4);
        }

        static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int level)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in SerializedFields(type))
            {
                if (!first) sb.Append(',');
                first = false;
                Indent(sb, pretty, level + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, level + 1);
            }
            if (!first) Indent(sb, pretty, level);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int level)
        {
            if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(char)) { sb.Append((int)(char)v); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(t)) { sb.Append(pretty ? "{\n" + new string(' ', (level + 1) * 4) + "\"instanceID\": 0\n" + new string(' ', level * 4) + "}" : "{\"instanceID\":0}"); return; }
            if (t.IsArray || IsList(t))
            {
                var elemType = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v == null ? new List<object>() : ((IEnumerable)v).Cast<object>().ToList();
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    Indent(sb, pretty, level + 1);
                    WriteValue(sb, items[i], elemType, pretty, level + 1);
                }
                if (items.Count > 0) Indent(sb, pretty, level);
                sb.Append(']');
                return;
            }
            if (v == null) v = CreateInstance(t);
            WriteObject(sb, v, t, pretty, level);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
