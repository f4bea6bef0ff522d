/*
 * Three basic actions that groups and sequences run: a tween of a property toward a target, a
 * wait, and a one-time call. Advance returns the part of dt that goes past the action's end, so a
 * sequence can pass that time on to its next step in the same frame. Restart clears the state for
 * the next pass of a looping sequence, and InstantComplete jumps straight to the end.
 */
using System;
using UnityEngine;

namespace ActionSystem.Internal
{
    /// <summary>
    /// A tween of a property from its value when the tween starts to a target.
    /// </summary>
    public class PropertyAction<T> : ActionBase
    {
        /// <summary>
        /// Lerp is chosen once for each T. Any T other than float, Vector3 or Color throws in this
        /// static initializer, so the first use of that PropertyAction&lt;T&gt; fails with a
        /// TypeInitializationException.
        /// </summary>
        private static readonly Func<T, T, float, T> Lerp = (Func<T, T, float, T>)LerpFor(typeof(T));

        private readonly Property<T> Target;
        private readonly T To;
        private readonly float Duration;
        private readonly Curve Curve;
        private T From;
        private float Elapsed;
        private bool Started;

        internal PropertyAction(Property<T> target, T to, float duration, Curve curve)
        {
            Target = target;
            To = to;
            Duration = duration;
            Curve = curve;
        }

        private static Delegate LerpFor(Type type)
        {
            return type == typeof(float) ? new Func<float, float, float, float>(Mathf.Lerp)
                : type == typeof(Vector3) ? new Func<Vector3, Vector3, float, Vector3>(Vector3.Lerp)
                : type == typeof(Color) ? new Func<Color, Color, float, Color>((a, b, t) => new Color(
                    Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t)))
                : throw new NotSupportedException("No tween for " + type);
        }

        internal override float Advance(float dt)
        {
            if (!Started)
            {
                Started = true;
                // From is read on the first Advance, not in the constructor, so the tween starts
                // from the value the property has when this step is reached. After a Restart it
                // reads that value again.
                From = Target.Get();
            }
            Elapsed += dt;
            // A Duration of 0 or less samples 1 and jumps straight to To. Sample clamps values
            // above 1, so a frame that overshoots still lands on To.
            Target.Set(Lerp(From, To, Curve.Sample(Duration > 0f ? Elapsed / Duration : 1f)));
            // For example, with Duration 0.5, Elapsed 0.4 and dt 0.25, Elapsed becomes 0.65 and
            // 0.15 is returned to the next step.
            return Math.Max(0f, Elapsed - Duration);
        }

        internal override void Restart()
        {
            Started = false;
            Elapsed = 0f;
        }

        public override bool IsCompleted()
        {
            // Started keeps a zero-length tween from counting as complete before it has set its
            // value once.
            return Started && Elapsed >= Duration;
        }

        /// <summary>Sets the target value now.</summary>
        public override void InstantComplete()
        {
            Started = true;
            Elapsed = Duration;
            Target.Set(To);
        }
    }

    internal class DelayAction : ActionBase
    {
        private readonly float Seconds;
        private float Elapsed;
        private bool Started;

        public DelayAction(float seconds)
        {
            Seconds = seconds;
        }

        internal override float Advance(float dt)
        {
            Started = true;
            Elapsed += dt;
            return Math.Max(0f, Elapsed - Seconds);
        }

        internal override void Restart()
        {
            Started = false;
            Elapsed = 0f;
        }

        public override bool IsCompleted()
        {
            // Started likewise keeps a zero-second delay from counting as complete before it has
            // been advanced once.
            return Started && Elapsed >= Seconds;
        }

        public override void InstantComplete()
        {
            Started = true;
            Elapsed = Seconds;
        }
    }

    internal class CallAction : ActionBase
    {
        private readonly System.Action Fn;
        private bool Done;

        public CallAction(System.Action fn)
        {
            Fn = fn;
        }

        internal override float Advance(float dt)
        {
            InstantComplete();
            // A call takes no time, so all of dt is passed on to the next step.
            return dt;
        }

        internal override void Restart()
        {
            Done = false;
        }

        public override bool IsCompleted()
        {
            return Done;
        }

        public override void InstantComplete()
        {
            // Done makes Fn run at most once per pass, even when InstantComplete is followed by
            // Advance.
            if (!Done)
            {
                Done = true;
                Fn();
            }
        }
    }
}
