using System;
using System.Collections.Generic;

namespace ActionSystem
{
    /// <summary>
    /// Something that runs over time in a group or a sequence.
    /// </summary>
    public abstract class ActionBase
    {
        /// <summary>Runs for dt seconds; returns the part of dt left over once completed.</summary>
        internal abstract float Advance(float dt);

        /// <summary>Runs it again from the start (a looping sequence's next pass).</summary>
        internal abstract void Restart();

        public abstract bool IsCompleted();

        /// <summary>Runs it to its end now.</summary>
        public abstract void InstantComplete();
    }

    /// <summary>
    /// Actions advanced together; finished ones are dropped. An auto-updated group is ticked every
    /// frame by the game session while it has actions; one added to another group is ticked by
    /// that group instead.
    /// </summary>
    public class ActionGroup : ActionBase
    {
        internal static readonly List<ActionGroup> AutoGroups = new List<ActionGroup>();

        protected readonly List<ActionBase> Children = new List<ActionBase>();
        private bool AutoUpdate;

        /// <summary>autoUpdate false: only Update (or a parent group) advances it.</summary>
        public ActionGroup(bool autoUpdate = true)
        {
            AutoUpdate = autoUpdate;
        }

        /// <summary>Adds an action to run alongside the others (a sequence appends a step).</summary>
        public void AddAction(ActionBase action)
        {
            if (action is ActionGroup group)
            {
                group.AutoUpdate = false;
                AutoGroups.Remove(group);
            }
            Children.Add(action);
            if (AutoUpdate && !AutoGroups.Contains(this))
            {
                _ = Game.GameSession;
                AutoGroups.Add(this);
            }
        }

        /// <summary>A new sequence in this group.</summary>
        public ActionSequence Sequence(bool looping = false)
        {
            return Action.Sequence(this, looping);
        }

        /// <summary>Advances every action by deltaTime.</summary>
        public void Update(float deltaTime)
        {
            Advance(deltaTime);
        }

        internal static void UpdateAutoGroups(float deltaTime)
        {
            foreach (ActionGroup group in AutoGroups.ToArray())
            {
                group.Advance(deltaTime);
                if (group.IsCompleted())
                {
                    AutoGroups.Remove(group);
                }
            }
        }

        internal override float Advance(float dt)
        {
            float left = dt;
            foreach (ActionBase action in Children.ToArray())
            {
                left = Math.Min(left, action.Advance(dt));
                if (action.IsCompleted())
                {
                    Children.Remove(action);
                }
            }
            return IsCompleted() ? left : 0f;
        }

        internal override void Restart()
        {
            Children.ForEach(action => action.Restart());
        }

        public override bool IsCompleted()
        {
            return Children.Count == 0;
        }

        public override void InstantComplete()
        {
            foreach (ActionBase action in Children.ToArray())
            {
                action.InstantComplete();
            }
            Children.Clear();
        }
    }

    /// <summary>
    /// Steps run one after another; a looping sequence starts over when its last step ends. An
    /// empty sequence waits for steps.
    /// </summary>
    public class ActionSequence : ActionGroup
    {
        private bool Looping;
        private int Index;

        public ActionSequence(bool looping = false) : base(false)
        {
            Looping = looping;
        }

        public void Delay(float seconds)
        {
            Action.Delay(this, seconds);
        }

        public void Call(System.Action fn)
        {
            Action.Call(this, fn);
        }

        public void Call<T>(System.Action<T> fn, T arg)
        {
            Action.Call(this, fn, arg);
        }

        public void Call<T1, T2>(System.Action<T1, T2> fn, T1 arg1, T2 arg2)
        {
            Action.Call(this, () => fn(arg1, arg2));
        }

        public Internal.PropertyAction<T> Property<T>(Property<T> property, T target, float duration, Curve curve = default)
        {
            return Action.Property(this, property, target, duration, curve);
        }

        internal override float Advance(float dt)
        {
            while (Index < Children.Count)
            {
                ActionBase step = Children[Index];
                dt = step.Advance(dt);
                if (!step.IsCompleted())
                {
                    return 0f;
                }
                if (++Index == Children.Count && Looping)
                {
                    // One pass per frame at most, so a pass of instant steps cannot spin forever.
                    Restart();
                    return 0f;
                }
            }
            return dt;
        }

        internal override void Restart()
        {
            Index = 0;
            base.Restart();
        }

        public override bool IsCompleted()
        {
            return Index > 0 && Index >= Children.Count && !Looping;
        }

        /// <summary>Runs every remaining step to its end now and stops looping.</summary>
        public override void InstantComplete()
        {
            Looping = false;
            for (; Index < Children.Count; Index++)
            {
                Children[Index].InstantComplete();
            }
        }
    }
}
