using UnityEngine; 
using static ActionSystem.Action;

/// <summary>
/// This script toggles the active state of a component. If the component is active, it becomes
/// inactive. If it's inactive, it becomes active.
/// </summary>
public class ToggleComponentActiveOnEvent : SetObjectActiveOnEvent
{
    /// <summary>
    /// Inherits State and TargetObj but uses neither; only TargetComp's enabled flag is flipped.
    /// </summary>
    public Behaviour TargetComp;

    public override void OnEventFunc(EventData data)
    {
        if (TargetComp != null)
        {
            TargetComp.enabled = !TargetComp.enabled;
        }
    }
}
