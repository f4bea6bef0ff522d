using UnityEngine;

/// <summary>
/// Timing of typed-out dialogue text and option buttons.
/// </summary>
[CreateAssetMenu(fileName = "TextSettings", menuName = "Settings/TextSettings")]
public class TextSettings : ScriptableObject
{
    /// <summary>
    /// Seconds per typed character.
    /// </summary>
    public float CharacterDelay = 0.05f;

    /// <summary>
    /// Seconds before the option buttons appear.
    /// </summary>
    public float OptionsDelay = 0.5f;

    /// <summary>
    /// Characters followed by an extra pause of PauseDelay seconds.
    /// </summary>
    public string PauseCharacters = ".,!?;:";
    public float PauseDelay = 0.2f;

    /// <summary>
    /// Show whole pages at once instead of typing them out (not saved).
    /// </summary>
    public bool InstantCompleteText { get; set; }

    /// <summary>
    /// The extra pause after character c.
    /// </summary>
    public float GetAfterCharacterDelay(char c)
    {
        return PauseCharacters.IndexOf(c) >= 0 ? PauseDelay : 0;
    }
}
