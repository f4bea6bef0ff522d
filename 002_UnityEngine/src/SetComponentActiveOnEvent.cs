using UnityEngine; 
using static ActionSystem.Action;

/// <summary>
/// This script sets the active state of the selected component to the active state selected.
/// </summary>
public class SetComponentActiveOnEvent : SetObjectActiveOnEvent
{
    [HideInInspector]
    public Behaviour TargetComp;

    public override void OnEventFunc(EventData data)
    {
        // Only the component changes here; the inherited TargetObj is never used.
        if (TargetComp != null)
        {
            TargetComp.enabled = State == ActiveState.Active;
        }
    }
}
