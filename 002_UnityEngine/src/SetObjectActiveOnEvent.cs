using UnityEngine; 
using System; 
using static ActionSystem.Action;

/// <summary>
/// Changes the active state of the supplied game object. 
/// Refer to the ActiveState enum.
/// </summary>
public class SetObjectActiveOnEvent : OnEvent
{
    public ActiveState State = ActiveState.Active;

    public enum ActiveState
    {
        Inactive = 0,
        Active   = 1
    }

    public GameObject TargetObj;

    public override void OnEventFunc(EventData data)
    {
        // A missing target is ignored.
        if(TargetObj != null)
        {
            TargetObj.SetActive(State == ActiveState.Active);
        }
    }

    /// <summary>
    /// True only for this exact class, so subclasses that target a component return false.
    /// </summary>
    protected virtual bool ShouldShowTargetObj()
    {
        return (GetType() == typeof(SetObjectActiveOnEvent));
    }
}
