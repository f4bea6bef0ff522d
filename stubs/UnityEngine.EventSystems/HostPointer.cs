// Stand-in for the player's pointer and keyboard on UI (part of StandIn.Host): clicks, drags, hovering and typing into input fields.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    public static partial class Host
    {
        /// <summary>Objects the pointer is over (Hover), in the order they were entered.</summary>
        internal static readonly List<GameObject> Hovered = new List<GameObject>();

        /// <summary>
        /// Clicks the object with the left button: pointer down, up and click go to the nearest handler
        /// on it or above it (a Button invokes onClick), with OnMouseDown/OnMouseUp/OnMouseUpAsButton
        /// sent to the object itself. A press that is not on the selected Selectable clears the
        /// selection. False (and nothing sent) when the object is inactive or a CanvasGroup or
        /// GraphicRaycaster above it stops the pointer.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (!Reachable(target))
            {
                Log($"Click on '{(target ? target.name : "null")}' did not reach it.");
                return false;
            }
            EventSystem es = EventSystem.current;
            var data = Pointer();
            Selectable selectable = target.GetComponentInParent<Selectable>();
            if (es != null && (selectable ? selectable.gameObject : null) != es.currentSelectedGameObject) es.SetSelectedGameObject(null);
            ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown((PointerEventData)d));
            target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp((PointerEventData)d));
            target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
            ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(target, data, (h, d) => h.OnPointerClick((PointerEventData)d));
            target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
            return true;
        }

        /// <summary>
        /// Drags the left button on the object through the screen points: pointer down at the first,
        /// a drag event (with its delta) at each next one, there being no drag threshold, and pointer
        /// up at the last, each to the nearest handler on it or above it. False (and nothing sent)
        /// when the object cannot be reached, as for Click.
        /// </summary>
        public static bool Drag(GameObject target, params Vector2[] points)
        {
            if (!Reachable(target))
            {
                Log($"Drag on '{(target ? target.name : "null")}' did not reach it.");
                return false;
            }
            var data = Pointer();
            data.position = points[0];
            ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown((PointerEventData)d));
            ExecuteEvents.ExecuteHierarchy<IInitializePotentialDragHandler>(target, data, (h, d) => h.OnInitializePotentialDrag((PointerEventData)d));
            foreach (Vector2 point in points.Skip(1))
            {
                data.delta = point - data.position;
                data.position = point;
                ExecuteEvents.ExecuteHierarchy<IDragHandler>(target, data, (h, d) => h.OnDrag((PointerEventData)d));
            }
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp((PointerEventData)d));
            return true;
        }

        /// <summary>
        /// Moves the pointer onto (true) or off (false) the object: IPointerEnterHandler/IPointerExitHandler
        /// on it and its ancestors, OnMouseEnter/OnMouseExit on it. While it is over an object under a
        /// Canvas, EventSystem.IsPointerOverGameObject() is true.
        /// </summary>
        public static void Hover(GameObject target, bool over)
        {
            Hovered.RemoveAll(g => !g);
            if (over == Hovered.Contains(target) || over && !Reachable(target)) return;
            if (over) Hovered.Add(target);
            else Hovered.Remove(target);
            var data = Pointer();
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                if (over) ExecuteEvents.Execute<IPointerEnterHandler>(t.gameObject, data, (h, d) => h.OnPointerEnter((PointerEventData)d));
                else ExecuteEvents.Execute<IPointerExitHandler>(t.gameObject, data, (h, d) => h.OnPointerExit((PointerEventData)d));
            }
            target.SendMessage(over ? "OnMouseEnter" : "OnMouseExit", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Selects the TMP_InputField on (or under) the object and types the text into it, then ends the edit.</summary>
        public static void Type(GameObject target, string text)
        {
            TMP_InputField field = target.GetComponentInChildren<TMP_InputField>();
            field.Select();
            field.Type(text);
        }

        static PointerEventData Pointer() => new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition,
            button = PointerEventData.InputButton.Left,
            clickCount = 1,
        };

        static bool Reachable(GameObject target)
        {
            if (!target || !target.activeInHierarchy) return false;
            foreach (CanvasGroup g in target.GetComponentsInParent<CanvasGroup>())
                if (g.enabled && !g.blocksRaycasts) return false;
            GraphicRaycaster raycaster = target.GetComponentInParent<GraphicRaycaster>();
            return !raycaster || raycaster.enabled;
        }
    }
}
