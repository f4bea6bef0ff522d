// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent with persistent (serialized) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Unity's enum also has EditorAndRuntime = 1, which this stub leaves out.
    /// </summary>
    public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

    /// <summary>What a persistent call passes: the event's own arguments, nothing, or one stored argument.</summary>
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// <summary>The stored argument of a persistent call.</summary>
    [Serializable]
    public class ArgumentCache
    {
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;
    }

    /// <summary>A listener saved with the scene: a method (or property setter "set_X") on a target object.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal ArgumentCache m_Arguments = new ArgumentCache();
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        internal void Invoke(object[] eventArgs, Type[] eventTypes)
        {
            if (m_CallState == UnityEventCallState.Off || m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
            var a = m_Arguments ?? new ArgumentCache();
            object[] args = m_Mode switch
            {
                PersistentListenerMode.EventDefined => eventArgs,
                PersistentListenerMode.Void => new object[0],
                PersistentListenerMode.Object => new object[] { a.m_ObjectArgument == null ? null : a.m_ObjectArgument },
                PersistentListenerMode.Int => new object[] { a.m_IntArgument },
                PersistentListenerMode.Float => new object[] { a.m_FloatArgument },
                PersistentListenerMode.String => new object[] { a.m_StringArgument },
                _ => new object[] { a.m_BoolArgument },
            };
            Type[] types = m_Mode == PersistentListenerMode.EventDefined ? eventTypes : args.Select(o => o?.GetType()).ToArray();
            for (var t = m_Target.GetType(); t != null; t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == m_MethodName && Fits(m.GetParameters(), types));
                if (method == null) continue;
                method.Invoke(method.IsStatic ? null : m_Target, BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
        }

        /// <summary>Whether each argument type (null: a null reference) can be passed to its parameter.</summary>
        static bool Fits(ParameterInfo[] parameters, Type[] types) => parameters.Length == types.Length
            && parameters.Zip(types, (p, a) => a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsAssignableFrom(a)).All(ok => ok);
    }

    [Serializable]
    public class PersistentCallGroup
    {
        [SerializeField] internal List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    /// <summary>Calls its persistent listeners, then the ones added at run time (those are not serialized).</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        [NonSerialized] List<Delegate> m_RuntimeCalls;

        List<PersistentCall> Persistent => (m_PersistentCalls ??= new PersistentCallGroup()).m_Calls ??= new List<PersistentCall>();
        List<Delegate> Runtime => m_RuntimeCalls ??= new List<Delegate>();

        public int GetPersistentEventCount() => Persistent.Count;

        public void SetPersistentListenerState(int index, UnityEventCallState state) => Persistent[index].m_CallState = state;

        protected void Add(Delegate call) => Runtime.Add(call);

        protected void Remove(Delegate call) => Runtime.RemoveAll(call.Equals);

        /// <summary>Runs the persistent calls and returns the runtime listeners to call after them.</summary>
        protected Delegate[] InvokePersistent(object[] args, Type[] types)
        {
            var runtime = Runtime.ToArray();
            foreach (var call in Persistent.ToArray()) call.Invoke(args, types);
            return runtime;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// This stub gives the argument-less event no RemoveListener, and no event here has
        /// RemoveAllListeners, though Unity's UnityEvent has both, so a listener added here can't
        /// be taken off again.
        /// </summary>
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in InvokePersistent(new object[0], Type.EmptyTypes)) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in InvokePersistent(new object[] { arg0 }, new[] { typeof(T0) })) call(arg0);
        }
    }

    /// <summary>
    /// Unity's two-argument UnityEvent has AddListener and RemoveListener, but this stub has
    /// neither, so from outside only persistent calls ever run when it is invoked.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in InvokePersistent(new object[] { arg0, arg1 }, new[] { typeof(T0), typeof(T1) })) call(arg0, arg1);
        }
    }
}
