// Stand-in for UnityEngine's Resources, TextAsset, PlayerPrefs and JsonUtility (real): Resources reads the
// folder Resources/ beside the program (.txt/.json give a TextAsset; other types are filled from <path>.json);
// PlayerPrefs lives in memory and is written to persistentDataPath/PlayerPrefs.txt on Save; JsonUtility fills
// public fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string content = "";
        public string text => content;
    }

    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            string full = Path.Combine(Root, path), name = Path.GetFileName(path);
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (var ext in new[] { ".txt", ".json" })
                    if (File.Exists(full + ext)) return (T)(Object)new TextAsset { content = File.ReadAllText(full + ext), name = name };
                return null;
            }
            if (typeof(TextAsset).IsAssignableFrom(typeof(T)) || typeof(T).IsAbstract || !File.Exists(full + ".json")) return null;
            try
            {
                var o = (T)JsonSerializer.Deserialize(File.ReadAllText(full + ".json"), typeof(T), JsonUtility.Options);
                o.name = name;
                return o;
            }
            catch (Exception e)
            {
                Debug.LogError("Resources.Load(\"" + path + "\"): " + e.Message);
                return null;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => Load<T>(Path.Combine(path, n))).Where(o => o != null).ToArray();
        }

        /// <summary>
        /// Gives scene objects only, inactive ones included; Unity's version also returns loaded
        /// assets and prefabs.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => PlayerLoop.FindAll(typeof(T), true).Cast<T>().ToArray();
    }

    public static class JsonUtility
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// Public properties are filled too and private [SerializeField] fields are not, unlike
        /// Unity's JsonUtility, which fills serializable fields only.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        // Lines of "i|s <tab> key <tab> value", read at first use.
        static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var f = line.Split('\t', 3);
                        if (f.Length == 3) data[f[1]] = f[0] == "i" ? int.Parse(f[2]) : (object)f[2];
                    }
                return data;
            }
        }

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static int GetInt(string key) => Data.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static void SetInt(string key, int value) => Data[key] = value;
        public static string GetString(string key) => Data.TryGetValue(key, out var v) && v is string s ? s : "";

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Data.Select(kv => (kv.Value is int ? "i" : "s") + "\t" + kv.Key + "\t" + kv.Value));
        }

        internal static void Reset() => data = null;
    }
}
