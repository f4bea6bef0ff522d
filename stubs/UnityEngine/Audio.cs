// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioSource and AudioListener (no sound; playback time is tracked).
using System;

namespace UnityEngine
{
    /// <summary>A sound asset; only its length matters here.</summary>
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length;

        AudioClip() { }

        /// <summary>Length in seconds.</summary>
        public float length => m_Length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_Length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays a clip: isPlaying stays true until the clip's length (scaled by pitch) has passed, or until Stop.</summary>
    public class AudioSource : Behaviour
    {
        float volumeValue = 1f, pitchValue = 1f, startedAt;
        bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float volume { get => volumeValue; set => volumeValue = Math.Clamp(value, 0f, 1f); }
        public float pitch { get => pitchValue; set => pitchValue = Math.Clamp(value, -3f, 3f); }

        public bool isPlaying => playing && clip != null && (loop || pitch == 0f || Time.unscaledTime - startedAt < clip.length / Math.Abs(pitch));

        /// <summary>Starts the clip from its beginning.</summary>
        public void Play()
        {
            playing = isActiveAndEnabled;
            startedAt = Time.unscaledTime;
        }

        public void Stop() => playing = false;

        void OnEnable() { if (playOnAwake && clip != null) Play(); }

        void OnDisable() => playing = false;
    }

    /// <summary>The ears of the scene; volume is the global volume.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
