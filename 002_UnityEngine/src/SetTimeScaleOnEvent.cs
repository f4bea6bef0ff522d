using UnityEngine; 
using static ActionSystem.Action;

/// <summary>
/// This sets the timescale of the game to the timescale value.
/// </summary>
public class SetTimeScaleOnEvent : OnEvent
{
    [Range(0, 100)]
    public float TimeScale;

    public override void OnEventFunc(EventData data)
    {
        // Zero pauses scaled time; Update still runs and unscaled time keeps advancing.
        Time.timeScale = TimeScale;
    }

}
