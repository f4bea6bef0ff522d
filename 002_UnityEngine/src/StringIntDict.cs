using System;
using System.Collections.Generic;

/// <summary>
/// A saveable string to int dictionary (e.g. visit counts of Yarn nodes).
/// </summary>
[Serializable]
public class StringIntDict : SerializableDictionary<string, int>
{
    public StringIntDict(Dictionary<string, int> dict) : base(dict) { }
}
