/*
 * Names an event by a string, which converts to it implicitly. Two names are equal when their
 * strings are equal. The static fields are the names the game sends, grouped by who sends them.
 */
using System;

/// <summary>
/// The name of an event. Any string converts to it; a null name means no event.
/// </summary>
[Serializable]
public struct Events : IEquatable<Events>
{
    public string Name;

    public Events(string name)
    {
        Name = name;
    }

    /// <summary>
    /// A null string gives a name whose Name is null. EventSystem's lookup returns null for it, so
    /// a connect or dispatch with that name does nothing.
    /// </summary>
    public static implicit operator Events(string name)
    {
        return new Events(name);
    }

    public bool Equals(Events other)
    {
        // String == compares ordinally and is case-sensitive, so "update" does not equal Update.
        // Two null names are equal.
        return Name == other.Name;
    }

    public override bool Equals(object obj)
    {
        return obj is Events other && Equals(other);
    }

    public override int GetHashCode()
    {
        // A null name hashes to 0, which matches Equals treating any two null names as equal.
        return Name == null ? 0 : Name.GetHashCode();
    }

    public override string ToString()
    {
        // Returns null for a null name.
        return Name;
    }

    public static readonly Events DefaultEvent = "DefaultEvent";

    // Sent on an object by DispatchInitializationEvents.
    public static readonly Events Create = "Create";
    public static readonly Events Start = "Start";
    public static readonly Events OnEnable = "OnEnable";
    public static readonly Events OnDisable = "OnDisable";
    public static readonly Events Destroy = "Destroy";

    // Sent on an object by DispatchMouseEvents.
    public static readonly Events MouseEnter = "MouseEnter";
    public static readonly Events MouseExit = "MouseExit";
    public static readonly Events MouseDown = "MouseDown";
    public static readonly Events MouseUp = "MouseUp";
    public static readonly Events MouseUpAsButton = "MouseUpAsButton";
    public static readonly Events MouseOver = "MouseOver";
    public static readonly Events MouseDrag = "MouseDrag";

    // Sent every frame on Game.GameSession.
    public static readonly Events Update = "Update";
    public static readonly Events LateUpdate = "LateUpdate";

    public static readonly Events LineStarted = "LineStarted";
    public static readonly Events NextPage = "NextPage";
    public static readonly Events DialogueClosed = "DialogueClosed";
    public static readonly Events RoomLoaded = "RoomLoaded";
    public static readonly Events PreRoomLoaded = "PreRoomLoaded";
    public static readonly Events PostRoomLoaded = "PostRoomLoaded";
    public static readonly Events TimePassed = "TimePassed";
}
