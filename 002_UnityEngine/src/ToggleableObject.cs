/*
 * Makes an interactive object flip between on and off when clicked, or when it receives ToggleOn
 * or ToggleOff events. Each change invokes the matching UnityEvent, updates IsToggled and
 * dispatches ToggledOn or ToggledOff from this object so a group can react.
 */
using UnityEngine;
using UnityEngine.Events;

[DefaultUnityInspector]
public class ToggleableObject : InteractiveObject
{
    [SerializeField] private bool _ToggleActive = true;
    public bool ToggleActive { get => _ToggleActive; set => _ToggleActive = value; }

    [SerializeField] private bool _IsToggled = false;
    public bool IsToggled { get => _IsToggled; set => _IsToggled = value; }

    public UnityEvent OnToggleOn;
    public UnityEvent OnToggleOff;

    protected override void Awake()
    {
        base.Awake();
        EventSystem.Connect(gameObject, Events.MouseUpAsButton, OnMouseUpAsButtonEvent);

        EventSystem.Connect(gameObject, "ToggleOn", OnToggleOnEvent);
        EventSystem.Connect(gameObject, "ToggleOff", OnToggleOffEvent);
    }

    protected virtual void Start()
    {
        // Runs in Start, after this object's Awake has connected its hooks, so a state saved as
        // toggled is applied with the full ToggleOn side effects.
        if (IsToggled)
        {
            ToggleOn();
        }
    }

    private void OnMouseUpAsButtonEvent(EventData data)
    {
        // Clicks and ToggleOn or ToggleOff events are ignored while disabled or when ToggleActive
        // is off; the public ToggleOn and ToggleOff methods skip this check.
        if (!isActiveAndEnabled || !ToggleActive)
        {
            return;
        }
        if (IsToggled)
        { 
            ToggleOff();
        }
        else
        {
            ToggleOn();
        }
    }

    protected override void OnMouseEnterEvent(EventData data)
    {
        base.OnMouseEnterEvent(data);
    }
    protected override void OnMouseExitEvent(EventData data)
    {
        base.OnMouseExitEvent(data);
    }

    protected void OnToggleOnEvent(EventData data)
    {
        if (!isActiveAndEnabled || !ToggleActive)
        {
            return;
        }
        ToggleOn();
    }

    protected void OnToggleOffEvent(EventData data)
    {
        if (!isActiveAndEnabled || !ToggleActive)
        {
            return;
        }
        ToggleOff();
    }

    public void ToggleOn()
    {
        // The UnityEvent runs before IsToggled changes, so its listeners still see the old state,
        // and the ToggledOn dispatch comes last.
        OnToggleOn.Invoke();
        IsToggled = true;
        EventSystem.DispatchEvent(gameObject, "ToggledOn", new EventData<GameObject>(gameObject));
    }
    public void ToggleOff()
    {
        OnToggleOff.Invoke();
        IsToggled = false;
        EventSystem.DispatchEvent(gameObject, "ToggledOff", new EventData<GameObject>(gameObject));
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        // Disabling or destroying always turns the object off, firing OnToggleOff and ToggledOff
        // even if it was already off.
        ToggleOff();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        ToggleOff();
    }
}
