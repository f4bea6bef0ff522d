using UnityEngine;

/// <summary>
/// Base of the "do something when an event arrives" components. Listens for _ListenEventName on
/// the listen target, runs OnEventFunc with the event's data, then sends its outgoing events
/// (unless DelayedDispatch). It keeps listening while disabled.
/// </summary>
public abstract class OnEvent : MonoBehaviour
{
    [SerializeField]
    protected Events _ListenEventName = Events.DefaultEvent;

    /// <summary>The object whose event is listened for; empty means this object.</summary>
    [SerializeField]
    protected GameObject _ListenTarget;

    /// <summary>Listen on Game.GameSession instead, for global events.</summary>
    [SerializeField]
    protected bool _ListenToGameSession;

    /// <summary>Events sent by DispatchEvent.</summary>
    [SerializeField]
    protected Events[] _DispatchEventNames = new Events[0];

    /// <summary>The object the outgoing events are sent on; empty means this object.</summary>
    [SerializeField]
    protected GameObject _DispatchTarget;

    /// <summary>Send the outgoing events on Game.GameSession instead.</summary>
    [SerializeField]
    protected bool _DispatchToGameSession;

    /// <summary>True: the component calls DispatchEvent itself instead of after OnEventFunc.</summary>
    protected bool DelayedDispatch;

    /// <summary>Sent with the outgoing events.</summary>
    protected EventData Data;

    private GameObject ConnectedTarget;

    public virtual void Awake()
    {
        Listen();
    }

    public virtual void Start()
    {
        Listen();
    }

    /// <summary>Connects once, so a subclass that skips base.Awake or base.Start still listens.</summary>
    private void Listen()
    {
        if (ConnectedTarget)
        {
            return;
        }
        ConnectedTarget = _ListenToGameSession ? Game.GameSession : _ListenTarget ? _ListenTarget : gameObject;
        EventSystem.Connect(ConnectedTarget, _ListenEventName, OnEventReceived);
    }

    private void OnEventReceived(EventData data)
    {
        OnEventFunc(data);
        if (!DelayedDispatch)
        {
            DispatchEvent();
        }
    }

    /// <summary>Runs on each dispatch of the listened event, with its data.</summary>
    public virtual void OnEventFunc(EventData data)
    {
    }

    /// <summary>Sends the outgoing events with Data.</summary>
    public void DispatchEvent()
    {
        GameObject target = _DispatchToGameSession ? Game.GameSession : _DispatchTarget ? _DispatchTarget : gameObject;
        foreach (Events name in _DispatchEventNames)
        {
            EventSystem.DispatchEvent(target, name, Data);
        }
    }
}
