using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

/// <summary>
/// This script changes the visibility of the gameobject the components is attached to.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class SetVisiblityOnEvent : OnEvent
{
    public bool SetVisible = false;

    private Renderer Renderer;

    public override void Awake()
    {
        base.Awake();

        Renderer = GetComponent<Renderer>();
    }

    public override void OnEventFunc(EventData data)
    {
        // Only the first Renderer found is switched; the object stays active, so its scripts and
        // colliders keep running.
        Renderer.enabled = SetVisible;
    }
}
