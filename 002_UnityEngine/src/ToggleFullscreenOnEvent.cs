using UnityEngine;
using static ActionSystem.Action;

/// <summary>
/// This toggles the game between fullscreen and windowed mode.
/// </summary>
public class ToggleFullscreenOnEvent : OnEvent
{
    public override void Awake()
    {
        base.Awake();
    }

    public override void OnEventFunc(EventData data)
    {
        // The switch takes effect at the end of the frame, not at once.
        Screen.fullScreen = !Screen.fullScreen;
    }

}
