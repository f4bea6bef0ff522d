/*
 * Changes the object's localScale through a list of offsets when the event fires, each step a
 * tween with an optional pause after it in one sequence. Looping builds the sequence once;
 * otherwise each event rebuilds and rechecks it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq.Expressions;

using System.Reflection;
using ActionSystem;

public class MassEditScaleOnEvent : EditOnEvent
{
    [System.Serializable]
    public struct ScaleInfo
    {
        public Vector3 Scale;
        public float Duration;
        public Curve EasingCurve;
        public float DelayAfter;
    }

    public List<ScaleInfo> Scales = new List<ScaleInfo>();

    public bool Looping = false;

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

        foreach (var scale in Scales)
        {



            // The offset is added, not multiplied: a scale of (1,1,1) with Scale (0.5,0,0) tweens
            // to (1.5,1,1).
            Action.Property(Seq,
                  this.transform.GetProperty<Transform, Vector3>((Transform o) => o.localScale),
                  transform.localScale + scale.Scale,
                  scale.Duration,
                  scale.EasingCurve);
            if (scale.DelayAfter != 0)
            {
                Action.Delay(Seq, scale.DelayAfter);
            }
        }
    }

}
