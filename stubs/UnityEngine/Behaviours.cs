// Stand-in for the Unity engine (UnityEngine): Behaviour, MonoBehaviour, ScriptableObject and the life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        /// <summary>Changing it on an active object calls OnEnable/OnDisable.</summary>
        public bool enabled
        {
            get => enabledValue;
            set { if (enabledValue == value) return; enabledValue = value; LifeCycle.SyncComponent(this); }
        }

        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
    }

    /// <summary>Base of the game's scripts; its life-cycle methods are found by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Starts a coroutine, running it up to its first yield now; null on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy || destroyed)
            {
                Host.Log($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(c => c == routine);
        public void StopAllCoroutines() => Coroutines.Stop(c => c.Owner == this);
    }

    /// <summary>A data object that lives outside scenes.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Creates the object and runs its Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.Initialize(so);
            LifeCycle.Wake(so);
            return so;
        }
    }

    /// <summary>Calls life-cycle methods by name (private ones too), as the engine does.</summary>
    internal static class LifeCycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        /// <summary>Components met while a scene is being built; they wake when the build ends.</summary>
        internal static readonly List<Component> Pending = new List<Component>();

        /// <summary>The most derived parameterless method of that name.</summary>
        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethod);
            return methods[(type, name)] = m;
        }

        /// <summary>[DefaultExecutionOrder] of the type (0 without it).</summary>
        internal static int Order(Type type)
        {
            if (!orders.TryGetValue(type, out int order))
                orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            return order;
        }

        /// <summary>Calls the method if the object has it; an IEnumerator result runs as a coroutine. Exceptions are logged.</summary>
        internal static bool Invoke(Object target, string name)
        {
            MethodInfo m = Method(target.GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Host.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Wake(Object o)
        {
            o.awoken = o.isOn = true;
            Invoke(o, "Awake");
            Invoke(o, "OnEnable");
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
            => new[] { go }.Concat(go.transform.children.ToList().SelectMany(t => Subtree(t.gameObject)));

        /// <summary>Brings the components of the object and its children in line with their activation.</summary>
        internal static void Sync(GameObject go)
        {
            foreach (Component c in Subtree(go).SelectMany(g => g.components).OrderBy(c => Order(c.GetType())).ToList())
                SyncComponent(c);
        }

        /// <summary>Awake on first activation, then OnEnable/OnDisable when active-and-enabled changes.</summary>
        internal static void SyncComponent(Component c)
        {
            if (c.destroyed) return;
            if (SceneManagement.SceneInfo.Building != null)
            {
                Pending.Add(c);
                return;
            }
            GameObject go = c.gameObject;
            bool active = go.IsLive && go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Invoke(c, "Awake");
                active = !c.destroyed && go.IsLive && go.activeInHierarchy;
            }
            bool on = active && (c is not Behaviour b || b.enabled);
            if (on == c.isOn) return;
            c.isOn = on;
            if (!active && c is MonoBehaviour mb) mb.StopAllCoroutines();
            Invoke(c, on ? "OnEnable" : "OnDisable");
        }

        /// <summary>Wakes the components created during a scene build, in execution order.</summary>
        internal static void FlushPending()
        {
            List<Component> list = Pending.Distinct().OrderBy(c => Order(c.GetType())).ToList();
            Pending.Clear();
            list.ForEach(SyncComponent);
        }

        /// <summary>Destroys now: OnDisable, then OnDestroy (children too), then the object reads as null.</summary>
        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            List<Object> parts = o switch
            {
                GameObject g => Subtree(g).SelectMany(x => x.components.Cast<Object>().Append(x)).ToList(),
                _ => new List<Object> { o },
            };
            foreach (Object p in parts.Where(p => p.isOn))
            {
                p.isOn = false;
                if (p is MonoBehaviour mb) mb.StopAllCoroutines();
                Invoke(p, "OnDisable");
            }
            foreach (Object p in parts.Where(p => p.awoken))
                Invoke(p, "OnDestroy");
            foreach (Object p in parts)
            {
                p.destroyed = true;
                Object.Live.Remove(p.GetInstanceID());
            }
            if (o is GameObject go) go.transform.parent?.children.Remove(go.transform);
            else if (o is Component c) c.gameObject.components.Remove(c);
        }
    }
}
