// Stand-in for the Unity engine (UnityEngine): JsonUtility with Unity's serialization rules (JSON text by Newtonsoft.Json).
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Lets a serialized type prepare before it is written and fix up after it is read.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>
    /// Writes and reads the serialized fields of an object as JSON: public and [SerializeField] fields, [Serializable]
    /// classes and structs, arrays and lists, enums as numbers, Object references as {"instanceID": n}.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var text = new StringWriter();
            using var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 };
            WriteObject(obj).WriteTo(writer);
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            return ReadObject(Parse(json), SerializedFields.New(type));
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => ReadObject(Parse(json), objectToOverwrite);

        static JObject Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }

        internal static JObject WriteObject(object obj)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var o = new JObject();
            foreach (FieldInfo f in SerializedFields.Fields(obj.GetType()))
                o[f.Name] = Write(f.GetValue(obj), f.FieldType);
            return o;
        }

        static JToken Write(object value, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return new JObject { ["instanceID"] = value is Object o && o != null ? o.GetInstanceID() : 0 };
            if (type == typeof(string)) return new JValue((string)value ?? "");
            if (type.IsEnum) return new JValue(Convert.ToInt64(value));
            if (type.IsPrimitive) return new JValue(value);
            Type element = SerializedFields.ElementType(type);
            if (element != null)
            {
                var array = new JArray();
                foreach (object item in (IEnumerable)value ?? Array.Empty<object>()) array.Add(Write(item, element));
                return array;
            }
            return WriteObject(value ?? SerializedFields.New(type));
        }

        /// <summary>Sets the fields present in the JSON; others keep their values. Calls OnAfterDeserialize last.</summary>
        internal static object ReadObject(JObject json, object target)
        {
            foreach (FieldInfo f in SerializedFields.Fields(target.GetType()))
                if (json.TryGetValue(f.Name, out JToken token))
                    f.SetValue(target, Read(token, f.FieldType, f.GetValue(target)));
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        static object Read(JToken token, Type type, object existing)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                // A reference written as {"asset": key} is loaded through StandIn.Assets in this
                // stub, which Unity's JsonUtility does not do; it reads Object references only by
                // their instanceID.
                Object found = token["asset"] is JToken key ? StandIn.Assets.Load((string)key, type)
                    : Object.Live.TryGetValue((int?)token["instanceID"] ?? 0, out Object o) ? o : null;
                return type.IsInstanceOfType(found) ? found : null;
            }
            if (type.IsEnum) return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (long)token);
            if (type.IsPrimitive || type == typeof(string)) return token.ToObject(type);
            Type element = SerializedFields.ElementType(type);
            if (element != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(element));
                foreach (JToken item in (JArray)token) list.Add(Read(item, element, null));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            return token is JObject json ? ReadObject(json, existing ?? SerializedFields.New(type)) : existing;
        }
    }
}
