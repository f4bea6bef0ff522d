using System;
using UnityEngine;

using static ActionSystem.Action;
using System.Collections.Generic;

/// <summary>
/// Plays a random Sound Cue from a list when receiving desired events.
/// </summary>
public class PlaySoundCueOnEvent : EditOnEvent
{
    public List<SoundCue> Sounds;

    /// <summary> If true, the DispatchOnFinish action will spawn after the sound has fully played. </summary>
    public bool WaitForCompletion = true;

    /// <summary> How to repeat this sound cue. Refer to SoundCue.cs for additional code. </summary>
    public int Repeat = 1;

    /// <summary> The amount of delay before the sound starts playing. </summary>
    public float Delay;

    private ActionSystem.ActionGroup Grp; 

    public override void Awake()
    {
        base.Awake();

        Grp = this.GetActions();
    }

    public override void OnEventFunc(EventData data)
    {
        if(!isActiveAndEnabled)
        {
            return;
        }

        var sequence = Sequence(Grp, false);

        // The start delay goes into the sequence first, so anything queued after it waits as long
        // as the sound does before starting.
        if (Delay > 0)
        {
            ActionSystem.Action.Delay(sequence, Delay);
        }

        SoundCue snd = Sounds.RandomFrom();
        if (snd)
        {
            snd.Play(Delay, false, Repeat);
        }

        if(DispatchOnFinish)
        {
            if(snd != null && WaitForCompletion)
            {
                // The finish wait is added after the start delay, so Delay 0.5 and a cue Length of
                // 2 dispatch after 2.5 seconds.
                ActionSystem.Action.Delay(sequence, snd.Length);
            }

            sequence.Call(() =>
            {
                DispatchEvent();
            });
        }


        //Any checks you want to do last, use this function.
        EditChecks(sequence);
    }
}
