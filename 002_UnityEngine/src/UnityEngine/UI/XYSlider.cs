/*
 * A two-axis slider control. Its value is a Vector2 held inside separate X and Y ranges,
 * optionally rounded to whole numbers, and shown by setting a handle's anchors to the matching
 * point inside the handle's parent rect. Setters for ranges, options and references run
 * UpdateValuesAndVisuals or UpdateCacheAndVisuals, which re-clamp the stored value and reposition
 * the handle without raising OnValueChanged. Pointer presses and drags turn the pointer into a
 * 0..1 point in the parent rect, undo the Origin flip, write NormalizedValue and then raise
 * OnValueChanged. Nothing is positioned or dragged until UpdateCachedReferences has found the
 * handle's parent, which OnEnable does first.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/XYSlider", 34)]
    [RequireComponent(typeof(RectTransform))]
    [DefaultUnityInspector]
    public class XYSlider : Selectable, IEventSystemHandler, IInitializePotentialDragHandler, IDragHandler, ICanvasElement
    {
        /// <summary>
        /// Names the corner where both minimum values sit. The two right corners flip X (ReverseX)
        /// and the two top corners flip Y (ReverseY), so BottomLeft maps the value straight onto
        /// the anchors.
        /// </summary>
        public enum Origin
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        #region SerializedFields

        [SerializeField] private float _minXValue = 0;

        [SerializeField] private float _maxXValue = 1;

        [SerializeField] private float _minYValue = 0;

        [SerializeField] private float _maxYValue = 1;


        [SerializeField] private RectTransform _fillRect;

        /// <summary>
        /// While assigned, every UpdateCachedReferences call replaces HandleRect with this
        /// graphic's RectTransform.
        /// </summary>
        [SerializeField] private Graphic _handleGraphic;

        [Space]
        [SerializeField] private Origin _direction = Origin.BottomLeft;

        [SerializeField] private bool _wholeNumbers = false;

        /// <summary>
        /// Raw value in slider units, not normalized. The set paths keep it clamped per axis, and
        /// rounded when whole numbers are on.
        /// </summary>
        [SerializeField] protected Vector2 _handleValue;


        [Space]
        [SerializeField] private XYSliderEvent _onValueChanged = new XYSliderEvent();

        #endregion

        #region PrivateFields

        private RectTransform _handleRect;
        private Transform _handleTransform;
        /// <summary>
        /// The handle's parent RectTransform. Drag handling and handle placement both do nothing
        /// while it is null.
        /// </summary>
        private RectTransform _handleContainerRect;
        /// <summary>
        /// Marks the handle's anchors as driven by this component. It is cleared on disable and at
        /// the start of each UpdateVisuals, so the anchors stay driven only while a handle is being
        /// placed.
        /// </summary>
        private DrivenRectTransformTracker _tracker;
        #endregion

        // =================================================================================================================

        #region Methods

        // class
        static bool SetClassIfChanged<T>(ref T currentValue, T newValue) where T : class
        {
            // Two nulls count as equal, and otherwise Equals decides, so a null current value with
            // a non-null new one is assigned. Returns true only when an assignment happened, which
            // lets the setters skip refresh work.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
            {
                return false;
            }

            currentValue = newValue;
            return true;
        }

        // struct
        static bool SetStructIfChanged<T>(ref T currentValue, T newValue) where T : struct
        {
            // Equals is exact here, so floats differing only in their last digit still count as a
            // change and trigger a refresh.
            if (currentValue.Equals(newValue))
            {
                return false;
            }

            currentValue = newValue;
            return true;
        }

        #endregion

        #region Properties

        // class
        public RectTransform FillRect
        {
            get
            {
                return _fillRect;
            }
            set
            {
                if (!SetClassIfChanged(ref _fillRect, value))
                    return;

                UpdateCacheAndVisuals();
            }
        }

        // class
        public RectTransform HandleRect
        {
            get
            {
                return _handleRect;
            }
            set
            {
                // When _handleGraphic is assigned, the refresh this triggers sets HandleRect back
                // to that graphic's RectTransform, so a different value does not stick. The nested
                // setter call then stops, because its second assignment equals the stored value.
                if (!SetClassIfChanged(ref _handleRect, value))
                    return;

                UpdateCacheAndVisuals();
            }
        }

        // struct
        public Origin SliderDirection
        {
            get
            {
                return _direction;
            }
            set
            {
                if (!SetStructIfChanged(ref _direction, value))
                    return;

                // The orientation only changes how the value maps to anchors, so the value is left
                // as is and only visuals are redone.
                UpdateVisuals();
            }
        }

        // struct
        public float MinXValue
        {
            get
            {
                return _minXValue;
            }
            set
            {
                if (!SetStructIfChanged(ref _minXValue, value))
                    return;

                // Re-clamps the current value into the new range without raising OnValueChanged.
                // For example, shrinking the max from 10 to 5 moves an x of 8 to 5 silently.
                UpdateValuesAndVisuals();
            }
        }

        // struct
        public float MaxXValue
        {
            get
            {
                return _maxXValue;
            }
            set
            {
                if (!SetStructIfChanged(ref _maxXValue, value))
                    return;

                UpdateValuesAndVisuals();
            }
        }


        // struct
        public float MinYValue
        {
            get
            {
                return _minYValue;
            }
            set
            {
                if (!SetStructIfChanged(ref _minYValue, value))
                    return;

                UpdateValuesAndVisuals();
            }
        }

        // struct
        public float MaxYValue
        {
            get
            {
                return _maxYValue;
            }
            set
            {
                if (!SetStructIfChanged(ref _maxYValue, value))
                    return;

                UpdateValuesAndVisuals();
            }
        }

        public bool WholeNumbers
        {
            get
            {
                return _wholeNumbers;
            }
            set
            {
                if (!SetStructIfChanged(ref _wholeNumbers, value))
                    return;

                // Turning whole numbers on rounds the stored value through ClampValue, also
                // without a callback.
                UpdateValuesAndVisuals();
            }
        }

        public virtual Vector2 HandleValue
        {
            get
            {
                // Rounds on read as well, so a stored value not yet rounded still reads as whole.
                if (WholeNumbers)
                    return new Vector2(Mathf.Round(_handleValue.x), Mathf.Round(_handleValue.y));
                return _handleValue;
            }
            set
            {
                // Goes through SetHandle, which clamps, rounds and raises OnValueChanged only when
                // the stored value actually changes.
                SetHandle(value);
            }
        }

        public float NormalizedXValue
        {
            get
            {
                // An empty X range reads as 0, which keeps InverseLerp off a zero span.
                if (Mathf.Approximately(MinXValue, MaxXValue))
                    return 0;
                return Mathf.InverseLerp(MinXValue, MaxXValue, HandleValue.x);
            }
            set
            {
                // Mathf.Lerp clamps t to 0..1. For example, with a range of 0..10, a value of 0.25
                // stores 2.5 and a value of 1.5 stores 10. The refresh that follows rounds the
                // value if needed but raises no event.
                _handleValue.x = Mathf.Clamp(Mathf.Lerp(MinXValue, MaxXValue, value), MinXValue, MaxXValue);
                UpdateValuesAndVisuals();
            }
        }

        public float NormalizedYValue
        {
            get
            {
                // An empty Y range reads as 1, unlike the X axis, which reads 0.
                if (Mathf.Approximately(MinYValue, MaxYValue))
                    return 1;
                return Mathf.InverseLerp(MinYValue, MaxYValue, HandleValue.y);
            }
            set
            {
                _handleValue.y = Mathf.Clamp(Mathf.Lerp(MinYValue, MaxYValue, value), MinYValue, MaxYValue);
                UpdateValuesAndVisuals();
            }
        }

        // struct
        public Vector2 NormalizedValue
        {
            get
            {
                return new Vector2(NormalizedXValue, NormalizedYValue);
            }
            set
            {
                // Writes both axes directly and then refreshes silently. UpdateDrag relies on this
                // and raises the event itself.
                _handleValue.x = Mathf.Clamp(Mathf.Lerp(MinXValue, MaxXValue, value.x), MinXValue, MaxXValue);
                _handleValue.y = Mathf.Clamp(Mathf.Lerp(MinYValue, MaxYValue, value.y), MinYValue, MaxYValue);

                UpdateValuesAndVisuals();
            }
        }

        // class
        public XYSliderEvent OnValueChanged
        {
            get
            {
                return _onValueChanged;
            }
            set
            {
                _onValueChanged = value;
            }
        }


        // ----- PRIVATE ----- //

        // struct
        private float StepSize
        {
            get
            {
                // Uses only the X range: 1 with whole numbers, otherwise a tenth of the span, so a
                // range of 0..5 gives 0.5.
                return WholeNumbers ? 1 : ((MaxXValue - MinXValue) * 0.1f);
            }
        }

        private bool ReverseX
        {
            get
            {
                return _direction == Origin.TopRight || _direction == Origin.BottomRight;
            }
        }

        private bool ReverseY
        {
            get
            {
                return _direction == Origin.TopLeft || _direction == Origin.TopRight;
            }
        }
        #endregion

        // =================================================================================================================

        #region UnityEventFunctions

        #endregion

        #region ICanvasElementImplementation

        public virtual void Rebuild(CanvasUpdate executing)
        {
            if (executing == CanvasUpdate.Prelayout)
            {
                // During the prelayout pass, reports the current (possibly rounded) value to
                // listeners.
                OnValueChanged.Invoke(HandleValue);
            }

        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        #endregion

        #region PrivateMethods

        protected override void OnEnable()
        {
            base.OnEnable();
            // References must be cached before the value is placed, or UpdateVisuals finds no
            // container and returns.
            UpdateCacheAndVisuals();
        }

        private void UpdateCacheAndVisuals()
        {
            UpdateCachedReferences();
            UpdateValuesAndVisuals();

        }

        // Update the slider handle and visibility
        private void UpdateValuesAndVisuals()
        {
            // Passes false so that range and option changes move the handle without notifying
            // listeners.
            SetHandle(_handleValue, false);
            UpdateVisuals();
        }

        protected override void OnDisable()
        {
            // Releases the driven anchors so they become editable again while the slider is
            // disabled.
            _tracker.Clear();
            base.OnDisable();
        }



        /// <summary>
        /// Runs after an animation writes serialized fields. The old normalized value is read back
        /// from the handle's current anchors; this works because flipping a value twice (1 - (1 -
        /// v)) returns v, so the orientation helper undoes itself.
        /// </summary>
        protected override void OnDidApplyAnimationProperties()
        {
            _handleValue = ClampValue(_handleValue);
            var oldX = NormalizedXValue;
            var oldY = NormalizedYValue;
            if (_handleContainerRect != null)
            {
                Vector2 val = GetValueWithOrientation(HandleRect.anchorMax);
                oldX = val.x;
                oldY = val.y;
            }
            UpdateVisuals();
            // Exact float comparison, so listeners hear of any drift in the handle's position,
            // however small.
            if (oldX != NormalizedXValue || oldY != NormalizedYValue)
                _onValueChanged.Invoke(_handleValue);
        }

        private void UpdateCachedReferences()
        {
            if (_handleGraphic)
            {
                HandleRect = _handleGraphic.rectTransform;
            }
            // Reset first so that a removed handle, or a handle that now sits at the root, leaves
            // dragging and visuals disabled.
            _handleContainerRect = null;

            // Unity's bool test also treats a destroyed handle as missing.
            if (HandleRect)
            {
                _handleTransform = _handleRect.transform;
                if (_handleTransform.parent == null)
                {
                    return;
                }
                _handleContainerRect = _handleTransform.parent.GetComponent<RectTransform>();
            }
        }


        /// <summary>
        /// Clamps each axis to its own range, then rounds if whole numbers are on. For example,
        /// with both ranges 0..10, an input of (12.6, -3) gives (10, 0), and with rounding an input
        /// of (3.4, 7.6) gives (3, 8).
        /// </summary>
        private Vector2 ClampValue(Vector2 input)
        {
            Vector2 newValue = new Vector2();
            newValue.x = Mathf.Clamp(input.x, MinXValue, MaxXValue);
            newValue.y = Mathf.Clamp(input.y, MinYValue, MaxYValue);

            if (WholeNumbers)
            {
                newValue.x = Mathf.Round(newValue.x);
                newValue.y = Mathf.Round(newValue.y);
            }

            return newValue;
        }

        private void SetX(float input)
        {
            // Keeps the other axis at its current value, as HandleValue reads it (rounded when
            // whole numbers are on).
            SetHandle(new Vector2(input, HandleValue.y));
        }

        private void SetY(float input)
        {
            SetHandle(new Vector2(HandleValue.x, input));
        }


        protected virtual void SetHandle(Vector2 input, bool sendCallback = true)
        {
            // The input is clamped here and again in SetHandleValue; clamping twice gives the same
            // result.
            SetHandleValue(ref _handleValue, ClampValue(input), sendCallback);
        }

        protected virtual void SetHandleValue(ref Vector2 val, Vector2 input, bool sendCallback)
        {
            Vector2 newValue = ClampValue(input);
            // An unchanged value returns here, with no visual update and no event.
            if (val == newValue)
                return;
            val = newValue;
            UpdateVisuals();
            if (!sendCallback)
                return;
            _onValueChanged.Invoke(_handleValue);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Skipped while inactive, because OnEnable repositions the handle anyway.
            if (!IsActive())
                return;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            // Outside play mode, references are refreshed on every update so that inspector edits
            // show up right away.
            if (!Application.isPlaying)
                UpdateCachedReferences();

            _tracker.Clear();

            if (_handleContainerRect == null)
                return;


            if (HandleRect != null)
            {
                _tracker.Add(this, HandleRect, DrivenTransformProperties.Anchors);
                SetHandlePos(HandleRect, NormalizedValue);
            }
        }

        private void SetHandlePos(RectTransform handle, Vector2 normalizedVal)
        {
            Vector2 anchoredval = GetValueWithOrientation(normalizedVal);
            
            // Setting min and max to the same point pins the handle to one spot in its parent. For
            // example, a normalized value of (0.25, 0.8) with the TopRight origin gives anchors of
            // (0.75, 0.2).
            handle.anchorMin = anchoredval;
            handle.anchorMax = anchoredval;

        }

        // ----- DRAG FUNCTIONS ----- //
        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            // Does nothing if there is no container or the screen point cannot be projected onto
            // its plane.
            if (_handleContainerRect == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(_handleContainerRect, eventData.position, cam, out Vector2 localPoint))
                return;

            // The local point is measured from the pivot. Adding pivot times size moves the origin
            // to the bottom-left corner. For example, with a width of 200 and a pivot of 0.5, x =
            // -50 becomes 50, and dividing by the width below gives 0.25.
            localPoint.x += _handleContainerRect.pivot.x * _handleContainerRect.rect.width;
            localPoint.y += _handleContainerRect.pivot.y * _handleContainerRect.rect.height;

            localPoint.x /= _handleContainerRect.rect.width;
            localPoint.y /= _handleContainerRect.rect.height;

            localPoint.x = Mathf.Clamp01(localPoint.x);
            localPoint.y = Mathf.Clamp01(localPoint.y);


            // Flipping turns the screen-side fraction into the value-side fraction. The event
            // below fires on every call, even when the value has not changed.
            NormalizedValue = GetValueWithOrientation(localPoint);
            UpdateVisuals();
            _onValueChanged.Invoke(_handleValue);
        }

        private Vector2 GetValueWithOrientation(Vector2 val)
        {
            return new Vector2(GetXValueWithOrientation(val.x), GetYValueWithOrientation(val.y));
        }

        private float GetXValueWithOrientation(float val)
        {
            if (ReverseX)
            {
                return 1 - val;
            }
            return val;
        }

        private float GetYValueWithOrientation(float val)
        {
            if (ReverseY)
            {
                return 1 - val;
            }
            return val;
        }

        private bool CanDrag(PointerEventData eventData)
        {
            // Only the left button drags, and only while the slider is active and interactable.
            return IsActive() && IsInteractable() && (eventData.button == PointerEventData.InputButton.Left);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!CanDrag(eventData))
            {
                return;
            }

            // A press jumps the handle straight to the pointer, before the pressed visual state is
            // applied.
            UpdateDrag(eventData, eventData.pressEventCamera);
            DoStateTransition(SelectionState.Pressed, instant: false);
            base.OnPointerDown(eventData);
        }

        bool ICanvasElement.IsDestroyed()
        {
            // Forwards to the UIBehaviour extension that checks whether this component has been
            // destroyed.
            return this.IsDestroyed();
        }

        Transform ICanvasElement.transform
        {
            get
            {
                return this.transform;
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!CanDrag(eventData))
            {
                return;
            }
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        /// <summary>
        /// Each arrow direction is routed to the slider itself when no selectable lies that way,
        /// and otherwise to normal navigation. The flag passed to MoveHandle for Right is true
        /// unless X is reversed, and Left passes the opposite.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }

            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (FindSelectableOnLeft() == null)
                    {
                        MoveHandle(ReverseX);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Up:
                    if (FindSelectableOnUp() == null)
                    {
                        MoveHandle(!ReverseY);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Right:
                    if (FindSelectableOnRight() == null)
                    {
                        MoveHandle(!ReverseX);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Down:
                    if (FindSelectableOnDown() == null)
                    {
                        MoveHandle(ReverseY);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
            }
        }


        private void MoveHandle(bool reverse)
        {

        }

        public override Selectable FindSelectableOnLeft()
        {
            // With automatic navigation, this returns null so that directional input stays on the
            // slider. Other modes use the base lookup. The same rule holds for the three overrides
            // that follow.
            if (base.navigation.mode == Navigation.Mode.Automatic)
            {
                return null;
            }
            return base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            if (base.navigation.mode == Navigation.Mode.Automatic)
            {
                return null;
            }
            return base.FindSelectableOnRight();
        }

        public override Selectable FindSelectableOnUp()
        {
            if (base.navigation.mode == Navigation.Mode.Automatic)
            {
                return null;
            }
            return base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnDown()
        {
            if (base.navigation.mode == Navigation.Mode.Automatic)
            {
                return null;
            }
            return base.FindSelectableOnDown();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // With no drag threshold, drag updates begin on the very first pointer movement.
            eventData.useDragThreshold = false;
        }


        #endregion

        // =================================================================================================================

        [Serializable]
        public class XYSliderEvent : UnityEvent<Vector2>
        {
            /// <summary>
            /// A concrete, non-generic subclass lets Unity serialize the Vector2 event and show it
            /// in the inspector.
            /// </summary>
            public XYSliderEvent()
            {
            }
        }
    }
}
