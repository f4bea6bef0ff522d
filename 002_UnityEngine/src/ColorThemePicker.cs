/*
 * Fills a TMP dropdown with the names of the colour themes each time the picker is enabled and
 * preselects the theme currently in use. Picking an entry sets the theme by its index in
 * Settings.Themes and then reports that index through OnAfterThemeSet.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ColorThemePicker : MonoBehaviour
{
    public ColorSettings Settings;
    public TMP_Dropdown Dropdown;

    public IntUnityEvent OnAfterThemeSet; 

    void OnEnable()
    {
        // With either reference missing, no options are built and no listener is added.
        if (!Settings || !Dropdown) {
            return;
        }

        Dropdown.ClearOptions();
        // The listener is attached before the value is set below, so a change of value there
        // already calls SetTheme.
        Dropdown.onValueChanged.AddListener(SetTheme);

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        
        int dropdownOptionIndex = 0;
        var currentTheme = Settings.GetCurrentColorTheme();
        int currentSelection = 0;
        foreach (var colorTheme in Settings.Themes) {
            // Themes are matched by name; when two themes share a name, the later one is selected.
            if (colorTheme.Name == currentTheme.Name) {
                currentSelection = dropdownOptionIndex;
            }

            options.Add( new TMP_Dropdown.OptionData(colorTheme.Name) );
            dropdownOptionIndex++;
        }
        Dropdown.options = options;
        Dropdown.value = currentSelection;


    }

    void OnDisable()
    {
        if (Dropdown) {
            // Removes the listener that OnEnable added, so repeated enables do not stack handlers.
            Dropdown.onValueChanged.RemoveListener(SetTheme);
        }
    }

    void SetTheme(int index) {
        Settings.SetThemeByIndex(index);

        OnAfterThemeSet.Invoke(index);
    }

}
