using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Named events on GameObjects. A dispatch calls the handlers connected to that object and name at
/// once, in the order they were connected. Game.GameSession carries the global events.
/// </summary>
public static class EventSystem
{
    private class Handler
    {
        /// <summary>The delegate the caller connected; Disconnect matches against it.</summary>
        public Delegate Original;
        public Action<EventData> Call;
        public bool Removed;
    }

    private static readonly ConditionalWeakTable<GameObject, Dictionary<string, List<Handler>>> Handlers =
        new ConditionalWeakTable<GameObject, Dictionary<string, List<Handler>>>();

    private static List<Handler> GetList(GameObject target, Events name, bool create)
    {
        if (target == null || name.Name == null)
        {
            return null;
        }
        Dictionary<string, List<Handler>> byName;
        if (create)
        {
            byName = Handlers.GetOrCreateValue(target);
        }
        else if (!Handlers.TryGetValue(target, out byName))
        {
            return null;
        }
        if (!byName.TryGetValue(name.Name, out var list) && create)
        {
            byName[name.Name] = list = new List<Handler>();
        }
        return list;
    }

    private static void Add(GameObject target, Events name, Delegate original, Action<EventData> call)
    {
        GetList(target, name, true)?.Add(new Handler { Original = original, Call = call });
    }

    private static void Remove(GameObject target, Events name, Predicate<Handler> match)
    {
        var list = GetList(target, name, false);
        if (list == null)
        {
            return;
        }
        foreach (Handler handler in list)
        {
            handler.Removed |= match(handler);
        }
        list.RemoveAll(h => h.Removed);
    }

    /// <summary>
    /// Adds a handler for the event on target. A dispatch runs over a copy of the handler list, so a
    /// handler added while the event is being dispatched (cloneIfInUse or not) first runs on the
    /// next dispatch.
    /// </summary>
    public static void Connect(this GameObject target, Events name, Action<EventData> handler, bool cloneIfInUse = false)
    {
        Add(target, name, handler, handler);
    }

    /// <summary>Adds a handler that ignores the event's data.</summary>
    public static void Connect(this GameObject target, Events name, Action handler, bool cloneIfInUse = false)
    {
        Add(target, name, handler, _ => handler());
    }

    /// <summary>Removes the handler (equal delegate); nothing happens if it is not connected.</summary>
    public static void Disconnect(this GameObject target, Events name, Action<EventData> handler)
    {
        Remove(target, name, h => h.Original.Equals(handler));
    }

    /// <summary>Removes every handler of the event whose delegate belongs to owner.</summary>
    public static void Disconnect(this GameObject target, Events name, object owner)
    {
        Remove(target, name, h => h.Original.Target == owner);
    }

    /// <summary>
    /// Calls the handlers of the event on target with data. Handlers removed during the dispatch are
    /// skipped, and handlers whose owner was destroyed are dropped. A null or destroyed target does
    /// nothing.
    /// </summary>
    public static void DispatchEvent(this GameObject target, Events name, EventData data = null)
    {
        var list = GetList(target, name, false);
        if (list == null)
        {
            return;
        }
        foreach (Handler handler in list.ToArray())
        {
            if (handler.Removed)
            {
                continue;
            }
            if (handler.Original.Target is UnityEngine.Object owner && owner == null)
            {
                handler.Removed = true;
                list.Remove(handler);
                continue;
            }
            handler.Call(data);
        }
    }

    /// <summary>Same as Connect.</summary>
    public static void EventConnect(GameObject target, Events name, Action<EventData> handler)
    {
        Connect(target, name, handler);
    }

    /// <summary>Same as DispatchEvent.</summary>
    public static void EventSend(GameObject target, Events name, EventData data)
    {
        DispatchEvent(target, name, data);
    }
}
