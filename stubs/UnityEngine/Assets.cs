// Stand-in for the Unity engine: StandIn.Assets, the asset registry behind Resources and Addressables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Assets by key: registered objects, else data files under Folder. "a/b" is read from a/b.json (a ScriptableObject
    /// whose "m_Script" names its C# type, the other keys its fields in JsonUtility form) or a/b.&lt;ext&gt; (a TextAsset).
    /// </summary>
    public static class Assets
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(), loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, List<string>> labels = new Dictionary<string, List<string>>();

        /// <summary>Folder of the data files.</summary>
        public static string Folder { get; set; }

        public static void Register(string key, Object asset, params string[] labels)
        {
            registered[key] = asset;
            foreach (string label in labels)
            {
                if (!Assets.labels.TryGetValue(label, out List<string> keys)) Assets.labels[label] = keys = new List<string>();
                keys.Add(key);
            }
        }

        /// <summary>The asset under the key if it is of the type: registered, else loaded once from Folder, else null.</summary>
        public static Object Load(string key, Type type)
        {
            if (!registered.TryGetValue(key, out Object asset) && !loaded.TryGetValue(key, out asset))
                asset = loaded[key] = FromFile(key, type);
            return type.IsInstanceOfType(asset) && asset != null ? asset : null;
        }

        /// <summary>The registered assets carrying the label.</summary>
        public static IEnumerable<Object> WithLabel(string label)
            => labels.TryGetValue(label, out List<string> keys) ? keys.Select(k => registered[k]).Where(a => a != null).ToList() : new List<Object>();

        static Object FromFile(string key, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Folder ?? "", key));
            string file = Folder == null || !Directory.Exists(dir) ? null
                : Directory.GetFiles(dir, Path.GetFileName(key) + ".*").OrderBy(f => !f.EndsWith(".json")).FirstOrDefault();
            if (file == null) return null;
            string text = File.ReadAllText(file), name = Path.GetFileNameWithoutExtension(file);
            if (file.EndsWith(".json") && !typeof(TextAsset).IsAssignableFrom(type))
            {
                JObject json = JObject.Parse(text);
                Type scriptType = FindType((string)json["m_Script"]);
                if (scriptType == null) return null;
                var so = (ScriptableObject)SerializedFields.New(scriptType);
                SerializedFields.Initialize(so);
                so.name = name;
                JsonUtility.ReadObject(json, so);
                LifeCycle.Wake(so);
                return so;
            }
            return new TextAsset(text) { name = name };
        }

        static Type FindType(string name) => Host.GameAssemblies().SelectMany(a => a.GetTypes())
            .FirstOrDefault(t => (t.FullName == name || t.Name == name) && typeof(ScriptableObject).IsAssignableFrom(t));

        internal static void Clear()
        {
            Folder = null;
            registered.Clear();
            loaded.Clear();
            labels.Clear();
        }
    }
}
