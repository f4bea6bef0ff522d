using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A snapshot of a dictionary as key and value lists, which JsonUtility can save.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue>
{
    [SerializeField] List<TKey> Keys = new List<TKey>();
    [SerializeField] List<TValue> Values = new List<TValue>();

    public SerializableDictionary(Dictionary<TKey, TValue> dict)
    {
        foreach (var pair in dict)
        {
            Keys.Add(pair.Key);
            Values.Add(pair.Value);
        }
    }

    public Dictionary<TKey, TValue> ToDictionary()
    {
        var dict = new Dictionary<TKey, TValue>(Keys.Count);
        for (int i = 0; i < Keys.Count; i++)
        {
            dict[Keys[i]] = Values[i];
        }
        return dict;
    }
}
