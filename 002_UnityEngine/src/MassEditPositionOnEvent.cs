/*
 * Moves the object through a list of offsets when the event fires, as a chain of position tweens
 * with optional pauses in one sequence. LocalPosition picks between localPosition and world
 * position. Looping builds the sequence once; otherwise every event rebuilds it from wherever the
 * object is at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq.Expressions;

using System.Reflection;
using ActionSystem;

public class MassEditPositionOnEvent : EditOnEvent
{
    [System.Serializable]
    public struct ScaleInfo
    {
        public Vector3 Position;
        public float Duration;
        public Curve EasingCurve;
        public float DelayAfter;
    }

    public List<ScaleInfo> Positions = new List<ScaleInfo>();

    public bool Looping = false;
    public bool LocalPosition = false;

    ActionSequence Seq;

    public override void Start()
    {
        base.Start();
    }

    public override void OnEventFunc(EventData data)
    {
        if (Seq == null || !Looping)
        {
            FillSequence();
            EditChecks(Seq);
        }
    }

    void FillSequence()
    {
        Seq = Action.Sequence(GetActions(), this.Looping);
        if (!LocalPosition)
        {
            foreach (var position in Positions)
            {
                // Every target is computed from the position at build time, not from the previous
                // step, so offsets do not add up: starting at (0,0,0) with offsets (1,0,0) then
                // (0,2,0), the targets are (1,0,0) then (0,2,0).
                Action.Property(Seq,
                      this.transform.GetProperty<Transform, Vector3>((Transform o) => o.position),
                      transform.position + position.Position,
                      position.Duration,
                      position.EasingCurve);
                if (position.DelayAfter != 0)
                {
                    Action.Delay(Seq, position.DelayAfter);
                }
            }
        }
        else
        {
            foreach (var position in Positions)
            {
                // Same rule in local space: targets are the localPosition read at build time plus
                // each offset.
                Action.Property(Seq,
                      this.transform.GetProperty<Transform, Vector3>((Transform o) => o.localPosition),
                      transform.localPosition + position.Position,
                      position.Duration,
                      position.EasingCurve);
                if (position.DelayAfter != 0)
                {
                    Action.Delay(Seq, position.DelayAfter);
                }
            }
        }
    }
}
