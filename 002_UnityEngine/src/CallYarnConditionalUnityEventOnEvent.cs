/*
 * On each received event, compares the named Yarn variable against Value using the chosen
 * comparison and invokes EventOnTrue or EventOnFalse; UseDefaultIfNotFound is passed on for
 * missing variables.
 */
using UnityEngine;
using UnityEngine.Events;
using Yarn;

public class CallYarnConditionalUnityEventOnEvent : OnEvent
{
    public string VariableName;
    public Value Value = new Yarn.Value(true);
    public YarnComparison.ComparisonType Comparison = YarnComparison.ComparisonType.EqualTo;
    public bool UseDefaultIfNotFound = true;
    public UnityEvent EventOnTrue;
    public UnityEvent EventOnFalse;
    public override void OnEventFunc(EventData data)
    {
        YarnComparison comparison = new YarnComparison(Value, Comparison, VariableName);
        if(comparison.Evaluate(UseDefaultIfNotFound))
            EventOnTrue.Invoke();
        else
            EventOnFalse.Invoke();
    }
}
