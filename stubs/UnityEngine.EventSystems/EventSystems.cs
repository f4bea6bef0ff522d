// Stand-in for Unity's UI event system (UnityEngine.EventSystems): selection, pointer data, handler interfaces; StandIn.Host delivers the pointer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; the life-cycle methods are virtual so subclasses override them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    /// <summary>The selection, and whether the host's pointer is over a UI object; it also sends scroll to the hovered objects and Submit (Enter/Return) to the selected one.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> Systems = new List<EventSystem>();

        /// <summary>The first enabled event system; setting one moves it to the front.</summary>
        public static EventSystem current
        {
            get { Systems.RemoveAll(s => s == null); return Systems.FirstOrDefault(); }
            set { if (value == null) return; Systems.Remove(value); Systems.Insert(0, value); }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>True while StandIn.Host.Hover holds the pointer over an active object under a Canvas.</summary>
        public bool IsPointerOverGameObject() => StandIn.Host.Hovered.Any(g => g && g.activeInHierarchy && g.GetComponentInParent<Canvas>() != null);

        protected override void OnEnable() { if (!Systems.Contains(this)) Systems.Add(this); }
        protected override void OnDisable() => Systems.Remove(this);

        void Update()
        {
            if (current == this && currentSelectedGameObject && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
                ExecuteEvents.Execute<ISubmitHandler>(currentSelectedGameObject, new BaseEventData(this), (h, d) => h.OnSubmit(d));
            if (current != this || Input.mouseScrollDelta == Vector2.zero) return;
            var data = new PointerEventData(this) { position = Input.mousePosition, scrollDelta = Input.mouseScrollDelta };
            foreach (GameObject g in StandIn.Host.Hovered.ToList())
                if (g) ExecuteEvents.ExecuteHierarchy(g, data, ExecuteEvents.scrollHandler);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public bool useDragThreshold { get; set; }
        public Camera pressEventCamera => null;
        public Camera enterEventCamera => null;
    }

    public enum MoveDirection { Left, Up, Right, Down }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    /// <summary>Sends an event to the handler components (enabled behaviours) of an object.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll((PointerEventData)d);

        /// <summary>Calls the function on every active handler of type T on the object; false when there is none.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = target.GetComponents<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToList();
            foreach (T h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }

        /// <summary>Executes on the object or, failing that, on the nearest ancestor with a handler; returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
    }
}
