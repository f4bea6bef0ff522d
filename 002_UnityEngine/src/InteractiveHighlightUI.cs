/*
 * Highlights a UI element while the pointer is over it by moving its object to the "UIOutline"
 * layer and counting it in UIOutlinePostProcess.HighlightedUICount. Leaving or disabling restores
 * the layer recorded in Awake and lowers the count. Each highlight call checks the current layer
 * first, so the count rises and falls only once per highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class InteractiveHighlightUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    int OriginalLayer;
    int OutlineLayer;

    Selectable SelectableComp;

    bool PointerOver;

    void Awake() {
        OutlineLayer = LayerMask.NameToLayer("UIOutline");

        // Adds a Canvas and a GraphicRaycaster if they are missing, so this element has its own
        // canvas and receives pointer events.
        this.GetOrAddComponent<Canvas>();
        this.GetOrAddComponent<GraphicRaycaster>();

        SelectableComp = GetComponent<Selectable>();

        // The layer at Awake is the one restored on un-highlight; layer changes made by other code
        // after Awake are not tracked.
        OriginalLayer = gameObject.layer;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        PointerOver = true;
        HighlightOn();
    }

    public void OnPointerExit(PointerEventData eventData) {
        HighlightOff();
        PointerOver = false;
    }

    void HighlightOn() {
        // && binds first: a non-interactable Selectable, an inactive object or an object already
        // on the outline layer all skip the highlight, which keeps the count from being raised
        // twice.
        if (SelectableComp && !SelectableComp.interactable || !gameObject.activeInHierarchy || gameObject.layer == OutlineLayer) {
            return;
        }

        UIOutlinePostProcess.HighlightedUICount++;
        gameObject.layer = OutlineLayer;
    }

    void OnEnable() {
        if (PointerOver) {
            // If we're moused over, make us the new highlighted element
            HighlightOn();
        }
    }

    void HighlightOff() {
        // Already on the original layer means no highlight is active, so the count is left
        // unchanged.
        if (gameObject.layer == OriginalLayer) {
            return;
        }

        gameObject.layer = OriginalLayer;

        UIOutlinePostProcess.HighlightedUICount--;
    }

    void OnDisable() {
        // Clearing the flag first means a later OnEnable does not restore a highlight from before
        // the disable.
        PointerOver = false;
        HighlightOff();
    }
}
