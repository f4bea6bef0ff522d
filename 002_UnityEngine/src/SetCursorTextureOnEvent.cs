/*
 * On event, swaps the global cursor image, with TextureOffset as its hotspot.
 */
using UnityEngine; 
using UnityEngine.EventSystems; 
using static ActionSystem.Action;

public class SetCursorTextureOnEvent : OnEvent
{
    public Texture2D CursorTexture;
    public Vector2 TextureOffset;
    public CursorMode CursorMode;

    public override void OnEventFunc(EventData data)
    {
        // An unset texture throws an exception naming the component and object, and SetCursor is
        // not called.
        if (!CursorTexture)
        {
            throw new System.Exception(this.GetType().Name + " on object " + gameObject.name + " has no cursor texture set.");
        }

        Cursor.SetCursor(CursorTexture, TextureOffset, CursorMode);
    }
}
