/// <summary>
/// On its event, dispatches SetMusic with Music to the game session, unless that cue is already
/// current and Repeat is off.
/// </summary>
public class PlayMusicOnEvent : OnEvent
{
    public MusicCue Music;
    public bool Repeat = false;

    public override void OnEventFunc(EventData data)
    {
        base.OnEventFunc(data);
        Play();
    }

    public void Play()
    {
        if (MusicController.CurrentCue == Music && !Repeat)
            return;
        EventSystem.DispatchEvent(Game.GameSession, "SetMusic", new EventData<MusicCue>(Music));
    }
}
