/*
 * Keeps a character's look in step across every child SpriteRenderer. The FlipX, Color and Alpha
 * setters write to all renderers, while their getters read only the first renderer found. Pose
 * forwards a pose name to the Animator as a trigger. GetFade and GetColorShift return an
 * ActionGroup that holds one property tween per renderer.
 */
using ActionSystem;
using System.Linq.Expressions;
using UnityEngine;

public class BasicCharacter : MonoBehaviour, ICharacter
{
    public bool FlipX
    {
        // GetComponentInChildren also searches this GameObject and returns the first match, so if
        // renderers differ, the getter reports only that one.
        get => GetComponentInChildren<SpriteRenderer>().flipX; set
        {
            var renderers = GetComponentsInChildren<SpriteRenderer>();

            foreach (var renderer in renderers)
            {
                renderer.flipX = value;
            }
        }
    }
    public Color Color
    {
        get => GetComponentInChildren<SpriteRenderer>().color; set
        {
            var renderers = GetComponentsInChildren<SpriteRenderer>();

            foreach (var renderer in renderers)
            {
                renderer.color = value;
            }
        }
    }
    string _Pose = "";
    public string Pose
    {
        get => _Pose; set
        {
            // "Default" is turned away with a warning, leaving both _Pose and the Animator
            // unchanged.
            if (value == "Default")
            {
                Debug.LogWarning("Attempted to set pose to 'Default', this feature is not yet implemented.");
                return;
            }

            _Pose = value;

            Animator animator = GetComponent<Animator>();
            // _Pose is already stored, so an inactive or disabled Animator keeps the new name but
            // gets no trigger.
            if (animator.isActiveAndEnabled)
            {
                animator.SetTrigger(value);
            }
        }
    }

    public ActionGroup GetFade(float alphaTarget, float fadeDuration, Curve fadeCurve)
    {
        ActionGroup group = new(false);

        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();

        foreach (var renderer in renderers)
        {
            // Renderers on objects that carry IgnoreFadeChild get no tween and keep their current
            // alpha.
            if (renderer.gameObject.GetComponent<IgnoreFadeChild>()) continue;
            Action.Property(group, renderer.GetAlphaProperty(), alphaTarget, fadeDuration, fadeCurve);
        }

        return group;
    }

    public float Alpha
    {
        get => GetComponentInChildren<SpriteRenderer>().color.a;
        set
        {
            var renderers = GetComponentsInChildren<SpriteRenderer>();

            foreach (var renderer in renderers)
            {
                renderer.SetAlpha(value);
            }
        }
    }

    public ActionGroup GetColorShift(Color target, float duration, Curve curve)
    {
        ActionGroup group = new(false);

        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();

        foreach (var renderer in renderers)
        {
            // This tweens the whole colour, alpha included, toward target on every renderer.
            Action.Property(group, renderer.GetProperty(o => o.color), target, duration, curve);
        }

        return group;
    }
}
