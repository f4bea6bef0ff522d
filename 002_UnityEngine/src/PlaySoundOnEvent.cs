using UnityEngine;

/// <summary>
/// Plays SoundClip on this object's AudioSource each time its event arrives, e.g. the dialogue
/// voice blip per typed character (UpdateSpeakingSound sets the clip from the speaker's voice).
/// </summary>
public class PlaySoundOnEvent : OnEvent
{
    public AudioClip SoundClip;
    [Range(0, 1)]
    public float Volume = 1f;
    [Range(-3, 3)]
    public float Pitch = 1f;
    /// <summary>Each play picks a pitch within Pitch ± PitchVariation.</summary>
    [Range(0, 3)]
    public float PitchVariation;

    /// <summary>False mutes it.</summary>
    public bool Active { get; set; } = true;

    private AudioSource Source;

    public override void OnEventFunc(EventData data)
    {
        if (!Active || !SoundClip)
        {
            return;
        }
        if (!Source)
        {
            Source = gameObject.GetOrAddComponent<AudioSource>();
        }
        Source.clip = SoundClip;
        Source.volume = Volume;
        Source.pitch = Pitch + PitchVariation * Random.Range(-1f, 1f);
        Source.Play();
    }
}
