using System;
using System.Collections.Generic;

/// <summary>
/// Base of every event payload.
/// </summary>
[Serializable]
public class EventData
{
}

/// <summary>
/// A payload holding one value.
/// </summary>
public class EventData<T> : EventData
{
    public T Value { get; }

    public EventData(T value)
    {
        Value = value;
    }

    /// <summary>The value; default(T) for a null event.</summary>
    public static implicit operator T(EventData<T> data)
    {
        return data == null ? default : data.Value;
    }
}

/// <summary>
/// A payload holding two values.
/// </summary>
public class EventData<T1, T2> : EventData
{
    public T1 Value { get; }
    public T2 Value2 { get; }

    public EventData(T1 value, T2 value2)
    {
        Value = value;
        Value2 = value2;
    }
}

public class StringEvent : EventData<string>
{
    public StringEvent(string value) : base(value)
    {
    }
}

public class IntegerEvent : EventData<int>
{
    public IntegerEvent(int value) : base(value)
    {
    }
}

public class BoolEvent : EventData<bool>
{
    public BoolEvent(bool value) : base(value)
    {
    }
}

public class FloatEvent : EventData<float>
{
    public FloatEvent(float value) : base(value)
    {
    }
}

/// <summary>
/// Sent as "SetWord" to each word the text box spawns: the word's text after custom-tag processing
/// and its rich-text tags.
/// </summary>
public class ScrollInData : EventData
{
    public List<TagProcesser.TagInfo> Tags;
    public string Message;
}
