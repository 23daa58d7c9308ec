// Stand-in for the Unity engine's PlayerPrefs (kept in memory, written by Save to persistentDataPath/PlayerPrefs.json and read
// back at start) and JsonUtility (public fields, as Unity writes them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;


namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, System.Text.Json.Nodes.JsonNode> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, System.Text.Json.Nodes.JsonNode> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, System.Text.Json.Nodes.JsonNode>();
                    if (File.Exists(FilePath))
                        foreach (var kv in System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(FilePath)).AsObject())
                            values[kv.Key] = kv.Value?.DeepClone();
                }
                return values;
            }
        }

        /// <summary>Forgets what is in memory, so the next read comes from the saved file, as a new start does.</summary>
        public static void Reload() { lock (typeof(PlayerPrefs)) values = null; }

        static void Set(string key, System.Text.Json.Nodes.JsonNode v) { lock (typeof(PlayerPrefs)) Values[key] = v; }

        static System.Text.Json.Nodes.JsonNode Get(string key) { lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out System.Text.Json.Nodes.JsonNode v) ? v : null; }

        public static void SetInt(string key, int value) { Set(key, JsonValue.Create(value)); }
        public static void SetFloat(string key, float value) { Set(key, JsonValue.Create(value)); }
        public static void SetString(string key, string value) { Set(key, JsonValue.Create(value)); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            System.Text.Json.Nodes.JsonNode v = Get(key);
            return v is JsonValue jv && jv.GetValueKind() == JsonValueKind.Number && jv.TryGetValue(out int i) ? i : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            System.Text.Json.Nodes.JsonNode v = Get(key);
            return v is JsonValue jv && jv.GetValueKind() == JsonValueKind.Number ? jv.GetValue<float>() : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue)
        {
            System.Text.Json.Nodes.JsonNode v = Get(key);
            return v is JsonValue jv && jv.GetValueKind() == JsonValueKind.String ? jv.GetValue<string>() : defaultValue;
        }

        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) Values.Remove(key); }

        public static void DeleteAll() { lock (typeof(PlayerPrefs)) Values.Clear(); }

        public static void Save()
        {
            JsonObject o = new JsonObject();
            lock (typeof(PlayerPrefs))
                foreach (var kv in Values) o[kv.Key] = kv.Value?.DeepClone();
            File.WriteAllText(FilePath, o.ToJsonString());
        }
    }

    public static class JsonUtility
    {
        /// <summary>The public fields of a plain object; anything else (a dictionary, a list) gives "{}", as Unity does.</summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return string.Empty;
            Type t = obj.GetType();
            if (t.IsPrimitive || obj is string || obj is System.Collections.IEnumerable) return "{}";
            JsonObject o = new JsonObject();
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object v = f.GetValue(obj);
                if (v == null && f.FieldType == typeof(string)) v = string.Empty;
                o[f.Name] = v == null ? null : JsonSerializer.SerializeToNode(v, f.FieldType, new JsonSerializerOptions { IncludeFields = true });
            }
            return o.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true }); }
    }
}
