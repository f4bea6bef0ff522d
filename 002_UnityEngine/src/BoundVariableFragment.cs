using System;
using UnityEngine;

/// <summary>
/// A fade value bound to a bool Yarn variable: Alpha moves to 1 while the variable is true and to
/// 0 while it is false, starting Delay seconds after the variable changes.
/// </summary>
[Serializable]
public class BoundVariableFragment
{
    /// <summary>
    /// Seconds a full fade takes.
    /// </summary>
    const float FadeDuration = 0.5f;

    [SerializeField] string VariableName;
    [SerializeField] float Delay;
    bool Shown;
    float Wait;

    public float Alpha { get; private set; }

    public BoundVariableFragment(string yarnVariableName, float delay = 0)
    {
        VariableName = yarnVariableName;
        Delay = delay;
    }

    bool VariableIsTrue => VariableStorage.TryGetVariable(VariableName, out var value) && value.AsBool;

    public void Update(float deltaTime)
    {
        bool shown = VariableIsTrue;
        if (shown != Shown)
        {
            Shown = shown;
            Wait = Delay;
        }
        if (Wait > 0)
        {
            Wait -= deltaTime;
            return;
        }
        float step = deltaTime / FadeDuration;
        Alpha = Shown ? Math.Min(1, Alpha + step) : Math.Max(0, Alpha - step);
    }

    /// <summary>
    /// Jumps to the variable's current state: fully shown or fully hidden.
    /// </summary>
    public void Reset()
    {
        Shown = VariableIsTrue;
        Alpha = Shown ? 1 : 0;
        Wait = 0;
    }
}
