/// <summary>
/// The speaker's voice blip: a SpawnSoundOnEvent whose clip, pitch and volume UpdateSpeakingSound
/// sets from the speaking character's voice, and which can be switched off.
/// </summary>
public class PlaySoundOnEvent : SpawnSoundOnEvent
{
    /// <summary>False mutes it.</summary>
    public bool Active { get; set; } = true;

    public override void OnEventFunc(EventData data)
    {
        if (Active && SoundClip)
        {
            base.OnEventFunc(data);
        }
    }
}
