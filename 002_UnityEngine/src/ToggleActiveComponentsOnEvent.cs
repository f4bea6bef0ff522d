using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

/// <summary>
/// Toggles the active state of any Behaviour (component) attached
/// to a game object.
/// </summary>
public class ToggleActiveComponentsOnEvent : OnEvent
{
    public override void OnEventFunc(EventData data)
    {
        // This component is among them, so the first toggle disables it too.
        var components = GetComponents<Behaviour>();

        foreach(Behaviour c in components)
        {
            c.enabled = !c.enabled;
        }
    }
}
