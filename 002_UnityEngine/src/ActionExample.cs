/*
 * Drives an endless animation: Start queues a tween of InterpolatedValue toward 5 over 3 seconds,
 * Reset appends back-and-forth position moves, and Update advances the shared group by the
 * smoothed frame time.
 */
using ActionSystem;
using UnityEngine;

public class ActionExample : MonoBehaviour
{
    public float InterpolatedValue { get; set; }
    public Curve EasingCurve = Ease.Linear;
    private ActionGroup Grp = new ActionGroup(false);

    void Start()
    {
        ActionSequence seq = Action.Sequence(Grp);
        Action.Property(seq, this.GetProperty(val => val.InterpolatedValue), 5f, 3f, EasingCurve);

        Reset(seq);
    }
    void Reset(ActionSequence seq)
    {
        Action.Property(seq, transform.GetProperty(val => val.position), new Vector3(5f, 3f, 2f), 2f, Ease.InOutCubic);
        Action.Property(seq, transform.GetProperty(val => val.position), new Vector3(-5f, 3f, 2f), 2f, Ease.InOutCubic);
        // Queues a call to Reset with a fresh sequence in the same group, so the two moves repeat
        // after each pass.
        Action.Call(seq, Reset, Action.Sequence(Grp, false));
    }

    void Update()
    {
        Grp.Update(Time.smoothDeltaTime);
    }
}
