/*
 * Plays a list of color steps on the object's SpriteRenderer, added if missing, when the event
 * fires. Each ColorInfo becomes a tween, optionally followed by a pause, in one sequence. With
 * Looping set, the sequence is built and checked only on the first event; otherwise each event
 * rebuilds it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq.Expressions;

using System.Reflection;
using ActionSystem;

public class MassEditColorOnEvent : EditOnEvent
{
    [System.Serializable]
    public struct ColorInfo
    {
        public Color Color;
        public float Duration;
        public Curve EasingCurve;
        public float DelayAfter;
    }

    public List<ColorInfo> Colors = new List<ColorInfo>();

    public bool Looping = false;

    SpriteRenderer Renderer;

    ActionSequence Seq;

    public override void Start()
    {
        base.Start();

        Renderer = this.GetOrAddComponent<SpriteRenderer>();
    }

    public override void OnEventFunc(EventData data)
    {
        if(Seq == null || !Looping)
        {
            FillSequence();
            EditChecks(Seq);
        }
        
    }

    void FillSequence()
    {
        Seq = Action.Sequence(GetActions(), this.Looping);

        foreach (var color in Colors)
        {
            Action.Property(Seq,
                  Renderer.GetProperty<SpriteRenderer, Color>((SpriteRenderer o) => o.color),
                  color.Color,
                  color.Duration,
                  color.EasingCurve);
            // A zero DelayAfter adds no delay action, so the next color starts straight away.
            if (color.DelayAfter != 0)
            {
                Action.Delay(Seq, color.DelayAfter);
            }
        }
    }

}
