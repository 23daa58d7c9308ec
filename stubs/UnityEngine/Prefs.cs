// Stand-in for the Unity engine's PlayerPrefs (kept in memory, written by Save to persistentDataPath/PlayerPrefs.json and read
// back at start, each value with its kind) and JsonUtility (public fields, as Unity writes them).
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
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        /// <summary>In memory; the saved file holds each value with its kind: {"key": {"int": 1}}, {"float": 0.5} or {"string": "a"}.</summary>
        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (var kv in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
                            foreach (var v in kv.Value.EnumerateObject())
                                values[kv.Name] = v.Name == "int" ? v.Value.GetInt32() : v.Name == "float" ? v.Value.GetSingle() : (object)v.Value.GetString();
                }
                return values;
            }
        }

        /// <summary>Forgets what is in memory, so the next read comes from the saved file, as a new start does.</summary>
        public static void Reload() { lock (typeof(PlayerPrefs)) values = null; }

        static void Set(string key, object v) { lock (typeof(PlayerPrefs)) Values[key] = v; }

        static T Get<T>(string key, T defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) Values.Remove(key); }

        public static void DeleteAll() { lock (typeof(PlayerPrefs)) Values.Clear(); }

        public static void Save()
        {
            Dictionary<string, Dictionary<string, object>> saved = new Dictionary<string, Dictionary<string, object>>();
            lock (typeof(PlayerPrefs))
                foreach (var kv in Values)
                    saved[kv.Key] = new Dictionary<string, object> { { kv.Value is int ? "int" : kv.Value is float ? "float" : "string", kv.Value } };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(saved));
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
