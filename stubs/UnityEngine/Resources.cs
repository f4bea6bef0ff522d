// Stand-in for the Unity engine (UnityEngine): Resources, loading through StandIn.Assets under the key "Resources/<path>".
using System;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>Assets by path inside a Resources folder, and every loaded object.</summary>
    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) => Assets.Load("Resources/" + path, systemTypeInstance);

        /// <summary>Every undestroyed object of the type, assets and inactive objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.LiveOf(typeof(T)).Cast<T>().ToArray();

        /// <summary>Nothing is unloaded; the operation is already done.</summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}
