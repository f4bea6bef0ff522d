/*
 * Updates the sibling PlaySoundOnEvent from the speaking character's voice settings and toggles it
 * on or off, reacting to two game-session events connected in Awake; GetComponent must find that
 * component there.
 */
using UnityEngine;

public class UpdateSpeakingSound : MonoBehaviour
{
	public CharacterVoice DefaultVoice;

	PlaySoundOnEvent DialogueSpeaker;

	void Awake()
	{
		DialogueSpeaker = GetComponent<PlaySoundOnEvent>();
		EventSystem.Connect(Game.GameSession, "CharacterSpeakingInfo", OnCharacterSpeakingInfo);
		EventSystem.Connect(Game.GameSession, "SetCharacterVoicesActive", OnSetCharacterVoiceActive);
	}

	private void OnSetCharacterVoiceActive(EventData obj)
	{
		DialogueSpeaker.Active = (bool)(obj as BoolEvent);
	}

	private void OnCharacterSpeakingInfo(EventData obj)
	{
		// A character without a voice falls back to DefaultVoice.
		CharacterVoice voice = ((CharacterSettings)(obj as EventData<CharacterSettings>)).Voice ?? DefaultVoice;
		DialogueSpeaker.SoundClip = voice.TalkSound;
		DialogueSpeaker.Pitch = voice.Pitch;
		DialogueSpeaker.PitchVariation = voice.PitchVariation;
		DialogueSpeaker.Volume = voice.Volume;
	}
}
