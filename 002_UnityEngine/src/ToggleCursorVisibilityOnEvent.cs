/*
 * Flips the system cursor between shown and hidden on each event.
 */
using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

public class ToggleCursorVisibilityOnEvent : OnEvent
{
    public override void OnEventFunc(EventData data)
    {
        Cursor.visible = !Cursor.visible;
    }
}
