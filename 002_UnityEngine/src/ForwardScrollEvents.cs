/*
 * When this object receives a scroll, the event is forwarded to the nearest ScrollRect found from
 * its parent upward, which lets nested items scroll their container.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ForwardScrollEvents : MonoBehaviour, IScrollHandler {
    ScrollRect ParentScrollRect;

    void Start() {
        // The search starts at the parent, so a ScrollRect on this object itself is skipped.
        ParentScrollRect = transform.parent.GetComponentInParent<ScrollRect>();
    }

    public void OnScroll(PointerEventData eventData) {
        ExecuteEvents.scrollHandler(ParentScrollRect, eventData);
    }
}
