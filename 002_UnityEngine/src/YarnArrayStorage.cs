using System;
using System.Collections.Generic;
using UnityEngine;
using Yarn;

/// <summary>
/// Named lists of Yarn values. Unity cannot serialize the dictionary, so it is mirrored into a
/// list around serialization.
/// </summary>
[Serializable]
public class YarnArrayStorage : ISerializationCallbackReceiver
{
    [Serializable]
    struct NamedArray
    {
        public string Name;
        public List<Value> Values;
    }

    Dictionary<string, List<Value>> Arrays = new Dictionary<string, List<Value>>();

    [SerializeField] List<NamedArray> SerializedArrays = new List<NamedArray>();

    public void Clear()
    {
        Arrays.Clear();
        SerializedArrays.Clear();
    }

    public bool TryGetValue(string name, out List<Value> list)
    {
        return Arrays.TryGetValue(name, out list);
    }

    /// <summary>
    /// The stored list itself (changes to it are kept), or null when there is none.
    /// </summary>
    public List<Value> GetArray(string name)
    {
        Arrays.TryGetValue(name, out var list);
        return list;
    }

    /// <summary>
    /// Stores values (the list itself, not a copy) under name, replacing any earlier array.
    /// </summary>
    public void SetArray(string name, List<Value> values)
    {
        Arrays[name] = values;
    }

    /// <summary>
    /// includeSerialized does not change the outcome; the serialized list is rebuilt on every
    /// save.
    /// </summary>
    public void RemoveArray(string name, bool includeSerialized)
    {
        Arrays.Remove(name);
    }

    public void OnBeforeSerialize()
    {
        SerializedArrays.Clear();
        foreach (var pair in Arrays)
        {
            SerializedArrays.Add(new NamedArray { Name = pair.Key, Values = pair.Value });
        }
    }

    public void OnAfterDeserialize()
    {
        Arrays.Clear();
        foreach (var array in SerializedArrays)
        {
            Arrays[array.Name] = array.Values;
        }
        SerializedArrays.Clear();
    }

    /// <summary>
    /// The array named "[$][Holder.]Name" ("CC." is the current character), or null when the
    /// holder or the array does not exist.
    /// </summary>
    public static List<Value> GetYarnArrayFromName(string name)
    {
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        return storage?.GetArray(name);
    }

    public static List<Value> GetOrAddYarnArray(string name)
    {
        return GetYarnArrayFromName(name) ?? AddYarnArray(name);
    }

    /// <summary>
    /// Stores list (a new empty one when null) under name, replacing any earlier array, and
    /// returns the stored list.
    /// </summary>
    public static List<Value> AddYarnArray(string name, List<Value> list = null)
    {
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        list ??= new List<Value>();
        storage.SetArray(name, list);
        return list;
    }

    public static void RemoveYarnArray(string name)
    {
        var storage = VariableStorageManager.GetYarnArrayStorageFromName(name, out name);
        storage.RemoveArray(name, true);
    }
}
