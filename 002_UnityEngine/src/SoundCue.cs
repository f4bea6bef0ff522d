using System;
using UnityEngine;

/// <summary>
/// A sound effect asset: each play picks one of its clips and plays it at Volume scaled by the
/// SFX volume, on a temporary object that is removed when the sound ends.
/// </summary>
[CreateAssetMenu(fileName = "SoundCue", menuName = "Settings/SoundCue")]
public class SoundCue : ScriptableObject
{
    public AudioClip[] Clips;
    [Range(0, 1)]
    public float Volume = 1;

    /// <summary>
    /// Seconds of one play (the longest clip).
    /// </summary>
    public float Length
    {
        get
        {
            float length = 0;
            foreach (var clip in Clips)
            {
                length = Math.Max(length, clip.length);
            }
            return length;
        }
    }

    /// <summary>
    /// Plays a random clip after delay seconds, repeat times in a row; endOnNextLine stops it at
    /// the next "LineStarted". Returns the playing source.
    /// </summary>
    public AudioSource Play(float delay = 0, bool endOnNextLine = false, int repeat = 1)
    {
        var clip = Clips.RandomFrom();
        var soundObject = new GameObject("SoundCue " + name);
        var source = soundObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = Volume * AudioSettings.GetVolumeFromSoundType(AudioSettings.SoundType.SFX);
        source.loop = repeat > 1;

        var sequence = soundObject.GetActions().Sequence();
        if (delay > 0)
        {
            sequence.Delay(delay);
            sequence.Call(source.Play);
        }
        else
        {
            source.Play();
        }
        sequence.Delay(clip.length * repeat);
        sequence.Call(ExtensionMethods.Destroy, soundObject);

        if (endOnNextLine)
        {
            EventRoutine.Create(Game.GameSession, Events.LineStarted, () =>
            {
                if (soundObject)
                {
                    soundObject.Destroy();
                }
            });
        }
        return source;
    }
}
