/*
 * Copies a value between a UI element property and a settings property in either direction,
 * invoking a UnityEvent after each copy. The element is refreshed from settings when enabled and
 * when settings load.
 */
using UnityEngine;
using UEAT;
using UnityEngine.Events;

public class UISetter : MonoBehaviour
{
    public UnityPropertyDelegate UIElementProp;
    public UnityPropertyDelegate SettingsProp;

    public UnityEvent AfterElementFromSettings;
    public UnityEvent AfterSettingsFromElement;

    private void Awake()
    {
        EventSystem.Connect(Game.GameSession, "SettingsLoaded", OnSettingsLoaded);
    }

    private void OnSettingsLoaded()
    {
        SetElementFromSettings();
    }

    private void OnEnable()
    {
        SetElementFromSettings();
    }

    public void SetSettingsFromElement()
    {
        SettingsProp.SetValueConverted(UIElementProp.GetValue());
        AfterSettingsFromElement.Invoke();
    }

    public void SetElementFromSettings()
    {
        UIElementProp.SetValueConverted(SettingsProp.GetValue());
        AfterElementFromSettings.Invoke();
    }
}
