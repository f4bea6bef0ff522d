using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DefaultUnityInspector]
    [AddComponentMenu("UI/MinMaxSlider", 34)]
    [RequireComponent(typeof(RectTransform))]
    public class MinMaxSlider : Selectable, IEventSystemHandler, IInitializePotentialDragHandler, IDragHandler, ICanvasElement
    {
        /// <summary>
        /// The numeric values are used directly as a Vector2 index, so Horizontal must stay 0 (x)
        /// and Vertical must stay 1 (y).
        /// </summary>
        private enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom,
        }

        /// <summary>
        /// BothHandles marks a press made while both handles sit on the same value. OnDrag turns it
        /// into MinHandle or MaxHandle once the drag direction is known.
        /// </summary>
        private enum ClickedHandle
        {
            NoHandle,
            MinHandle,
            MaxHandle,
            BothHandles
        }

        [SerializeField]
        private float _minValue;
        [SerializeField]
        private float _maxValue = 1;

        [SerializeField]
        private RectTransform _minFillRect;
        [SerializeField]
        private RectTransform _fillRect;
        [SerializeField]
        private RectTransform _maxFillRect;
        [SerializeField]
        private Graphic _minHandleGraphic;
        [SerializeField]
        private Graphic _maxHandleGraphic;

        [Space()]
        [SerializeField]
        private Direction _direction = Direction.LeftToRight;
        [SerializeField]
        private bool _wholeNumbers = false;

        [SerializeField]
        protected float _minHandleValue;
        [SerializeField]
        protected float _maxHandleValue = 1;

        [SerializeField]
        private RectTransform _minHandleRect;
        [SerializeField]
        private RectTransform _maxHandleRect;

        private Transform _minFillTransform;
        private Transform _fillTransform;
        private Transform _maxFillTransform;

        private RectTransform _minFillContainerRect;
        private RectTransform _fillContainerRect;
        private RectTransform _maxFillContainerRect;

        private Transform _minHandleTransform;
        private Transform _maxHandleTransform;

        private RectTransform _handleContainerRect;

        // The offset from mouse position to the handle.
        private Vector2 _clickOffset = Vector2.zero;

        private DrivenRectTransformTracker _tracker;

        [Space]
        [SerializeField]
        private MinMaxSliderEvent _onValueChanged = new MinMaxSliderEvent();

        private ClickedHandle _selectedHandle = ClickedHandle.NoHandle;

        /// <summary>
        /// Two nulls count as unchanged. A non-null current value is compared with Equals, so
        /// setting the same reference again does not trigger a visual update.
        /// </summary>
        private static bool SetClassIfChanged<T>(ref T currentValue, T newValue) where T : class
        {
            if (currentValue == null && newValue == null || currentValue != null && currentValue.Equals(newValue))
            {
                return false;
            }
            currentValue = newValue;
            return true;
        }
        private static bool SetStructIfChanged<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
            {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        /// <summary>
        /// Describes the Fill Rect field of the min max slider.
        /// </summary>
        /// <remarks>
        /// If using a RectMask2D component, the Show Mask Graphic
        /// setting on that component needs to be enabled for a
        /// proper clipping effect.
        /// </remarks>
        public RectTransform FillRect { get { return _fillRect; } set { if (SetClassIfChanged(ref _fillRect, value)) UpdateCacheAndVisuals(); } }

        /// <summary>
        /// The RectTransform to use for the min handle.
        /// </summary>
        public RectTransform MinHandleRect { get { return _minHandleRect; } set { if (SetClassIfChanged(ref _minHandleRect, value)) UpdateCacheAndVisuals(); } }

        /// <summary>
        /// The RectTransform to use for the max handle.
        /// </summary>
        public RectTransform MaxHandleRect { get { return _maxHandleRect; } set { if (SetClassIfChanged(ref _maxHandleRect, value)) UpdateCacheAndVisuals(); } }

        public Direction SliderDirection { get { return _direction; } set { if (SetStructIfChanged(ref _direction, value)) UpdateVisuals(); } }

        /// <summary>
        /// Describes the minimum allowed value of the min max slider.
        /// </summary>
        /// <remarks>
        /// Setting this will automatically update the MinHandleValue and
        /// MaxHandleValue field of the min max slider depending on whether their corresponding
        /// values are less than or greater than the minimum allowed value.
        /// </remarks>
        public float MinValue { get { return _minValue; } set { if (SetStructIfChanged(ref _minValue, value)) UpdateValuesAndVisuals(); } }

        /// <summary>
        /// Describes the maximum allowed value of the min max slider.
        /// </summary>
        /// <remarks>
        /// Setting this will automatically update the MinHandleValue and
        /// MaxHandleValue of the min max slider depending on whether their corresponding
        /// values are less than or greater than the maximum allowed value.
        /// </remarks>
        public float MaxValue { get { return _maxValue; } set { if (SetStructIfChanged(ref _maxValue, value)) UpdateValuesAndVisuals(); } }

        /// <summary>
        /// Whether to use whole numbers for min and max.
        /// </summary>
        /// <remarks>
        /// Setting this will automatically round the MinHandleValue
        /// and MaxHandleValue of the min max slider to nearest whole number.
        /// </remarks>
        public bool WholeNumbers { get { return _wholeNumbers; } set { if (SetStructIfChanged(ref _wholeNumbers, value)) UpdateValuesAndVisuals(); } }

        /// <summary>
        /// The current MinHandleValue of the min max slider.
        /// </summary>
        /// <remarks>
        /// This MinHandleValue will always be clamped between MinValue and
        /// MaxHandleValue.
        /// </remarks>
        public virtual float MinHandleValue
        {
            get
            {
                // With whole numbers on, reads are rounded even if the stored field holds a
                // fraction.
                if (WholeNumbers)
                    return Mathf.Round(_minHandleValue);
                return _minHandleValue;
            }
            set
            {
                SetMin(value);
            }
        }

        /// <summary>
        /// The current MaxHandleValue of the min max slider.
        /// </summary>
        /// <remarks>
        /// This MaxHandleValue will always be clamped between MinHandleValue and
        /// MaxValue.
        /// </remarks>
        public virtual float MaxHandleValue
        {
            get
            {
                if (WholeNumbers)
                    return Mathf.Round(_maxHandleValue);
                return _maxHandleValue;
            }
            set
            {
                SetMax(value);
            }
        }

        /// <summary>
        /// The current min max slider position as a value between 0 and 1 depending on the selected MinHandleValue.
        /// </summary>
        public float NormalizedMinValue { get { if (Mathf.Approximately(MinValue, MaxValue)) return 0; return Mathf.InverseLerp(MinValue, MaxValue, MinHandleValue); } set { MinHandleValue = Mathf.Clamp(Mathf.Lerp(MinValue, MaxValue, value), MinValue, MaxHandleValue); } }

        /// <summary>
        /// The current min max slider position as a value between 0 and 1 depending on the selected MaxHandleValue.
        /// </summary>
        public float NormalizedMaxValue { get { if (Mathf.Approximately(MinValue, MaxValue)) return 1; return Mathf.InverseLerp(MinValue, MaxValue, MaxHandleValue); } set { MaxHandleValue = Mathf.Clamp(Mathf.Lerp(MinValue, MaxValue, value), MinHandleValue, MaxValue); } }


        // Allow for delegate-based subscriptions for faster events than 'eventReceiver', and allowing for multiple receivers.
        [Serializable]
        public class MinMaxSliderEvent : UnityEvent<float, float> { }

        /// <summary>
        /// Called by the min max slider when the user changes the MinHandleValue or MaxHandleValue of the min max slider.
        /// </summary>
        /// <remarks>
        /// UnityEvent that is invoked when the min max slider's MinHandleValue or MaxHandleValue is changed.
        /// </remarks>
        public MinMaxSliderEvent OnValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        /// <summary>
        /// The stepSize of the slider based off of the MinValue and MaxValue properties and the WholeNumbers property.
        /// </summary>
        private float StepSize { get { return WholeNumbers ? 1 : (MaxValue - MinValue) * .1f; } }

        private Axis SliderAxis { get { return (_direction == Direction.LeftToRight || _direction == Direction.RightToLeft) ? Axis.Horizontal : Axis.Vertical; } }
        private bool ReverseValue { get { return _direction == Direction.RightToLeft || _direction == Direction.TopToBottom; } }

        // Rebuild the slider when a canvas rebuild event occurs.
        public virtual void Rebuild(CanvasUpdate executing)
        {
            // Listeners are invoked with the current values during the Prelayout canvas pass.
            if (executing == CanvasUpdate.Prelayout)
                OnValueChanged.Invoke(MinHandleValue, MaxHandleValue);
        }

        public virtual void LayoutComplete() {}
        public virtual void GraphicUpdateComplete() {}

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateCacheAndVisuals();
        }

        /// <summary>
        /// Update the cached references and rebuild the min max slider visuals. This should be called upon creation of the min max slider or one of its parent transforms.
        /// </summary>
        /// <remarks>
        /// Call this manually if the FillRect, MinHandleRect, MaxHandleRect or Direction is changed.
        /// </remarks>
        private void UpdateCacheAndVisuals()
        {
            UpdateCachedReferences();
            UpdateValuesAndVisuals();
        }

        /// <summary>
        /// Update the min max slider and the values related to this component.
        /// </summary>
        /// <remarks>
        /// Call this manually if the MinValue, MaxValue or WholeNumbers is changed.
        /// </remarks>
        private void UpdateValuesAndVisuals()
        {
            // Min is set before max because SetMax clamps against the already corrected
            // MinHandleValue. Callbacks are suppressed here, so changing limits or rounding never
            // notifies listeners.
            SetMin(_minHandleValue, false);
            SetMax(_maxHandleValue, false);

            UpdateVisuals();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            if (!IsActive())
                return;

            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            // Outside play mode, OnEnable may not have run, so the references are refreshed here
            // before anything is positioned.
            if (!Application.isPlaying)
                UpdateCachedReferences();

            // This method can be invoked before OnEnabled is called. So we shouldn't be accessing other objects that are set in OnEnabled before OnEnable is called.

            Vector2 anchorMin = Vector2.zero;
            Vector2 anchorMax = Vector2.one;

            // Driven properties are released and then re-added on every update. A rect that was
            // unassigned or lost its parent stops being locked to this slider.
            _tracker.Clear();

            if (ReverseValue)
            {
                // A reversed direction mirrors the range and swaps which end comes from which
                // value. For example, min 0.2 and max 0.7 give anchors 0.3 to 0.8.
                anchorMin[(int)SliderAxis] = 1 - NormalizedMaxValue;
                anchorMax[(int)SliderAxis] = 1 - NormalizedMinValue;
            }
            else
            {
                anchorMin[(int)SliderAxis] = NormalizedMinValue;
                anchorMax[(int)SliderAxis] = NormalizedMaxValue;
            }

            if (_fillContainerRect != null)
            {
                _tracker.Add(this, _fillRect, DrivenTransformProperties.Anchors);
                _fillRect.anchorMin = anchorMin;
                _fillRect.anchorMax = anchorMax;
            }
            if (_minFillContainerRect != null)
            {
                _tracker.Add(this, _minFillRect, DrivenTransformProperties.Anchors);
                _minFillRect.anchorMin = Vector2.zero;
                // The min fill spans from the track start to the start of the range fill.
                _minFillRect.anchorMax = SliderAxis == Axis.Horizontal ? new Vector2(anchorMin.x, 1) : new Vector2(1, anchorMin.y);
            }
            if (_maxFillContainerRect != null)
            {
                _tracker.Add(this, _maxFillRect, DrivenTransformProperties.Anchors);
                // The max fill spans from the end of the range fill to the track end.
                _maxFillRect.anchorMin = SliderAxis == Axis.Horizontal ? new Vector2(anchorMax.x, 0) : new Vector2(0, anchorMax.y);
                _maxFillRect.anchorMax = Vector2.one;
            }

            if (_handleContainerRect != null)
            {
                if (MinHandleRect != null)
                {
                    _tracker.Add(this, MinHandleRect, DrivenTransformProperties.Anchors);
                    SetHandlePos(MinHandleRect, NormalizedMinValue);
                }
                if (MaxHandleRect != null)
                {
                    _tracker.Add(this, MaxHandleRect, DrivenTransformProperties.Anchors);
                    SetHandlePos(MaxHandleRect, NormalizedMaxValue);
                }
            }
        }

        /// <summary>
        /// Set the handle position via normalized 0 to 1 input.
        /// </summary>
        /// <param name="handle">The RectTransform for the handle to move.</param>
        /// <param name="normalizedVal">The normalized value to set the handle position.</param>
        /// <remarks>
        /// Set the handle anchors to the corresponding values based on the direction of the min max slider transform. NormalizedMinValue will be in the range of 0 to 1.
        /// </remarks>
        private void SetHandlePos(RectTransform handle, float normalizedVal)
        {
            // Both anchors share one value on the slider axis, which pins the handle to a point.
            // The other axis stretches 0 to 1.
            Vector2 anchor = Vector2.zero;
            Vector2 anchor2 = Vector2.one;
            int axis = (int)SliderAxis;

            float val = GetValueWithOrientation(normalizedVal);

            anchor[axis] = val;
            anchor2[axis] = val;

            handle.anchorMin = anchor;
            handle.anchorMax = anchor2;
        }

        protected override void OnDisable()
        {
            // Clearing the tracker releases the driven anchors while the slider is disabled.
            _tracker.Clear();
            base.OnDisable();
        }

        /// <summary>
        /// Animation writes the serialized fields directly, bypassing SetMin and SetMax, so they
        /// are clamped here. Listeners are notified only when the normalized range actually moved.
        /// </summary>
        protected override void OnDidApplyAnimationProperties()
        {
            _minHandleValue = ClampValue(_minHandleValue);
            _maxHandleValue = ClampValue(_maxHandleValue);

            float oldNormalizedMinValue = NormalizedMinValue;
            float oldNormalizedMaxValue = NormalizedMaxValue;

            if (_fillContainerRect != null)
            {
                if (ReverseValue)
                {
                    oldNormalizedMinValue = 1 - _fillRect.anchorMax[(int)SliderAxis];
                    oldNormalizedMaxValue = 1 - _fillRect.anchorMin[(int)SliderAxis];
                }
                else
                {
                    oldNormalizedMinValue = _fillRect.anchorMin[(int)SliderAxis];
                    oldNormalizedMaxValue = _fillRect.anchorMax[(int)SliderAxis];
                }
            }
            else if (_handleContainerRect != null)
            {
                oldNormalizedMinValue = GetValueWithOrientation(MinHandleRect.anchorMin[(int)SliderAxis]);
                oldNormalizedMaxValue = GetValueWithOrientation(MaxHandleRect.anchorMin[(int)SliderAxis]);
            }

            UpdateVisuals();

            if (oldNormalizedMinValue != NormalizedMinValue || oldNormalizedMaxValue != NormalizedMaxValue)
            {
                    OnValueChanged.Invoke(_minHandleValue, _maxHandleValue);
            }
        }

        /// <summary>
        /// Get cached references.
        /// </summary>
        private void UpdateCachedReferences()
        {
            if (_fillRect)
            {
                _fillTransform = _fillRect.transform;

                if (_fillTransform.parent)
                    _fillContainerRect = _fillTransform.parent.GetComponent<RectTransform>();
            }
            else
            {
                _fillContainerRect = null;
            }

            if (_minFillRect)
            {
                _minFillTransform = _minFillRect.transform;

                if (_minFillTransform.parent)
                    _minFillContainerRect = _minFillTransform.parent.GetComponent<RectTransform>();
            }
            else
            {
                _minFillContainerRect = null;
            }

            if (_maxFillRect)
            {
                _maxFillTransform = _maxFillRect.transform;

                if (_maxFillTransform.parent)
                    _maxFillContainerRect = _maxFillTransform.parent.GetComponent<RectTransform>();
            }
            else
            {
                _maxFillContainerRect = null;
            }

            // This is reset first so the handle container ends up null when a handle has no
            // parent. Such a handle also returns early and skips the checks after it.
            _handleContainerRect = null;

            if (MinHandleRect)
            {
                _minHandleTransform = _minHandleRect.transform;
                if (_minHandleTransform.parent == null)
                    return;
                _handleContainerRect = _minHandleTransform.parent.GetComponent<RectTransform>();
            }
            if (MaxHandleRect)
            {
                _maxHandleTransform = MaxHandleRect.transform;
                if (_maxHandleTransform.parent == null)
                    return;
                RectTransform maxHandleContainerRect = _maxHandleTransform.parent.GetComponent<RectTransform>();
                if (_handleContainerRect != null && _handleContainerRect != maxHandleContainerRect)
                {
                    Debug.LogWarning("Handles should have the same parent.");
                }
                // If the handles have different parents, only a warning is logged, and the max
                // handle's parent is the one used.
                _handleContainerRect = maxHandleContainerRect;
            }
        }

        /// <summary>
        /// Clamp the input within the allowed values and also round it if WholeNumbers is true.
        /// </summary>
        /// <param name="input">The float value to clamp.</param>
        /// <returns>The clamped value.</returns>
        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, MinValue, MaxValue);
            if (WholeNumbers)
                newValue = Mathf.Round(newValue);
            return newValue;
        }

        private void SetMin(float input) { SetMin(input, true); }
        private void SetMax(float input) { SetMax(input, true); }

        /// <summary>
        /// The min handle is clamped to [MinValue, MaxHandleValue], so it can never pass the max
        /// handle. ClampValue later clamps it again to the full range and rounds it.
        /// </summary>
        protected virtual void SetMin(float input, bool sendCallback)
        {
            SetSliderValue(ref _minHandleValue, Mathf.Clamp(input, MinValue, MaxHandleValue), sendCallback);
        }

        /// <summary>
        /// The max handle is clamped to [MinHandleValue, MaxValue]. It therefore depends on the min
        /// handle having been set first.
        /// </summary>
        protected virtual void SetMax(float input, bool sendCallback)
        {
            SetSliderValue(ref _maxHandleValue, Mathf.Clamp(input, MinHandleValue, MaxValue), sendCallback);
        }

        /// <summary>
        /// An unchanged value returns early. It causes no visual update and no callback, which
        /// keeps repeated drags at a limit from firing events.
        /// </summary>
        protected virtual void SetSliderValue(ref float val, float input, bool sendCallback)
        {
            float clampedValue = ClampValue(input);
            if (val == clampedValue)
                return;
            // Set the value and rebuild the rects.
            val = clampedValue;
            // The rects are updated before listeners are invoked, so a listener that reads the
            // layout sees the new range.
            UpdateVisuals();

            if (!sendCallback)
                return;
            // Both current values are always passed, whichever handle changed.
            _onValueChanged.Invoke(_minHandleValue, _maxHandleValue);
        }

        /// <summary>
        /// Update the min max slider based on the mouse drag.
        /// </summary>
        /// <param name="eventData">Current PointerEventData.</param>
        /// <param name="cam">Event's associated camera.</param>
        /// <remarks>
        /// If no camera is associated with the event then pass null to cam.
        /// </remarks>
        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            // Handle positions are measured against the handle container when one exists.
            // Otherwise the fill container is used.
            RectTransform clickRect = _handleContainerRect ?? _fillContainerRect;
            // A zero or negative track length would make the division below invalid, so the drag
            // is ignored.
            if (clickRect == null || clickRect.rect.size[(int)SliderAxis] <= 0)
                return;

            Vector2 localCursor;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, cam, out localCursor))
                return;
            // This moves the origin from the rect's pivot to its lower-left corner, so 0 is the
            // start of the track. For example, on a 200-wide track, a cursor 50 units from the
            // left with no offset gives 50/200 = 0.25.
            localCursor -= clickRect.rect.position;

            if (_selectedHandle == ClickedHandle.MinHandle)
            {
                // Subtracting the click offset keeps the handle from jumping so its pivot sits
                // under the cursor.
                float val = Mathf.Clamp01((localCursor - _clickOffset)[(int)SliderAxis] / clickRect.rect.size[(int)SliderAxis]);
                NormalizedMinValue = GetValueWithOrientation(val);
            }
            else if (_selectedHandle == ClickedHandle.MaxHandle)
            {
                float val = Mathf.Clamp01((localCursor - _clickOffset)[(int)SliderAxis] / clickRect.rect.size[(int)SliderAxis]);
                NormalizedMaxValue = GetValueWithOrientation(val);
            }
        }

        private float GetValueWithOrientation(float val)
        {
            return ReverseValue ? 1 - val : val;
        }

        private bool CanDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        // Update the slider's position based on the mouse.
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!CanDrag(eventData))
                return;

            // The offset is reset so a press outside any handle does not reuse the previous grab
            // point.
            _clickOffset = Vector2.zero;

            // Figure out if the click happened within the min max slider handle rect.
            if (_handleContainerRect != null)
            {
                Vector2 localMousePos;

                bool withinMinHandleRect = RectTransformUtility.RectangleContainsScreenPoint(MinHandleRect, eventData.position, eventData.enterEventCamera);
                bool withinMaxHandleRect = RectTransformUtility.RectangleContainsScreenPoint(MaxHandleRect, eventData.position, eventData.enterEventCamera);

                // When both handles are hit, the graphic with the greater depth (drawn on top)
                // wins, which matches what the player sees.
                if (withinMinHandleRect && withinMaxHandleRect)
                {
                    // The click happened within both the handle rects, we need to determine which one to use.
                    // Use the handle depth to determine which one we should consider.
                    if (_minHandleGraphic.depth > _maxHandleGraphic.depth)
                    {
                        withinMaxHandleRect = false;
                    }
                    else
                    {
                        withinMinHandleRect = false;
                    }
                }

                if (withinMinHandleRect)
                {
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(MinHandleRect, eventData.position, eventData.pressEventCamera, out localMousePos))
                    {
                        targetGraphic = _minHandleGraphic;
                        _selectedHandle = ClickedHandle.MinHandle;
                        _clickOffset = localMousePos;
                    }
                }
                else if (withinMaxHandleRect)
                {
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(MaxHandleRect, eventData.position, eventData.pressEventCamera, out localMousePos))
                    {
                        targetGraphic = _maxHandleGraphic;
                        _selectedHandle = ClickedHandle.MaxHandle;
                        _clickOffset = localMousePos;
                    }
                }
                else
                {
                    _selectedHandle = ClickedHandle.NoHandle;
                }

                // Equal values override the hit test, because either handle may need to move.
                // OnDrag picks one from the first movement.
                if (Mathf.Approximately(MinHandleValue, MaxHandleValue))
                    _selectedHandle = ClickedHandle.BothHandles;
            }
            else
            {
                // With no handle container, a press jumps straight to the cursor. In that case
                // _selectedHandle is left as it was.
                UpdateDrag(eventData, eventData.pressEventCamera);
            }

            base.OnPointerDown(eventData);
        }

        // Update the MinHandleValue or MaxHandleValue of the slider based on the drag. When both handles sit on the same value,
        // the drag direction decides which handle gets selected.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!CanDrag(eventData))
                return;

            if (_selectedHandle == ClickedHandle.BothHandles)
            {
                // The state is cycled through Normal so the newly chosen targetGraphic gets the
                // Pressed transition.
                var newState = SelectionState.Normal;
                DoStateTransition(newState, true);

                var delta = eventData.delta[(int) SliderAxis];
                // In a reversed direction, negative screen movement means larger values, so it
                // selects the max handle.
                if (delta < 0 && ReverseValue)
                {
                    targetGraphic = _maxHandleGraphic;
                    _selectedHandle = ClickedHandle.MaxHandle;
                }
                else if (delta > 0 && ReverseValue)
                {
                    targetGraphic = _minHandleGraphic;
                    _selectedHandle = ClickedHandle.MinHandle;
                }
                else
                // Normal left right up down
                {
                    // A zero delta leaves BothHandles in place. UpdateDrag then moves nothing
                    // until a later event has a direction.
                    if (delta < 0)
                    {
                        targetGraphic = _minHandleGraphic;
                        _selectedHandle = ClickedHandle.MinHandle;
                    }
                    else if (delta > 0)
                    {
                        targetGraphic = _maxHandleGraphic;
                        _selectedHandle = ClickedHandle.MaxHandle;
                    }
                }

                newState = SelectionState.Pressed;
                DoStateTransition(newState, true);
            }

            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        // Allow for keyboard events.
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }

            // Arrow keys adjust the value only along the slider axis, and only when no selectable
            // lies that way. Otherwise normal navigation applies.
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (SliderAxis == Axis.Horizontal && FindSelectableOnLeft() == null)
                        MoveClickedHandle(ReverseValue);
                    else
                        base.OnMove(eventData);
                    break;

                case MoveDirection.Up:
                    if (SliderAxis == Axis.Vertical && FindSelectableOnUp() == null)
                        MoveClickedHandle(!ReverseValue);
                    else
                        base.OnMove(eventData);
                    break;

                case MoveDirection.Right:
                    if (SliderAxis == Axis.Horizontal && FindSelectableOnRight() == null)
                        MoveClickedHandle(!ReverseValue);
                    else
                        base.OnMove(eventData);
                    break;

                case MoveDirection.Down:
                    if (SliderAxis == Axis.Vertical && FindSelectableOnDown() == null)
                        MoveClickedHandle(ReverseValue);
                    else
                        base.OnMove(eventData);
                    break;
            }
        }

        /// <summary>
        /// A reverse of false lowers the selected handle and true raises it. Nothing moves until a
        /// handle has been chosen by pointer.
        /// </summary>
        private void MoveClickedHandle(bool reverse)
        {
            if (_selectedHandle == ClickedHandle.MinHandle)
            {
                var newVal =  !reverse ?
                    MinHandleValue - StepSize : MinHandleValue + StepSize;
                SetMin(newVal);
            }
            else if (_selectedHandle == ClickedHandle.MaxHandle)
            {
                var newVal =  !reverse ?
                    MaxHandleValue - StepSize : MaxHandleValue + StepSize;
                SetMax(newVal);
            }
        }

        public override Selectable FindSelectableOnLeft()
        {
            // In automatic navigation, moving along the slider axis reports no neighbour, so
            // OnMove uses those keys to change the value.
            if (navigation.mode == Navigation.Mode.Automatic && SliderAxis == Axis.Horizontal)
                return null;
            return base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            if (navigation.mode == Navigation.Mode.Automatic && SliderAxis == Axis.Horizontal)
                return null;
            return base.FindSelectableOnRight();
        }

        public override Selectable FindSelectableOnUp()
        {
            if (navigation.mode == Navigation.Mode.Automatic && SliderAxis == Axis.Vertical)
                return null;
            return base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnDown()
        {
            if (navigation.mode == Navigation.Mode.Automatic && SliderAxis == Axis.Vertical)
                return null;
            return base.FindSelectableOnDown();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // With the threshold off, the handle follows from the first pixel of movement instead
            // of after the drag threshold.
            eventData.useDragThreshold = false;
        }

        /// <summary>
        /// Set the direction of the slider.
        /// </summary>
        /// <param name="direction">The direction of the slider.</param>
        /// <param name="includeRectLayouts">Should the rect layouts be included?.</param>
        public void SetDirection(Direction direction, bool includeRectLayouts)
        {
            Axis oldSliderAxis = SliderAxis;
            bool oldReverseValue = ReverseValue;
            SliderDirection = direction;

            if (!includeRectLayouts)
                return;

            // Changing between horizontal and vertical swaps the rect's layout axes. Changing
            // reversal mirrors it on the current axis.
            if (SliderAxis != oldSliderAxis)
                RectTransformUtility.FlipLayoutAxes(transform as RectTransform, true, true);

            if (ReverseValue != oldReverseValue)
                RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, (int)SliderAxis, true, true);
        }

        bool ICanvasElement.IsDestroyed()
        {
            return IsDestroyed();
        }

        Transform ICanvasElement.transform
        {
            get { return transform; }
        }
    }
}
