using System.Collections;
using UnityEngine;

/// <summary>
/// The looping music of the playLoop command: a transition cue played once, then the next cue in
/// a loop. A request made during a transition starts when the transition ends.
/// </summary>
public class LoopController : MonoBehaviour
{
    private AudioSource Source;
    private bool Transitioning;

    /// <summary>The loop's volume (setVolume).</summary>
    public float Volume
    {
        get => Source.volume;
        set => Source.volume = value;
    }

    private void Awake()
    {
        Source = gameObject.AddComponent<AudioSource>();
        Source.playOnAwake = false;
    }

    /// <summary>
    /// Plays transition once (when given), then loops next (silence when null), then calls
    /// onFinished.
    /// </summary>
    public void PlayLoop(MusicCue next, System.Action onFinished, MusicCue transition)
    {
        StartCoroutine(Play(next, onFinished, transition));
    }

    private IEnumerator Play(MusicCue next, System.Action onFinished, MusicCue transition)
    {
        while (Transitioning)
        {
            yield return null;
        }
        if (transition)
        {
            Transitioning = true;
            Source.clip = transition.MusicData.Music;
            Source.loop = false;
            Source.Play();
            while (Source.isPlaying)
            {
                yield return null;
            }
            Transitioning = false;
        }
        Source.clip = next ? next.MusicData.Music : null;
        Source.loop = true;
        if (Source.clip)
        {
            Source.Play();
        }
        else
        {
            Source.Stop();
        }
        onFinished?.Invoke();
    }
}
