// Stand-in for Unity (UnityEngine.PlayerPrefs): keys kept in playerprefs.json under Application.persistentDataPath, written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, JToken> values;
        static string file;

        static Dictionary<string, JToken> Values()
        {
            string f = Path.Combine(Application.persistentDataPath, "playerprefs.json");
            if (values == null || f != file)
            {
                file = f;
                values = new Dictionary<string, JToken>();
                if (File.Exists(f))
                    foreach (var p in JObject.Parse(File.ReadAllText(f)).Properties()) values[p.Name] = p.Value;
            }
            return values;
        }

        static void Set(string key, JToken value)
        {
            lock (gate)
            {
                Values()[key] = value;
                // Each change is written to the file at once, whereas Unity keeps changes in
                // memory and writes them on Save or when the application quits.
                Save();
            }
        }

        static JToken Get(string key, JTokenType type)
        {
            lock (gate)
            {
                return Values().TryGetValue(key, out JToken v) && v.Type == type ? v : null;
            }
        }

        public static void SetInt(string key, int value) { Set(key, new JValue((long)value)); }
        public static void SetFloat(string key, float value) { Set(key, new JValue((double)value)); }
        public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { JToken v = Get(key, JTokenType.Integer); return v == null ? defaultValue : (int)v; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { JToken v = Get(key, JTokenType.Float); return v == null ? defaultValue : (float)v; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { JToken v = Get(key, JTokenType.String); return v == null ? defaultValue : (string)v; }

        public static bool HasKey(string key) { lock (gate) return Values().ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                if (Values().Remove(key)) Save();
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                var o = new JObject();
                foreach (var p in Values()) o[p.Key] = p.Value;
                File.WriteAllText(file, o.ToString(Formatting.Indented));
            }
        }
    }
}
