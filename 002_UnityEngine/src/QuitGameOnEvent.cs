/*
 * Quits the application on event; Application.Quit does nothing in the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static ActionSystem.Action;

public class QuitGameOnEvent : OnEvent
{
    public override void OnEventFunc(EventData data)
    {
        Application.Quit();
    }
}
