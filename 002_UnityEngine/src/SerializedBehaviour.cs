using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A component whose live instances are saved and restored together. Each instance is known by
/// its path in the hierarchy (e.g. "Room/Nodes/Left"), so the same scene object picks up its
/// data after a reload.
/// </summary>
public abstract class SerializedBehaviour<T> : MonoBehaviour where T : SerializedBehaviour<T>
{
    static readonly List<T> Instances = new List<T>();

    string Id
    {
        get
        {
            string path = name;
            for (var parent = transform.parent; parent; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            return path;
        }
    }

    protected virtual void Awake()
    {
        Instances.Add((T)this);
    }

    protected virtual void OnDestroy()
    {
        Instances.Remove((T)this);
    }

    /// <summary>
    /// This component's id and its serialized fields as JSON.
    /// </summary>
    public virtual SerializationPair Serialize()
    {
        return new SerializationPair(Id, JsonUtility.ToJson(this));
    }

    /// <summary>
    /// Overwrites this component's serialized fields from saved JSON.
    /// </summary>
    public virtual void Deserialize(SerializationPair data)
    {
        JsonUtility.FromJsonOverwrite(data.ObjectData, this);
    }

    /// <summary>
    /// Saves every live instance, in the order they woke.
    /// </summary>
    public static List<SerializationPair> GetSerializedObjects()
    {
        return Instances.ConvertAll(instance => instance.Serialize());
    }

    /// <summary>
    /// Gives each pair to the live instance with the same id; instances sharing an id take the
    /// pairs in order. Pairs without an instance are skipped.
    /// </summary>
    public static void DeserializeObjects(List<SerializationPair> pairs)
    {
        var unmatched = new List<T>(Instances);
        foreach (var pair in pairs)
        {
            int index = unmatched.FindIndex(instance => instance.Id == pair.Name);
            if (index < 0)
            {
                continue;
            }
            var instance = unmatched[index];
            unmatched.RemoveAt(index);
            instance.Deserialize(pair);
        }
    }
}
