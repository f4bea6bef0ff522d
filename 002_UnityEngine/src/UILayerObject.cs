/*
 * Keeps the pause menu manager's UI layer list in step with this object, adding it on enable and
 * removing it on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UILayerObject : UIBehaviour
{
    public int BlockingLayer = 9;

    protected override void OnEnable()
    {
        PauseMenuManager.Instance.OnAddUILayer(this);
    }

    protected override void OnDisable()
    {
        PauseMenuManager.Instance.OnRemoveUILayer(this);
    }

    public void ToggleActive()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }
}
