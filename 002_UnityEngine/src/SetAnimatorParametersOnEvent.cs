/*
 * When the inherited event handler runs, applies a configured list of parameter settings to the
 * Animator on the same GameObject. Each AnimatorParameter stores a name, a type and a single
 * float, and SetParameter converts that float for the type: a cast for Int, nonzero means true for
 * Bool, and for Trigger nonzero sets it while zero resets it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SetAnimatorParametersOnEvent : OnEvent
{
    public List<AnimatorParameter> parametersToSet;

    public override void OnEventFunc(EventData data)
    {
        base.OnEventFunc(data);
        Animator anim = GetComponent<Animator>();
        // If no Animator is found, the handler returns and no parameter is applied.
        if (!anim)
        {
            return;
        }
        foreach (var animatorParameter in parametersToSet)
        {
            animatorParameter.SetParameter(anim);
        }
    }
}

[Serializable]
public struct AnimatorParameter
{
    public string parameterName;

    public enum ParameterType { Float, Int, Bool, Trigger }

    public ParameterType parameterType;

    // Use a float to set all values, and then cast as required
    public float parameterValue;

    public void SetParameter(Animator animator)
    {
        switch (this.parameterType)
        {
            case ParameterType.Float:
                animator.SetFloat(parameterName, this.parameterValue);
                break;
            case ParameterType.Int:
                // The cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
                animator.SetInteger(parameterName, (int)this.parameterValue);
                break;
            case ParameterType.Bool:
                animator.SetBool(parameterName, this.parameterValue != 0);
                break;
            case ParameterType.Trigger:
                if (this.parameterValue != 0)
                {
                    animator.SetTrigger(parameterName);
                }
                else
                {
                    animator.ResetTrigger(parameterName);
                }
                break;
        }
    }

}
