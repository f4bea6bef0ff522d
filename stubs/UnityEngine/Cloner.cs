// Stand-in for the Unity engine (UnityEngine): which fields Unity serializes, and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Unity's serialization rules, shared by Instantiate and JsonUtility.</summary>
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject) };

        /// <summary>
        /// The serialized fields of a type: public or [SerializeField], not [NonSerialized], static or readonly,
        /// of a serializable type. Stand-in engine objects keep their state in any field not marked [NonSerialized].
        /// </summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out FieldInfo[] list)) return list;
            var result = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !bases.Contains(t); t = t.BaseType)
            {
                bool engineObject = t.Assembly == engine && typeof(Object).IsAssignableFrom(t);
                result.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (engineObject || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))));
            }
            return fields[type] = result.ToArray();
        }

        /// <summary>Primitives, strings, enums, Object references, [Serializable] classes and structs, and arrays or lists of these.</summary>
        internal static bool IsSerializable(Type t)
        {
            Type element = ElementType(t);
            if (element != null) return ElementType(element) == null && IsSerializable(element);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableValue(t);
        }

        /// <summary>A [Serializable] class or struct (not an engine object) that is written field by field.</summary>
        internal static bool IsSerializableValue(Type t)
            => !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false)
               && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && ElementType(t) == null
               && !t.Assembly.FullName.StartsWith("System");

        /// <summary>The element type of T[] or List&lt;T&gt;, else null.</summary>
        internal static Type ElementType(Type t)
            => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        /// <summary>A deep copy of a serialized value; Object references found in the map are replaced.</summary>
        internal static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object copy) ? copy : o;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
                    return array;
                case IList l when ElementType(value.GetType()) != null:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) list.Add(Copy(item, map));
                    return list;
                case IDictionary d:
                    var dict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in d) dict[e.Key] = Copy(e.Value, map);
                    return dict;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !type.IsValueType && !IsSerializableValue(type)) return value;
            object target = type.IsValueType ? value : New(type);
            CopyFields(value, target, map);
            return target;
        }

        /// <summary>A new instance through the parameterless constructor, or an uninitialised one without it.</summary>
        internal static object New(Type type)
            => type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);

        /// <summary>
        /// Fills the null serialized fields of a new script object as Unity does: strings empty, arrays and
        /// lists empty, [Serializable] classes new (to Unity's depth limit).
        /// </summary>
        internal static void Initialize(object target, int depth = 0)
        {
            if (target.GetType().Assembly == engine || depth > 7) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(target) != null || t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
                if (IsSerializableValue(t)) Initialize(value, depth + 1);
                f.SetValue(target, value);
            }
        }

        /// <summary>Copies the serialized fields, then calls the copy's OnAfterDeserialize, as Unity's deserialization does.</summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map));
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }

    /// <summary>Instantiate: copies a GameObject tree (or any other object) with references inside it remapped.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Action<Transform> place)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (source == null)
            {
                Object copy = (Object)SerializedFields.New(original.GetType());
                map[original] = copy;
                SerializedFields.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) LifeCycle.Wake(copy);
                return copy;
            }
            GameObject root = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
            {
                SerializedFields.CopyFields(pair.Key, pair.Value, map);
                if (pair.Key is Behaviour b) ((Behaviour)pair.Value).enabledValue = b.enabled;
            }
            root.name = source.name + "(Clone)";
            Transform t = root.transform;
            t.SetParentRaw(parent);
            if (parent == null && source.transform.parent != null)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            place?.Invoke(t);
            LifeCycle.Sync(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = source.tag,
                layer = source.layer,
                hideFlags = source.hideFlags,
            };
            go.activeSelfValue = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }
    }
}
