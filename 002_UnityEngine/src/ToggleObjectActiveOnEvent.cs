using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

/// <summary>
/// Toggles the active state of the supplied game object.
/// If the game object is active, it becomes inactive. If it's inactive,
/// it becomes active.
/// </summary>
public class ToggleObjectActiveOnEvent : OnEvent
{
    public GameObject TargetObj;

    public override void OnEventFunc(EventData data)
    {
        if(TargetObj != null)
        {
            // activeSelf is flipped rather than activeInHierarchy, so a child under an inactive
            // parent still changes its own flag.
            TargetObj.SetActive(!TargetObj.activeSelf);
        }
    }
}
