/*
 * Builds one CharacterEditor per character marked visible in settings and keeps the editors and
 * the settings in step. Awake fills the list and then subscribes to the session's "ResetSettings"
 * event, which pulls settings values back into every editor. Each editor also gets a "NameChanged"
 * hook that writes its values back to settings at once. UpdateSettingsFromCharacters pushes every
 * editor's values into settings and then saves the names.
 */
using System.Linq;
using UnityEngine;

public class CharacterList : MonoBehaviour {
    public CharacterEditor CharacterEditorPrefab;

    /// <summary>
    /// Null until FillList runs, so every public method first checks for null and does nothing
    /// before Awake.
    /// </summary>
    System.Collections.Generic.List<CharacterEditor> Characters;

    void Awake()
    {
        // The list must exist before the reset handler is connected, because that handler iterates
        // it.
        FillList();
        EventSystem.Connect(Game.GameSession, "ResetSettings", OnResetSettings, false);
    }

    void OnResetSettings(EventData obj)
    {
        UpdateCharactersFromSettings();
    }

    void OnEnable()
    {
    }

    void FillList() {
        var characters = Settings.CharacterList;
        // Capacity is the full character count, even though hidden characters get no editor.
        Characters = new System.Collections.Generic.List<CharacterEditor>(characters.Count);

        foreach (var character in Settings.CharacterList) {
            if (character.VisibleInSettings) {
                CharacterEditor newEditor = Instantiate(CharacterEditorPrefab.gameObject, transform).GetComponent<CharacterEditor>();
                newEditor.Character = character;

                // Turned off so that enabling the editor does not refresh it on its own; refreshes
                // come only from the calls in this class.
                newEditor.UpdateOnEnable = false;
                Characters.Add(newEditor);

                // Add hook for updating display name in settings
                EventSystem.Connect(newEditor.gameObject, "NameChanged", data =>
                {
                    // A name edit is written back to settings right away, so a later reset or save
                    // sees the new name.
                    newEditor.UpdateSettingsFromCharacters(false);

                }, false);
            }
        }

        
    }

    /// <summary>
    /// Destroys every editor's object and empties the list, leaving a non-null empty list.
    /// </summary>
    void ClearList() {
        if (Characters == null) {
            return;
        }

        foreach (CharacterEditor editor in Characters) {
            ExtensionMethods.Destroy(editor.gameObject);
        }

        Characters.Clear();
    }

    public void UpdateCharactersFromSettings() {
        if (Characters == null) {
            return;
        }

        foreach (CharacterEditor editor in Characters) {
            editor.UpdateCharacterFromSettings();
        }
    }

    public void UpdateSettingsFromCharacters() {
        if (Characters == null) {
            return;
        }

        foreach (CharacterEditor editor in Characters) {
            editor.UpdateSettingsFromCharacters(false);
        }

        // Names are saved only after every editor has written its values, so the save holds the
        // complete set.
        SaveGameManager.SaveNames();
    }
}
