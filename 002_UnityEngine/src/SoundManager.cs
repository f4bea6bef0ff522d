using UnityEngine;

/// <summary>
/// Plays sound effects.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Plays one of the cues, picked at random, and returns the source playing it.
    /// </summary>
    public AudioSource PlayEffect(SoundCue[] cues)
    {
        return cues.RandomFrom().Play();
    }
}
