/*
 * On its event, adds to an action sequence a tween that moves the canvas group's alpha to
 * TargetVal over Duration seconds with the chosen easing. The sequence is built from this
 * component's inherited actions, and EditChecks then receives it.
 */
using ActionSystem;
using System.Linq.Expressions;
using UnityEngine;
using static ActionExtensions;

public class FadeCanvasOnEvent : EditOnEvent {
    public CanvasGroup CanvasGroupToFade;
    [Range(0f, 1f)]
    public float TargetVal;
    public Ease EasingCurve;
    public float Duration = 0.25f;

    public override void OnEventFunc(EventData data) {
        var sequence = Action.Sequence(GetActions(this));

        Action.Property(sequence, CanvasGroupToFade.GetProperty(o => o.alpha), TargetVal, Duration, EasingCurve);

        EditChecks(sequence);
    }
}
