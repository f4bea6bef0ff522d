using ActionSystem;
using UnityEngine;

/// <summary>
/// A character's visual on a node: pose, flip, tint and fades.
/// </summary>
public interface ICharacter
{
    bool FlipX { get; set; }
    Color Color { get; set; }
    string Pose { get; set; }
    float Alpha { get; set; }

    /// <summary>
    /// Actions that fade the character to alphaTarget over fadeDuration.
    /// </summary>
    ActionGroup GetFade(float alphaTarget, float fadeDuration, Curve fadeCurve);

    /// <summary>
    /// Actions that tint the character to target over duration.
    /// </summary>
    ActionGroup GetColorShift(Color target, float duration, Curve curve);
}
