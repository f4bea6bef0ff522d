/*
 * Rotates the object through a list of Euler-angle offsets when the event fires, tweening
 * eulerAngles step by step with optional pauses in one sequence. FillSequence calls EditChecks
 * itself after adding the steps; with Looping set this happens only on the first event.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq.Expressions;

using System.Reflection;
using ActionSystem;

public class MassEditRotationOnEvent : EditOnEvent
{
    [System.Serializable]
    public struct RotationInfo
    {
        public Vector3 Rotation;
        public float Duration;
        public Curve EasingCurve;
        public float DelayAfter;
    }

    public List<RotationInfo> Rotations = new List<RotationInfo>();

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
        }

    }

    void FillSequence()
    {
        Seq = Action.Sequence(GetActions(), this.Looping);

        foreach (var rotation in Rotations)
        {
            // Targets are the angles read when the sequence is built plus each offset, so the
            // steps do not add up from one to the next.
            Action.Property(Seq,
                  this.transform.GetProperty<Transform, Vector3>((Transform o) => o.eulerAngles),
                  transform.eulerAngles + rotation.Rotation,
                  rotation.Duration,
                  rotation.EasingCurve);
            if (rotation.DelayAfter != 0)
            {
                Action.Delay(Seq, rotation.DelayAfter);
            }
        }
        EditChecks(Seq);
    }

}
