using static ActionSystem.Action;
using UnityEngine; 
using UnityEngine.EventSystems; 
using Object = UnityEngine.Object; 

/// <summary>
/// This toggles the game between fullscreen and windowed mode.
/// </summary>
public class ToggleScreenModeOnEvent : OnEvent
{
    public override void Awake()
    {
        base.Awake();
    }

    public override void OnEventFunc(EventData data)
    {
        // Same behaviour as ToggleFullscreenOnEvent; the change applies at the end of the frame.
        Screen.fullScreen = !Screen.fullScreen;
    }
}
