/*
 * Sets one parameter on the nearest Animator in this object or its parents when an event arrives,
 * either at once or after Delay seconds through an action sequence, and can dispatch an event
 * afterward. Float, Int and Bool values all share one stored float, and the Animator is looked up
 * lazily and cached.
 */
using UnityEngine;
using ActionSystem;

/// <summary>
/// Trigger an animation in the parent Animator component by name.
/// </summary>
public class AnimationTriggerOnEvent : EditOnEvent
{
    [System.Serializable]
    public enum ParameterType
    {
        Float,
        Int,
        Bool,
        Trigger
    }

    public string TriggerName = "DefaultTrigger";
    public ParameterType ParamType = ParameterType.Trigger;

    [SerializeField, HideInInspector]
    public float _FloatValue = 0f;
    /// <summary>
    /// Single stored value behind all three typed properties, so switching ParamType keeps the
    /// number entered earlier.
    /// </summary>
    public float FloatValue { get => _FloatValue; set => _FloatValue = value; }
    /// <summary>
    /// Any nonzero float reads as true; setting stores 1 or 0.
    /// </summary>
    public bool BoolValue { get => FloatValue == 0 ? false : true; set => FloatValue = value ? 1f : 0f; }
    /// <summary>
    /// Casting truncates toward zero: a stored 2.7 gives 2, and -1.5 gives -1.
    /// </summary>
    public int IntValue { get => (int)FloatValue; set => FloatValue = value; }
    public float Delay = 0;

    private Animator _TargetAnimator = null;
    private Animator TargetAnimator
    {
        get
        {
            // Unity's null check also catches a destroyed Animator, so the parent search runs
            // again until one is found.
            if (!_TargetAnimator)
            {
                _TargetAnimator = GetComponentInParent<Animator>();
            }
            return _TargetAnimator;
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void OnEventFunc(EventData data)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        // With a delay, setting the parameter and the optional dispatch are queued behind a wait
        // in a sequence on Actions instead of running now.
        if (Delay > 0.0f)
        {
            ActionSequence Seq = Action.Sequence(Actions);
            Action.Delay(Seq, Delay);
            Action.Call(Seq, SetParameter);
            if (DispatchOnFinish)
            {
                Action.Call(Seq, DispatchEvent);
            }
            EditChecks(Seq);
        }
        else
        {
            SetParameter();
            if (this.DispatchEvents)
                DispatchEvent();
        }
    }

    public void ToggleBoolValue()
    {
        BoolValue = !BoolValue;
    }

    public void SetParameter()
    {
        switch (ParamType)
        {
            case ParameterType.Trigger:
                SendTrigger(TriggerName);
                break;
            case ParameterType.Bool:
                TargetAnimator.SetBool(TriggerName, BoolValue);
                break;
            case ParameterType.Float:
                TargetAnimator.SetFloat(TriggerName, FloatValue);
                break;
            case ParameterType.Int:
                TargetAnimator.SetInteger(TriggerName, IntValue);
                break;
            default:
                return;
        }
    }

    public void ResetTrigger()
    {
        TargetAnimator.ResetTrigger(TriggerName);
    }

    //wrappers

    public void SendTrigger(string triggerName)
    {
        TargetAnimator.SetTrigger(triggerName);
    }

    public void ResetTrigger(string triggerName)
    {
        TargetAnimator.ResetTrigger(triggerName);
    }

    /// <summary>
    /// These read and write the Animator's current parameter directly, unlike FloatValue, which
    /// only holds the value SetParameter will send.
    /// </summary>
    public bool AnimatorBoolValue { get => TargetAnimator.GetBool(TriggerName); set => TargetAnimator.SetBool(TriggerName, value); }
    public int AnimatorintValue { get => TargetAnimator.GetInteger(TriggerName); set => TargetAnimator.SetInteger(TriggerName, value); }
    public float AnimatorFloatValue { get => TargetAnimator.GetFloat(TriggerName); set => TargetAnimator.SetFloat(TriggerName, value); }
}
