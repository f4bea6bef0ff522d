/*
 * Applies the chosen CursorLockMode to the global cursor whenever the event fires.
 */
using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

public class SetCursorLockStateOnEvent : OnEvent
{
    public CursorLockMode LockState;

    public override void OnEventFunc(EventData data)
    {
        Cursor.lockState = LockState;
    }
}
