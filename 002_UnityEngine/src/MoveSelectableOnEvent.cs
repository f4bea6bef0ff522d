/*
 * Moves UI selection to NextSelectable when the event fires, but only while this object's
 * Selectable is selected, so elements that are not selected ignore the event.
 */
using UnityEngine;

using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class MoveSelectableOnEvent : OnEvent
{
    public Selectable NextSelectable;

    Selectable ThisSelectable;
    public override void Awake()
    {
        base.Awake();
        ThisSelectable = GetComponent<Selectable>();
    }
    public override void OnEventFunc(EventData data)
    {
        if(!ThisSelectable || !ThisSelectable.IsSelected())
        {
            return;
        }

        if (NextSelectable)
        {
            NextSelectable.Select();
        }
    }


}
