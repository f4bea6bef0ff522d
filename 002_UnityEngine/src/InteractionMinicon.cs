/*
 * Reacts to pointer events on this object's collider by dispatching SetMinicon on the game
 * session. The enter sprite is sent on hover or release, the mouse-down sprite on press, and null
 * on exit. When SetOffsetFromPivot is on, MouseMinicon's pivot is set from the same sprite, and
 * its raycast-target flag is set while inside.
 */
using UnityEngine;

public class InteractionMinicon : MonoBehaviour
{
    public Sprite MouseEnterSprite;
    public Sprite MouseDownSprite;

    public bool SetOffsetFromPivot = true;
    public bool MiniconIsRaycastTarget = true;

    /// <summary>
    /// Tracks whether the pointer is over this object, so a release after leaving does not bring
    /// back the enter sprite.
    /// </summary>
    bool MouseInside = false;

    private void OnMouseEnter()
    {
        MouseInside = true;
        MouseMinicon.MiniconIsRaycastTarget = MiniconIsRaycastTarget;

        // Covers entering with the button already held, such as dragging in from elsewhere.
        if (InputManager.IsMouseDown(Mouse.LEFT) == true)
        {
            EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(MouseDownSprite));

            if (SetOffsetFromPivot == true)
                MouseMinicon.SetPivot(MouseDownSprite);
        }
        else
        {
            EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(MouseEnterSprite));

            if (SetOffsetFromPivot == true)
                MouseMinicon.SetPivot(MouseEnterSprite);
        }
    }

    private void OnMouseDown()
    {
        EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(MouseDownSprite));

        if (SetOffsetFromPivot == true)
            MouseMinicon.SetPivot(MouseDownSprite);
    }

    private void OnMouseUp()
    {
        if (MouseInside == false)
            return;

        EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(MouseEnterSprite));

        if (SetOffsetFromPivot == true)
            MouseMinicon.SetPivot(MouseEnterSprite);
    }

    private void OnMouseExit()
    {
        // Restored to true on exit whatever this component set on entry.
        MouseMinicon.MiniconIsRaycastTarget = true;
        MouseInside = false;
        MouseMinicon.SetPivot(null);
        EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(null));
    }
}
