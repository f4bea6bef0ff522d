using System;

/// <summary>
/// The saved JSON of one live component and the id that finds it again on load.
/// </summary>
[Serializable]
public struct SerializationPair
{
    public string Id;
    public string Json;

    public SerializationPair(string id, string json)
    {
        Id = id;
        Json = json;
    }
}
