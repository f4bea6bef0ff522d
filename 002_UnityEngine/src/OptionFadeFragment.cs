using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Cross-fades between named options: setting Option fades the previous option out and the new
/// one in; the first option starts fully shown. Options that are neither have alpha 0.
/// </summary>
public class OptionFadeFragment
{
    readonly float FadeInDuration, FadeOutDuration;
    readonly AnimationCurve FadeInCurve, FadeOutCurve;
    string Previous;
    float Time;

    public OptionFadeFragment(IEnumerable<string> options, float fadeInDuration, float fadeOutDuration, AnimationCurve fadeInCurve, AnimationCurve fadeOutCurve)
    {
        TargetOption = options.FirstOrDefault();
        Time = float.PositiveInfinity;
        FadeInDuration = fadeInDuration;
        FadeOutDuration = fadeOutDuration;
        FadeInCurve = fadeInCurve;
        FadeOutCurve = fadeOutCurve;
    }

    /// <summary>
    /// The option being faded to (the last one set).
    /// </summary>
    public string TargetOption { get; private set; }

    /// <summary>
    /// The chosen option; setting it starts a fade from the current one.
    /// </summary>
    public string Option
    {
        get => TargetOption;
        set
        {
            Previous = TargetOption;
            TargetOption = value;
            Time = 0;
        }
    }

    public void Update(float deltaTime)
    {
        Time += deltaTime;
    }

    public void InstantFinish()
    {
        Time = float.PositiveInfinity;
    }

    public float AlphaOf(string option)
    {
        if (option == TargetOption)
        {
            return FadeInCurve.Evaluate(Progress(FadeInDuration));
        }
        if (option == Previous)
        {
            return 1 - FadeOutCurve.Evaluate(Progress(FadeOutDuration));
        }
        return 0;
    }

    float Progress(float duration)
    {
        return duration > 0 ? Math.Min(1, Time / duration) : 1;
    }
}
