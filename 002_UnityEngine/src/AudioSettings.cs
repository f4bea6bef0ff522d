/*
 * A ScriptableObject loaded on demand from Resources holds global, music and sound-effect volumes
 * between 0 and 1. Global volume is applied to Unity's AudioListener, and music changes are
 * broadcast through OnMusicVolumeUpdated so listeners can react. At startup it subscribes to the
 * session's "SettingsLoaded" event and then pushes the stored values out again. Callers get a
 * volume for a sound category through GetVolumeFromSoundType.
 */
using System;
using UnityEngine;

[DefaultUnityInspector]
[CreateAssetMenu(fileName = "AudioSettings", menuName = "Settings/AudioSettings", order = 1)]
public class AudioSettings : ScriptableObject, ISerializationCallbackReceiver
{
    public class AudioEvent : UnityEngine.Events.UnityEvent<float>
    {

    }

    [UnityEngine.SerializeField, Range(0, 1)]
    float _GlobalVolume = 1;
    [UnityEngine.SerializeField, Range(0, 1)]
    public float _MusicVolume = 1;
    [UnityEngine.SerializeField, Range(0, 1)]
    public float _SFXVolume = 1;
    /// <summary>
    /// Static, so listeners added here stay connected across every access to Instance.
    /// </summary>
    public static AudioEvent OnMusicVolumeUpdated = new AudioEvent();

    static AudioSettings _Instance { get; set; }
    /// <summary>
    /// Reloaded from Resources whenever the cached object is missing or destroyed.
    /// </summary>
    public static AudioSettings Instance {
		get {
			if (!_Instance) {
				_Instance = Resources.Load<AudioSettings>("ScriptableObjects/Settings/AudioSettings");
			}
			return _Instance;
		}
	} 
    public enum SoundType { SFX, Music };

    public float GlobalVolume
    {
        get
        {
            return _GlobalVolume;
        }
        // Clamps the value, so 1.5 is stored as 1, and applies it to the listener right away.
        set
        {
            _GlobalVolume = Mathf.Clamp01(value);
            AudioListener.volume = _GlobalVolume;
        }
    }
    public float MusicVolume { 
        get
        {
            return _MusicVolume;
        }
        set
        {
            _MusicVolume = Mathf.Clamp01(value);
            OnMusicVolumeUpdated.Invoke(_MusicVolume);
        }
    }
    public float SFXVolume {
        get
        {
            return _SFXVolume; 
        }
        // Only stored; it takes effect where callers read it, for example through
        // GetVolumeFromSoundType.
        set
        {
            _SFXVolume = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Runs automatically when the game starts, so the handler is connected before any settings are
    /// loaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnGameLoad()
    {
        EventSystem.Connect(Game.GameSession, "SettingsLoaded", OnSettingsLoaded, false);
    }

    /// <summary>
    /// Reads the serialized fields directly and reapplies them, because values loaded into those
    /// fields never pass through the property setters.
    /// </summary>
    static void OnSettingsLoaded(EventData obj)
    {
        AudioListener.volume = Instance._GlobalVolume;
        OnMusicVolumeUpdated.Invoke(Instance._MusicVolume);
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {

    }

    public static float GetVolumeFromSoundType(SoundType type)
    {
        switch (type)
        {
            case SoundType.SFX:
                return Instance.SFXVolume;
            case SoundType.Music:
                return Instance.MusicVolume;
            // Reached by any SoundType value other than SFX and Music, such as an integer cast to
            // the enum.
            default:
                return Instance.GlobalVolume;
        }
    }
}
