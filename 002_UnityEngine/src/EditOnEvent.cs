using ActionSystem;
using UnityEngine;

/// <summary>
/// Base of the OnEvent components that edit their object through an action sequence. The outgoing
/// events are not sent automatically: DispatchEvents sends them when the event arrives, and with
/// DispatchOnFinish the subclass sends them at the end of its sequence.
/// </summary>
public abstract class EditOnEvent : OnEvent
{
    /// <summary>Send the outgoing events when the event arrives.</summary>
    public bool DispatchEvents = true;

    /// <summary>Send the outgoing events when the sequence finishes instead.</summary>
    public bool DispatchOnFinish;

    protected EditOnEvent()
    {
        DelayedDispatch = true;
    }

    /// <summary>The group new sequences go into: this object's own.</summary>
    public ActionGroup Actions => GetActions();

    /// <summary>The action group of c's object, or of this one.</summary>
    protected ActionGroup GetActions(Component c = null)
    {
        return ActionExtensions.GetActions(c ? c : this);
    }

    /// <summary>The last step of OnEventFunc on the sequence path: sends the outgoing events now
    /// when DispatchEvents is set and they are not left for the end of the sequence.</summary>
    protected void EditChecks(ActionSequence seq)
    {
        if (DispatchEvents && !DispatchOnFinish)
        {
            DispatchEvent();
        }
    }
}
