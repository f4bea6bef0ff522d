/*
 * Holds one character's talk-sound settings as an asset; each enabled asset registers itself in a
 * static dictionary keyed by its asset name, replacing any earlier entry with that name.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (fileName = "CharacterVoice", menuName = "Settings/CharacterVoice", order = 3)]
public class CharacterVoice : ScriptableObject
{
	public static Dictionary<string, CharacterVoice> AllVoices = new Dictionary<string, CharacterVoice>();
	
	public AudioClip TalkSound;
	[Range(0f, 1f)]
	public float Volume = 0.2f;
	[Range(-3f, 3f)]
	public float Pitch;
	[Range(0f, 3f)]
	public float PitchVariation = 0.04f;

	private void OnEnable()
	{
        AllVoices[name] = this;
    }

}
