/*
 * On event, sets cursor visibility to CursorVisible, whatever its current state.
 */
using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

public class SetCursorVisibilityOnEvent : OnEvent
{
    public bool CursorVisible = true;

    public override void OnEventFunc(EventData data)
    {
        Cursor.visible = CursorVisible;
    }
}
