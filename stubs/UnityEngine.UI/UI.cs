// Stand-in for Unity's UI (UnityEngine.UI and the canvas types of UnityEngine): components with stored values; no layout pass, nothing drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    /// <summary>Alpha and input switches for a UI subtree; interactable false makes the selectables below it non-interactable.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    [Flags]
    public enum DrivenTransformProperties { None = 0, Anchors = 3840, SizeDeltaX = 4096, SizeDeltaY = 8192 }

    /// <summary>Records which rect properties a component drives; the stand-in keeps nothing.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    /// <summary>Screen-to-rect maths. Screen points are taken as world points (an overlay canvas), whatever the camera.</summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p);
            Rect r = rect.rect;
            return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
        }

        /// <summary>Swaps the x and y of the rect's layout values (and its children's when recursive).</summary>
        public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                foreach (Transform child in rect)
                    FlipLayoutAxes(child as RectTransform, false, true);
            static Vector2 Swap(Vector2 v) => new Vector2(v.y, v.x);
            rect.pivot = Swap(rect.pivot);
            rect.sizeDelta = Swap(rect.sizeDelta);
            if (keepPositioning) return;
            rect.anchoredPosition = Swap(rect.anchoredPosition);
            rect.anchorMin = Swap(rect.anchorMin);
            rect.anchorMax = Swap(rect.anchorMax);
        }

        /// <summary>Mirrors the rect's layout values on one axis (and its children's when recursive).</summary>
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                foreach (Transform child in rect)
                    FlipLayoutOnAxis(child as RectTransform, axis, false, true);
            Vector2 pivot = rect.pivot;
            pivot[axis] = 1 - pivot[axis];
            rect.pivot = pivot;
            if (keepPositioning) return;
            Vector2 pos = rect.anchoredPosition, min = rect.anchorMin, max = rect.anchorMax;
            pos[axis] = -pos[axis];
            float m = min[axis];
            min[axis] = 1 - max[axis];
            max[axis] = 1 - m;
            rect.anchoredPosition = pos;
            rect.anchorMin = min;
            rect.anchorMax = max;
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController { }

    /// <summary>A component that gives the layout its minimum and preferred size.</summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
    }

    public enum CanvasUpdate { Prelayout }

    public interface ICanvasElement
    {
        Transform transform { get; }
        bool IsDestroyed();
    }

    /// <summary>A drawable UI element: colour and material are stored only.</summary>
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Draw order: the element's place in a depth-first walk of its hierarchy (later draws on top).</summary>
        public int depth
        {
            get
            {
                int n = 0;
                return Walk(transform.root, transform, ref n) ? n : -1;
            }
        }

        static bool Walk(Transform t, Transform target, ref int n)
        {
            if (t == target) return true;
            n++;
            foreach (Transform c in t)
                if (Walk(c, target, ref n)) return true;
            return false;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value; }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3 }
        public Mode mode { get; set; }
    }

    /// <summary>A UI control that can be selected and pressed. Neighbours are not searched (no layout), so automatic navigation finds none.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        protected enum SelectionState { Normal, Pressed }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        /// <summary>Interactable, and no CanvasGroup above it is switched off.</summary>
        public bool IsInteractable()
        {
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>())
                if (g.enabled && !g.interactable) return false;
            return m_Interactable;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && navigation.mode != Navigation.Mode.None) Select();
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null,
            };
            if (next != null && next.IsActive()) next.Select();
        }

        public virtual Selectable FindSelectableOnLeft() => null;
        public virtual Selectable FindSelectableOnRight() => null;
        public virtual Selectable FindSelectableOnUp() => null;
        public virtual Selectable FindSelectableOnDown() => null;

        /// <summary>The colour/sprite transition of the target graphic; nothing is drawn.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
    }

    /// <summary>A button: a left click on (or Submit to) an active, interactable button invokes onClick.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class CanvasScaler : UIBehaviour { }

    public class GraphicRaycaster : UIBehaviour { }

    public class Outline : UIBehaviour { }

    /// <summary>Scrolling moves the content by the scroll delta times scrollSensitivity (no bounds, no inertia).</summary>
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content;
        public float scrollSensitivity = 1;

        public virtual void OnScroll(PointerEventData data)
        {
            if (content) content.anchoredPosition += new Vector2(data.scrollDelta.x, -data.scrollDelta.y) * scrollSensitivity;
        }
    }

    /// <summary>Layout groups keep their settings; the stand-in runs no layout.</summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutController
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    /// <summary>Sizes its rect to the content in Unity; here the layout system never calls it.</summary>
    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] FitMode m_HorizontalFit, m_VerticalFit;
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        protected ContentSizeFitter() { }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    /// <summary>No layout pass: a rebuild changes nothing.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>The largest size the object's enabled layout elements give (0 with none); the preferred size is at least the min size.</summary>
    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => Largest(rect, e => axis == 0 ? e.minWidth : e.minHeight);
        public static float GetPreferredSize(RectTransform rect, int axis)
            => Math.Max(GetMinSize(rect, axis), Largest(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));

        static float Largest(RectTransform rect, Func<ILayoutElement, float> size)
        {
            float largest = 0;
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>())
                if (e is not Behaviour b || b.isActiveAndEnabled) largest = Math.Max(largest, size(e));
            return largest;
        }
    }
}
