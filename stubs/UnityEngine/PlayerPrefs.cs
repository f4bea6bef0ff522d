// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Small per-user settings that outlive the game. The file is read on first use (again if persistentDataPath
    /// changes) and written on every change. Each key holds one float or string.
    /// </summary>
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Prefs
        {
            get
            {
                if (store == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    store = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(loadedFrom)) : new Store();
                }
                return store;
            }
        }

        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(store, Formatting.Indented));
        }

        public static bool HasKey(string key) => Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Prefs.floats.Remove(key) | Prefs.strings.Remove(key)) Write();
        }

        public static void SetFloat(string key, float value)
        {
            Prefs.strings.Remove(key);
            Prefs.floats[key] = value;
            Write();
        }

        public static void SetString(string key, string value)
        {
            Prefs.floats.Remove(key);
            Prefs.strings[key] = value;
            Write();
        }

        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
    }
}
