using ActionSystem.Internal;

namespace ActionSystem
{
    /// <summary>
    /// Builds actions: sequences in groups, tweens, delays and calls.
    /// </summary>
    public static class Action
    {
        /// <summary>A new sequence in parent; its steps are added afterwards. A looping one restarts when done.</summary>
        public static ActionSequence Sequence(ActionGroup parent, bool looping = false)
        {
            var sequence = new ActionSequence(looping);
            parent.AddAction(sequence);
            return sequence;
        }

        /// <summary>
        /// Tweens property from its value when the tween starts to target over duration seconds,
        /// eased by curve: a step of a sequence, or alongside the other actions of a group.
        /// </summary>
        public static PropertyAction<T> Property<T>(ActionGroup parent, Property<T> property, T target, float duration, Curve curve = default)
        {
            var tween = new PropertyAction<T>(property, target, duration, curve);
            parent.AddAction(tween);
            return tween;
        }

        /// <summary>Appends a wait.</summary>
        public static void Delay(ActionSequence sequence, float seconds)
        {
            sequence.AddAction(new DelayAction(seconds));
        }

        /// <summary>Appends a call.</summary>
        public static void Call(ActionSequence sequence, System.Action fn)
        {
            sequence.AddAction(new CallAction(fn));
        }

        /// <summary>Appends the call fn(arg).</summary>
        public static void Call<T>(ActionSequence sequence, System.Action<T> fn, T arg)
        {
            sequence.AddAction(new CallAction(() => fn(arg)));
        }
    }
}
