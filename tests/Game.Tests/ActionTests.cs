using System.Collections.Generic;
using ActionSystem;
using StandIn;
using UnityEngine;
using Xunit;

public class ActionTests
{
    private class Holder
    {
        public float Value { get; set; }
    }

    public ActionTests()
    {
        Host.Reset();
    }

    [Fact]
    public void SequenceRunsStepsInOrder()
    {
        var group = new ActionGroup(false);
        var log = new List<string>();
        var sequence = Action.Sequence(group);
        sequence.Call(() => log.Add("a"));
        sequence.Delay(1f);
        sequence.Call(() => log.Add("b"));

        // Half a second runs the first call and half of the one-second delay. The next 0.6 s
        // brings the total to 1.1 s, so the delay ends and "b" runs in the same update.
        group.Update(0.5f);
        Assert.Equal(new[] { "a" }, log);
        group.Update(0.6f);
        Assert.Equal(new[] { "a", "b" }, log);
        Assert.True(sequence.IsCompleted());
    }

    [Fact]
    public void LoopingSequenceStartsOver()
    {
        var group = new ActionGroup(false);
        int passes = 0;
        var sequence = group.Sequence(true);
        sequence.Call(() => passes++);
        sequence.Delay(1f);

        // Five updates of 0.5 s cover 2.5 s. Passes start at 0, 1 and 2 s, so the call runs three
        // times, and the looping sequence never completes.
        for (int i = 0; i < 5; i++)
        {
            group.Update(0.5f);
        }

        Assert.Equal(3, passes);
        Assert.False(sequence.IsCompleted());
    }

    [Fact]
    public void InstantCompleteRunsTheRestAtOnce()
    {
        var group = new ActionGroup(false);
        var holder = new Holder();
        bool called = false;
        var sequence = group.Sequence();
        // Animates Value from 0 to 10 over 2 s. After 0.5 s, a quarter of the way, the default
        // curve gives 2.5.
        sequence.Property(holder.GetProperty(h => h.Value), 10f, 2f);
        sequence.Call(() => called = true);

        group.Update(0.5f);
        Assert.Equal(2.5f, holder.Value, 3);
        // InstantComplete must set the tween to its end value and run the remaining Call at once.
        sequence.InstantComplete();

        Assert.Equal(10f, holder.Value);
        Assert.True(called);
        Assert.True(sequence.IsCompleted());
    }

    [Fact]
    public void EasingSamples()
    {
        Curve cubic = Ease.InOutCubic;
        // The default curve returns t unchanged. For in-out cubic, 4·0.25³ = 0.0625, and the
        // mirrored half gives 0.9375 at 0.75. The three-argument form maps the 0.5 result onto
        // 10..20, giving 15, and a t above 1 gives 1.
        Assert.Equal(0.25f, default(Curve).Sample(0.25f));
        Assert.Equal(0.0625f, cubic.Sample(0.25f), 5);
        Assert.Equal(0.9375f, cubic.Sample(0.75f), 5);
        Assert.Equal(15f, cubic.Sample(0.5f, 10f, 20f), 5);
        Assert.Equal(1f, cubic.Sample(3f));
    }

    [Fact]
    public void J40_MassEditPositionOnEventMovesItsObjectOverFrames()
    {
        var go = new GameObject("mover");
        // The object stays inactive while the component is configured, so the listen event name is
        // in place before activation.
        go.SetActive(false);
        var mover = go.AddComponent<MassEditPositionOnEvent>();
        mover.Positions.Add(new MassEditPositionOnEvent.ScaleInfo { Position = new Vector3(2f, 0f, 0f), Duration = 1f });
        // Sets the private listen event name by reflection. (Events)"Move" converts the string to
        // the event type.
        EventTests.SetField(mover, "_ListenEventName", (Events)"Move");
        go.SetActive(true);
        Host.Frame();

        go.DispatchEvent("Move");
        // 30 frames of 1/60 s are half of the 1 s move, so x should be near 1, and the range
        // allows for a frame either side. 70 frames in all pass the duration, leaving x exactly at
        // the target 2.
        Host.Frames(30, 1 / 60f);
        Assert.InRange(go.transform.position.x, 0.9f, 1.1f);
        Host.Frames(40, 1 / 60f);

        Assert.Equal(2f, go.transform.position.x, 4);
    }

    [Fact]
    public void J40_ClampRotationOnEventKeepsASmallNegativeTurnInsideARangeAroundZero()
    {
        var go = new GameObject("dial");
        go.SetActive(false);
        var clamp = go.AddComponent<ClampRotationOnEvent>();
        clamp.MinRotation = new Vector3(0f, 0f, -45f);
        clamp.MaxRotation = new Vector3(0f, 0f, 45f);
        EventTests.SetField(clamp, "_ListenEventName", (Events)"Clamp");
        go.SetActive(true);

        // Euler angles read back in 0..360, so -30 shows as 330. It lies inside -45..45 and is
        // kept. -60 is clamped to -45, which reads back as 315.
        go.transform.localEulerAngles = new Vector3(0f, 0f, -30f);
        go.DispatchEvent("Clamp");
        Assert.Equal(330f, go.transform.localEulerAngles.z, 3);
        go.transform.localEulerAngles = new Vector3(0f, 0f, -60f);
        go.DispatchEvent("Clamp");

        Assert.Equal(315f, go.transform.localEulerAngles.z, 3);
    }
}
