/*
 * Plays background music on two AudioSources and crossfades between them. Each new request moves
 * the playing track to the secondary source to fade out and stop, while the new clip fades in on
 * the primary. Requests arrive as SetMusic and SetMusicVolume events on the game session, and a
 * music cue payload is turned into its MusicData. The last cue name and volume are serialized
 * fields. On GameLoaded the listeners are dropped, the saved state is read back, the saved cue
 * restarts before the room loads, and listening resumes afterwards.
 */
using System;
using ActionSystem;
using UnityEngine;
using UnityEngine.Serialization;

public class MusicController : MonoBehaviour, ISerializationCallbackReceiver
{
	[Serializable]
	public class SetMusicEvent : EventData
	{
		public AudioClip         Music;
		[Range(0f, 1f)]
		public float             Volume;
		[Range(0f, 3f)]
		public float             Pitch;
		public bool              Loop;

		public SetMusicEvent(AudioClip music, float volume = DefaultVolume, float pitch = 1f, bool loop = true)
		{
			Music   = music;
			Volume  = volume;
			Pitch   = pitch;
			Loop    = loop;
		}
	}

	[Serializable]
	public class SetMusicVolumeEvent : EventData
	{
		[Range(0f, 1f)]
		public float             Volume;
		public float             Duration;

		public SetMusicVolumeEvent(float volume = DefaultVolume, float duration = 1f)
		{
			Volume      = volume;
			Duration    = duration;
		}
	}

	public static MusicController Instance;
	public const float DefaultVolume = 0.5f;

	/// <summary>
	/// Changed only by cue payloads and save loading; a plain SetMusicEvent leaves it as it was.
	/// </summary>
	public static MusicCue       CurrentCue { get; private set; }

	/// <summary>
	/// Serialized so that FromJsonOverwrite in OnGameLoaded can restore the cue from the saved
	/// JSON; null or empty means no cue.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private string              LastCueName;
	[HideInInspector]
	[SerializeField]
	private float               LastVolume;

	private AudioSource         PrimaryMusicSource;
	private AudioSource         SecondaryMusicSource;

	public float                FadeDuration = 1f;

	private ActionSequence      FadeOutSeq;
	private ActionSequence      FadeInSeq;

	public void Awake()
	{
		Instance = this;

		AudioSettings.OnMusicVolumeUpdated.AddListener(OnMusicVolumeUpdated);

		// Initialize music sources
		PrimaryMusicSource      = gameObject.AddComponent<AudioSource>();
		SecondaryMusicSource    = gameObject.AddComponent<AudioSource>();

		SetSettings(PrimaryMusicSource);
		SetSettings(SecondaryMusicSource);

		ConnectToMusic();
		EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
	}

	private void OnMusicVolumeUpdated(float vol)
	{
		// Only the primary source is rescaled, so a fading-out secondary keeps its level; for
		// example, LastVolume 0.5 with setting 0.8 gives 0.4.
		PrimaryMusicSource.volume = LastVolume * vol;
	}

	private void ConnectToMusic()
	{
		EventSystem.Connect(Game.GameSession, "SetMusic", OnSetMusic);
		EventSystem.Connect(Game.GameSession, "SetMusicVolume", OnSetMusicVolume);
	}

	private void DisconnectFromMusic()
	{
		EventSystem.Disconnect(Game.GameSession, "SetMusic", OnSetMusic);
		EventSystem.Disconnect(Game.GameSession, "SetMusicVolume", OnSetMusicVolume);
	}

	private void OnGameLoaded(EventData obj)
	{
		CurrentCue = null;
		// Stops SetMusic events raised during the room load from replacing the restored track;
		// ConnectToMusic reconnects on PostRoomLoaded.
		DisconnectFromMusic();

		// The payload must be EventData<SaveFileInfo>; its MusicControllerJSON overwrites this
		// component's serialized fields, including LastCueName and LastVolume.
		JsonUtility.FromJsonOverwrite(((SaveGameManager.SaveFileInfo)(obj as EventData<SaveGameManager.SaveFileInfo>)).MusicControllerJSON, this);

		// Load the data saved in the last session
		EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () =>
		{
			// With no saved cue, a null clip keeps the saved volume and fades out any current
			// track without starting a new one.
			if (string.IsNullOrEmpty(LastCueName))
			{
				CurrentCue = null;
				OnSetMusic(new SetMusicEvent(null, LastVolume));
				return;
			}
			// The cue loads asynchronously, so CurrentCue and playback are set in the callback; a
			// null result passes a null clip and only fades out the current track.
			AssetManager.Instance.MusicCues.LoadAsset(LastCueName, (op) =>
			{
				CurrentCue = op.Result;
				AudioClip musicClip = CurrentCue ? CurrentCue.MusicData.Music : null;
				OnSetMusic(new SetMusicEvent(musicClip, LastVolume, loop: true));
			});
		});

		EventRoutine.Create(Game.GameSession, "PostRoomLoaded", ConnectToMusic);
	}

	public void FadeVolume(float volume, float duration)
	{
		FadeVolume(PrimaryMusicSource, volume, duration);
	}

	private void OnSetMusicVolume(EventData obj)
	{
		var evt = obj as SetMusicVolumeEvent;
		// Expects a SetMusicVolumeEvent payload; the fade targets the primary source only.
		FadeVolume(PrimaryMusicSource, evt.Volume, evt.Duration);
	}

	private void SetSettings(AudioSource source)
	{
		source.volume = DefaultVolume;
		source.loop = true;
		source.playOnAwake = false;
	}

	public void OnSetMusic(EventData obj)
	{
		var evt = obj as SetMusicEvent;
		if (evt == null)
		{
			// Any payload other than SetMusicEvent is treated as EventData<MusicCue>; a null cue
			// means silence and clears the saved cue name.
			CurrentCue = (MusicCue)(obj as EventData<MusicCue>);
			if (CurrentCue)
			{
				evt = CurrentCue.MusicData;
				LastCueName = CurrentCue.name;
			}
			else
			{
				evt = new SetMusicEvent(null);
				LastCueName = null;
			}
		}
		// Crossfade: the playing source becomes the secondary and fades out, while the idle one
		// becomes primary for the new clip.
		if (PrimaryMusicSource.isPlaying)
		{
			SwapSources();
			FadeOutSource(SecondaryMusicSource);
		}
		PrimaryMusicSource.clip = evt.Music;
		PrimaryMusicSource.pitch = evt.Pitch;
		PrimaryMusicSource.loop = evt.Loop;

		if (PrimaryMusicSource.clip)
		{
			PrimaryMusicSource.Play();
			FadeInSource(PrimaryMusicSource, evt.Volume);
		}
		// Stored even when the clip is null, so later volume changes and saves keep this level.
		LastVolume = evt.Volume;
	}

	private void FadeInSource(AudioSource source, float volume = DefaultVolume)
	{
		// An unfinished fade-in is completed at once; then this source starts from silence and
		// rises to the new level over FadeDuration.
		FadeInSeq?.InstantComplete();
		source.volume = 0f;
		FadeInSeq = FadeVolume(source, volume, FadeDuration);
	}

	private ActionSequence FadeVolume(AudioSource source, float volume, float duration)
	{
		var sequence = this.GetActions().Sequence();
		// The target is the requested volume times the player's music setting, while LastVolume
		// keeps the unscaled request.
		sequence.Property(source.GetProperty(o => o.volume), volume * AudioSettings.Instance.MusicVolume, duration, Ease.Default);
		LastVolume = volume;
		return sequence;
	}

	private void FadeOutSource(AudioSource source)
	{
		FadeOutSeq?.InstantComplete();
		var sequence = this.GetActions().Sequence();
		sequence.Property(source.GetProperty(o => o.volume), 0f, FadeDuration, Ease.Default);
		// Stop runs only after the fade reaches zero; until then isPlaying stays true on the
		// secondary source.
		sequence.Call(source.Stop);
		FadeOutSeq = sequence;
	}

	private void SwapSources()
	{
		AudioSource temp = PrimaryMusicSource;
		PrimaryMusicSource = SecondaryMusicSource;
		SecondaryMusicSource = temp;
	}

	public void OnBeforeSerialize()
	{
	}
	public void OnAfterDeserialize()
	{
	}
}
