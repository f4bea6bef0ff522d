/*
 * Tweens a TextMesh's color toward TargetColor whenever the event fires: Awake caches the mesh,
 * then each event builds a sequence on the inherited Actions and passes it to EditChecks.
 */
using UnityEngine;
using System.Linq.Expressions;

using System.Reflection;
using ActionSystem;
using TMPro;

public class EditTextColorOnEvent : EditOnEvent
{
    public Color TargetColor = new Color(1,1,1,1);
    public float Duration = 1;
    public Curve EasingCurve = Ease.Linear;

    
    TextMesh Mesh;

    public override void Awake()
    {
        base.Awake();
        Mesh = GetComponent<TextMesh>();

    }

    public override void OnEventFunc(EventData data)
    {
        // Each event queues a new tween from the current color, over Duration seconds.
        var sequence = Action.Sequence(Actions);

        Action.Property(sequence,
              Mesh.GetProperty<TextMesh, Color>((TextMesh o) => o.color),
              TargetColor,
              Duration,
              EasingCurve);

        EditChecks(sequence);
    }

    void Update()
    {

    }
}
