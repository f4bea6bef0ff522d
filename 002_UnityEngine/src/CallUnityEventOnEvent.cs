using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Invokes a UnityEvent when the event is received.
/// </summary>
public class CallUnityEventOnEvent : OnEvent
{
    public UnityEvent Event;
    public override void OnEventFunc(EventData data)
    {
        // The event data is ignored, and listeners receive no arguments.
        Event.Invoke();
    }
}
