using UnityEngine; 
using UnityEngine.EventSystems; 

/// <summary>
/// This class dispatches most of the mouse events to the event system.
/// This includes mouse enter, exit, drag, down, and up.
/// </summary>
public class DispatchMouseEvents : MonoBehaviour
{
    /// <summary> Determines if something should block mouse interaction. </summary>
    public bool BlockedByUI = true;
    /// <summary>
    /// The UI check is made only on enter and over; exit, down, up, up-as-button and drag reuse
    /// this stored result.
    /// </summary>
    public bool Blocked { get; private set; }

    protected virtual void OnMouseEnter()
    {
        Blocked = IsMouseBlocked();

        if (!Blocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseEnter, null);
        }
    }

    protected virtual void OnMouseExit()
    {
        if(!Blocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseExit, null);
        }
        Blocked = false;
    }

    protected virtual void OnMouseDown()
    {
        if (!Blocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseDown, null);
        }
    }

    protected virtual void OnMouseUp()
    {
        if (!Blocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseUp, null);
        }
    }
    protected virtual void OnMouseUpAsButton()
    {
        if (!Blocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseUpAsButton, null);
        }
    }
    protected virtual void OnMouseOver()
    {
        // When UI starts or stops covering the pointer while it stays over the collider, a
        // matching exit or enter is sent.
        bool nowBlocked = IsMouseBlocked();

        //Dispatch the appropriate enter and exit events if we've changed.
        if(Blocked && !nowBlocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseEnter, null);
        }else if(!Blocked && nowBlocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseExit, null);
        }

        Blocked = nowBlocked;
        if (!Blocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseOver, null);
        }
    }

    protected virtual void OnMouseDrag()
    {
        if(!Blocked)
        {
            EventSystem.DispatchEvent(gameObject, Events.MouseDrag, null);
        }
    }

    public virtual bool IsMouseBlocked()
    {
        // With no UI EventSystem in the scene nothing blocks. The full name keeps Unity's
        // EventSystem apart from the project's own EventSystem.
        return ((BlockedByUI) && UnityEngine.EventSystems.EventSystem.current?.IsPointerOverGameObject() == true);
    }
}
