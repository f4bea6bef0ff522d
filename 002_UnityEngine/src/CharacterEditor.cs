/*
 * Keeps a set of optional input fields and a color swatch in sync with the assigned
 * CharacterSettings in both directions. UpdateCharacterFromSettings pushes names and color into
 * the UI, and runs on enable when UpdateOnEnable is set and whenever Character is reassigned.
 * UpdateSettingsFromCharacters pulls the UI back into the settings and by default saves through
 * SaveGameManager. Any UI reference may be left unassigned, because each step skips missing ones,
 * but Character is read without a null check.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Versioning;
using TMPro;
using static ActionSystem.Action;

/// <summary>
/// This script provides an interface between the selected character settings
/// and the name registry.
/// </summary>
[DefaultUnityInspector]
public class CharacterEditor : MonoBehaviour
{
    [SerializeField]
    private CharacterSettings _Character;
    public CharacterSettings Character
    {
        get => _Character;
        // Assigning refreshes the UI at once, so the new settings must already be usable here.
        set
        {
            _Character = value;
            UpdateCharacterFromSettings();
        }
    }

    public TMP_InputField FirstName;
    public TMP_InputField LastName;
    public TMP_InputField Nickname;
    public Image CharacterColor;

    public bool UpdateOnEnable = true;

    private void OnEnable()
    {
        if(UpdateOnEnable)
        {
            UpdateCharacterFromSettings();
        }
    }

    public void UpdateCharacterFromSettings()
    {
        UpdateNames();
        UpdatePreviewColor(Character.NameColor);
    }

    private void UpdateNames()
    {
        SetTextName(FirstName, Character.FirstName.Name);
        SetTextName(LastName, Character.LastName.Name);
        SetTextName(Nickname, Character.Nickname.Name);
    }

    public void UpdatePreviewColor(Color color)
    {
        if(CharacterColor)
        {
            CharacterColor.color = color;
        }
        // Text colors follow the preview color even when no swatch image is assigned.
        UpdateTextColors(color);
    }

    private void UpdateTextColors(Color color)
    {
        SetTextColor(FirstName, color);
        SetTextColor(LastName, color);
        SetTextColor(Nickname, color);
    }

    /// <summary>
    /// UI text overwrites the stored names through the string setters. Passing false skips
    /// SaveNames and leaves saving to the caller.
    /// </summary>
    public void UpdateSettingsFromCharacters(bool saveSettings = true)
    {
        if(FirstName)
        {
            Character.FirstNameString = FirstName.text;
        }

        if(LastName)
        {
            Character.LastNameString = LastName.text;
        }

        if(Nickname)
        {
            Character.NicknameString = Nickname.text;
        }

        if(CharacterColor)
        {
            Character.NameColor = CharacterColor.color;
        }

        if(saveSettings)
        {
            SaveGameManager.SaveNames();
        }
    }

    /// <summary>
    /// These setters change only the settings, so the input fields keep their old text until
    /// UpdateCharacterFromSettings runs.
    /// </summary>
    public void SetNewFirstName(string name)
    {
        Character.FirstNameString = name;
    }

    public void SetNewLastName(string name)
    {
        Character.LastNameString = name;
    }

    public void SetNewNickname(string name)
    {
        Character.NicknameString = name;
    }

    private void SetTextName(TMP_InputField text, string name)
    {
        if(text)
        {
            text.text = name;
        }
    }

    private void SetTextColor(TMP_InputField text, Color color)
    {
        if(text)
        {
            text.textComponent.color = color;
        }
    }
}
