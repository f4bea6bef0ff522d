/*
 * Asset holding one MusicController.SetMusicEvent preset, created with a null first argument and
 * the default volume.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MusicCue", menuName = "Settings/MusicCue", order = 3)]
public class MusicCue : ScriptableObject 
{
	public MusicController.SetMusicEvent MusicData = new MusicController.SetMusicEvent (null, MusicController.DefaultVolume, 1f, true);
}
