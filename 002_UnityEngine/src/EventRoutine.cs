using System;
using UnityEngine;

/// <summary>
/// "When this event next fires on that object, run this": listens for one event and runs its
/// callback, then stops listening unless KeepAlive. Every routine is also killed by
/// "CullEventRoutines" on the game session (sent when a save is loaded).
/// </summary>
public class EventRoutine
{
    protected Action<EventRoutine> Callback;
    private readonly Events Name;

    public GameObject ListenTarget { get; }

    /// <summary>True: stays connected after running its callback.</summary>
    public bool KeepAlive { get; set; }

    /// <summary>Connects to name on listenTarget unless name is null; func may be null.</summary>
    public EventRoutine(GameObject listenTarget, Events name, Action func, bool keepAlive, bool cloneIfInUse)
    {
        ListenTarget = listenTarget;
        Name = name;
        KeepAlive = keepAlive;
        if (func != null)
        {
            Callback = _ => func();
        }
        EventSystem.Connect(listenTarget, name, OnEventFunc, cloneIfInUse);
        EventSystem.Connect(Game.GameSession, "CullEventRoutines", OnCull);
    }

    /// <summary>A one-shot (unless keepAlive) routine running func.</summary>
    public static EventRoutine Create(GameObject target, Events name, Action func, bool keepAlive = false, bool cloneIfInUse = false)
    {
        return new EventRoutine(target, name, func, keepAlive, cloneIfInUse);
    }

    /// <summary>A one-shot (unless keepAlive) routine running func with itself.</summary>
    public static EventRoutine Create(GameObject target, Events name, Action<EventRoutine> func, bool keepAlive = false, bool cloneIfInUse = false)
    {
        return new EventRoutine(target, name, null, keepAlive, cloneIfInUse) { Callback = func };
    }

    /// <summary>Kills the routine first unless KeepAlive, so it cannot fire twice, then runs the callback.</summary>
    protected void OnEventFunc(EventData data)
    {
        if (!KeepAlive)
        {
            KillRoutine();
        }
        Callback?.Invoke(this);
    }

    private void OnCull(EventData data)
    {
        KillRoutine();
    }

    /// <summary>Stops listening; calling it again does nothing.</summary>
    public virtual void KillRoutine()
    {
        EventSystem.Disconnect(ListenTarget, Name, this);
        EventSystem.Disconnect(Game.GameSession, "CullEventRoutines", this);
    }
}

/// <summary>
/// An EventRoutine carrying a value for its callback.
/// </summary>
public class EventRoutine<T> : EventRoutine
{
    public T StoredData { get; set; }

    private EventRoutine(GameObject target, Events name) : base(target, name, null, false, false)
    {
    }

    /// <summary>A one-shot routine running func with itself.</summary>
    public static EventRoutine<T> Create(GameObject target, Events name, Action<EventRoutine> func, T storedData)
    {
        return new EventRoutine<T>(target, name) { Callback = func, StoredData = storedData };
    }
}

/// <summary>
/// A reusable recipe for an EventRoutine&lt;T&gt;.
/// </summary>
public class EventRoutineInfo<T>
{
    private readonly Events Name;

    public GameObject ListenTarget { get; set; }
    public Action<EventRoutine> Callback { get; set; }
    public T StoredData { get; set; }

    public EventRoutineInfo(GameObject listenTarget, Events name, Action<EventRoutine> callback, T storedData)
    {
        ListenTarget = listenTarget;
        Name = name;
        Callback = callback;
        StoredData = storedData;
    }

    /// <summary>A one-shot routine on ListenTarget with the callback and data.</summary>
    public EventRoutine<T> CreateRoutine()
    {
        return EventRoutine<T>.Create(ListenTarget, Name, Callback, StoredData);
    }
}
