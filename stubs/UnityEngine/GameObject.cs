// Stand-in for the Unity engine (UnityEngine): GameObject and Component (components, activation, lookups, tags, messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>A node of the scene: a Transform plus components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneInfo sceneInfo;
        internal bool isAsset;
        internal bool activeSelfValue = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneInfo = SceneInfo.Building ?? SceneInfo.Active;
            bool rect = components.Contains(typeof(RectTransform));
            Attach(rect ? new RectTransform() : new Transform());
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity logs an error for a layer outside 0..31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.sceneInfo);

        /// <summary>True for objects in a scene (not prefab assets, not destroyed): these get the life cycle.</summary>
        internal bool IsLive => !destroyed && !transform.root.gameObject.isAsset;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            LifeCycle.Sync(this);
        }

        /// <summary>
        /// An undefined tag just gives false in this stub, where Unity logs an error that the tag
        /// is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds a component after the ones its [RequireComponent] names (a RectTransform replaces the Transform);
        /// on an active object its Awake and OnEnable run before this returns.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                foreach (FieldInfo f in typeof(RequireComponent).GetFields())
                    if (f.GetValue(r) is Type t && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            if (type == typeof(RectTransform) && transform.GetType() == typeof(Transform))
            {
                var rt = new RectTransform();
                rt.CopyFrom(transform);
                rt.gameObject = this;
                components[0] = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            SerializedFields.Initialize(c);
            Attach(c);
            LifeCycle.SyncComponent(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.Where(c => c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => Descendants(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
            => Ancestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>The object itself (searched even when inactive, as Unity does), then its
        /// children that are active unless includeInactive.</summary>
        IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
                if (includeInactive || child.gameObject.activeSelf)
                    foreach (GameObject g in child.gameObject.Descendants(includeInactive))
                        yield return g;
        }

        IEnumerable<GameObject> Ancestors()
        {
            for (Transform t = transform; t != null; t = t.parent) yield return t.gameObject;
        }

        /// <summary>Calls the named method on every component that has it.</summary>
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            // No check on activeInHierarchy here, unlike Unity, which does not deliver messages to
            // inactive objects.
            bool found = false;
            foreach (Component c in components.ToList())
                found |= LifeCycle.Invoke(c, methodName);
            if (!found && options == SendMessageOptions.RequireReceiver)
                StandIn.Host.Log($"Error: SendMessage {methodName} has no receiver!");
        }

        /// <summary>
        /// Find and FindGameObjectWithTag use this list and compare the whole name; Unity's Find
        /// also walks a name containing '/' as a hierarchy path.
        /// </summary>
        static IEnumerable<GameObject> SceneObjects => LiveOf(typeof(GameObject)).Cast<GameObject>().Where(g => g.IsLive && g.activeInHierarchy);

        /// <summary>An active scene object by name.</summary>
        public static GameObject Find(string name) => SceneObjects.FirstOrDefault(g => g.name == name);

        /// <summary>An active scene object with the tag, or null.</summary>
        public static GameObject FindGameObjectWithTag(string tag) => SceneObjects.FirstOrDefault(g => g.tag == tag);
        /// <summary>
        /// An undefined tag here gives an empty array, whereas Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => SceneObjects.Where(g => g.tag == tag).ToArray();
    }

    /// <summary>Whether SendMessage logs an error when nothing receives it.</summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    /// <summary>A part attached to a GameObject.</summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
    }
}
