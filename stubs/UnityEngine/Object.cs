// Stand-in for the Unity engine (UnityEngine): Object (identity, null semantics, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>Base of everything the engine tracks. A destroyed object compares equal to null.</summary>
    public class Object
    {
        static int nextId;
        /// <summary>Every object not yet destroyed, by instance id.</summary>
        internal static readonly Dictionary<int, Object> Live = new Dictionary<int, Object>();
        readonly int id;
        string objName = "";
        internal bool destroyed, awoken, isOn, started;

        public Object()
        {
            id = ++nextId;
            Live[id] = this;
        }

        public string name
        {
            get => this is Component c ? c.gameObject.name : objName;
            set { if (this is Component c) c.gameObject.name = value; else objName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => id;

        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, t => { t.position = position; t.rotation = rotation; });

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => Host.ScheduleDestroy(obj, 0);
        public static void DestroyImmediate(Object obj) => LifeCycle.DestroyNow(obj);

        /// <summary>Moves the object's root to the scene that survives LoadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneInfo = SceneManagement.SceneInfo.DontDestroy;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        /// <summary>Objects of the type in the loaded scenes on active objects; no prefab assets.</summary>
        public static Object[] FindObjectsOfType(Type type) => Typed(type, LiveOf(type).Where(o => o switch
        {
            GameObject g => g.IsLive && g.activeInHierarchy,
            Component c => c.gameObject.IsLive && c.gameObject.activeInHierarchy,
            _ => true,
        }).ToArray());

        /// <summary>The objects in an array whose element type is the type, as Unity returns them.</summary>
        static Object[] Typed(Type type, Object[] found)
        {
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(typed, 0);
            return typed;
        }

        /// <summary>Every undestroyed object of the type, in creation order.</summary>
        internal static IEnumerable<Object> LiveOf(Type type) => Live.Values.Where(type.IsInstanceOfType).OrderBy(o => o.id).ToList();
    }

    /// <summary>Editor/saving flags; stored only.</summary>
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2,
    }
}
