/*
 * Stores a list of Unity objects as name and JSON pairs, because the objects themselves are not
 * serialized. Before serialization, each object in ObjectList becomes a pair in ObjectData. After
 * deserialization, each pair is matched back to a live object and its JSON is written over that
 * object, then the pairs are dropped. Subclasses change how objects are found and how they are
 * turned to and from JSON.
 */
using System.Collections.Generic;
using Serialization;
using UnityEngine;

[System.Serializable]
public class ObjectSerializer<T> : ISerializationCallbackReceiver where T : Object
{
    [System.NonSerialized]
    public List<T> ObjectList = new List<T>();

    [SerializeField] 
    public List<NameObjectPair> ObjectData = new List<NameObjectPair>();

    [SerializeField] 
    protected FileVersion Version;

    #region Methods

    public virtual void OnAfterDeserialize()
    {
        foreach (var dataPair in ObjectData)
        {
            T obj = GetObjectForData(dataPair);
            // A pair with no matching object, or one whose object is destroyed, is skipped without
            // error.
            if (obj)
                DeserializeObject(dataPair.ObjectData, obj);
        }

        // Pairs are cleared once applied, so the same data is never written over the objects
        // twice.
        ObjectData.Clear();
    }

    public virtual T GetObjectForData(NameObjectPair dataPair)
    {
        foreach (var obj in ObjectList)
        {
            // The first object with a matching name wins; if two share a name, the later one never
            // receives data.
            if (obj.name == dataPair.Name)
                return obj;
        }

        return default;
    }

    public virtual void OnBeforeSerialize()
    {
        ObjectData.Clear();

        foreach (var obj in ObjectList)
        {
            ObjectData.Add(new NameObjectPair(obj.name, SerializeObject(obj)));
        }
    }

    public virtual string SerializeObject(T obj)
    {
        return JsonUtility.ToJson(obj, false);
    }

    public virtual void DeserializeObject(string data, T objToOverwrite)
    {
        JsonUtility.FromJsonOverwrite(data, objToOverwrite);
    }

    public virtual T DeserializeObjectCopy(string data)
    {
        return JsonUtility.FromJson<T>(data);
    }

    #endregion
}
