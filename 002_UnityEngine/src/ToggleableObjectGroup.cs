/*
 * Tracks which direct child is toggled on: when a child reports ToggledOn, the previous selection
 * is sent ToggleOff and the new one is kept until it reports ToggledOff. It can also publish the
 * selection's sprite as the minicon.
 */
using UnityEngine;

public class ToggleableObjectGroup : MonoBehaviour
{
    public GameObject SelectedObject;
    public bool SetMiniconFromObject;

    protected void Awake()
    {
        // Only children present at Awake are hooked; children added later are not watched.
        foreach(Transform child in transform)
        {
            EventSystem.Connect(child.gameObject, "ToggledOn", OnChildToggledOn);
        }
    }

    private void OnChildToggledOn(EventData data)
    {
        if (SelectedObject)
        {
            EventSystem.DispatchEvent(SelectedObject, "ToggleOff", null);
        }
        SelectedObject = (GameObject)(data as EventData<GameObject>);
        // ToggledOff is hooked per selection and unhooked in OnChildToggledOff, so only the
        // current selection clears SelectedObject.
        EventSystem.Connect(SelectedObject, "ToggledOff", OnChildToggledOff);

        if (SetMiniconFromObject)
        {
            SpriteRenderer renderer = SelectedObject.GetComponent<SpriteRenderer>();
            // Takes the SpriteRenderer's sprite, else the InventoryObjectUI image; with neither, a
            // null sprite is sent.
            Sprite selectedSprite = null;
            if (renderer)
            {
                selectedSprite = renderer.sprite;
            }
            else
            {
                InventoryObjectUI ui = SelectedObject.GetComponent<InventoryObjectUI>();
                if (ui)
                {
                    selectedSprite = ui.UIImage.sprite;
                }
            }
            EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(selectedSprite));
        }
    }

    private void OnChildToggledOff(EventData data)
    {
        EventSystem.Disconnect(SelectedObject, "ToggledOff", OnChildToggledOff);
        SelectedObject = null;
        if (SetMiniconFromObject)
        {
            EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<Sprite>(null));
        }
    }

    public void DeselectObject()
    {
        if (SelectedObject)
        {
            EventSystem.DispatchEvent(SelectedObject, "ToggleOff", null);
        }
    }
}
