using System;
using UnityEngine;

namespace ActionSystem
{
    /// <summary>
    /// Standard easing functions. Default is linear.
    /// </summary>
    public enum Ease
    {
        Default,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic
    }

    /// <summary>
    /// An easing curve; an Ease converts to it and the default curve is linear.
    /// </summary>
    [Serializable]
    public struct Curve
    {
        public Ease Easing;

        public Curve(Ease easing)
        {
            Easing = easing;
        }

        public static implicit operator Curve(Ease easing)
        {
            return new Curve(easing);
        }

        /// <summary>The eased value for t in 0..1 (t is clamped).</summary>
        public float Sample(float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            switch (Easing)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return 1f - u * u;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * u * u;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    return 1f - u * u * u;
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - 4f * u * u * u;
                default:
                    return t;
            }
        }

        /// <summary>from + (to - from) * Sample(t).</summary>
        public float Sample(float t, float from, float to)
        {
            return from + (to - from) * Sample(t);
        }

        /// <summary>Sample(t / duration, start, end).</summary>
        public float Sample(float t, float start, float end, float duration)
        {
            return Sample(t / duration, start, end);
        }
    }
}
