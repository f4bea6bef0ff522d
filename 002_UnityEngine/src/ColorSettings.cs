/*
 * Holds named UI color themes plus a fallback default, loaded on demand from Resources as a shared
 * instance. The current theme is stored only as a name. The setters change that name and fire
 * OnUIThemeChanged with the chosen theme, falling back to DefaultTheme when nothing matches.
 * Listeners are sent the current theme again when the asset is enabled, when it is validated in
 * the editor, and when the game session raises "SettingsLoaded".
 */
using System.Collections.Generic;
using UnityEngine;

[DefaultUnityInspector]
[ExecuteInEditMode]
[CreateAssetMenu (fileName = "ColorSettings", menuName = "Settings/ColorSettings", order = 1)]
public class ColorSettings : ScriptableObject, ISerializationCallbackReceiver
{
	private static ColorSettings _Instance { get; set; }
	public static ColorSettings Instance
	{
		get
		{
			if (!_Instance)
			{
				// Loaded on first access and cached; if no asset exists at this Resources path the
				// result is null and the load is retried on the next access.
				_Instance = Resources.Load<ColorSettings>("ScriptableObjects/Settings/ColorSettings");
			}

			return _Instance;
		}
	}

	[System.Serializable]
	public class ColorTheme
	{
		public string Name = "DefaultColorTheme";
		public Color OutlineTint = Color.white;
		public Color FillTint = new Color(233f/255f, 107f/255f, 140f/255f);
		public Color TextTint = Color.white;
	}
	[System.Serializable]
	public class ThemeEvent : UnityEngine.Events.UnityEvent<ColorTheme> {}

	public ColorTheme DefaultTheme = new ColorTheme();
	public List<ColorTheme> Themes = new List<ColorTheme>();
	[SerializeField]
	private string _CurrentThemeName;
	public ThemeEvent OnUIThemeChanged = new ThemeEvent();

	public ColorTheme GetCurrentColorTheme()
	{
		ColorTheme ret;
		// An unknown name resets the stored name to the default's; ret is already DefaultTheme,
		// because TryGetColorTheme sets it on a miss.
		if (!TryGetColorTheme(_CurrentThemeName, out ret))
		{
			_CurrentThemeName = DefaultTheme.Name;
		}
		return ret;
	}

	public bool SetThemeByName(string name)
	{
		// The first theme with a matching name wins, so any later themes with the same name can
		// never be selected here.
		foreach (ColorTheme theme in Themes)
		{
			if (theme.Name == name)
			{
				_CurrentThemeName = theme.Name;
				OnUIThemeChanged.Invoke( theme );
				return true;
			}
		}

		_CurrentThemeName = DefaultTheme.Name;
		OnUIThemeChanged.Invoke( DefaultTheme );
		return false;
	}

	public bool SetThemeByIndex(int index)
	{
		// An out-of-range index still notifies listeners, with the default theme, and returns
		// false.
		if (index < 0 || index >= Themes.Count)
		{
			_CurrentThemeName = DefaultTheme.Name;
			OnUIThemeChanged.Invoke(DefaultTheme);
			return false;
		}

		_CurrentThemeName = Themes[index].Name;
		OnUIThemeChanged.Invoke( Themes[index] );

		return true;
	}

	public bool TryGetColorTheme(string name, out ColorTheme outTheme)
	{
		// A linear, case-sensitive search by exact name; on a miss outTheme is DefaultTheme, so
		// callers can use it without checking the result.
		foreach (ColorTheme theme in Themes)
		{
			if (theme.Name == name)
			{
				outTheme = theme;
				return true;
			}
		}

		outTheme = DefaultTheme;
		return false;
	}

	private void OnEnable () {
		OnUIThemeChanged.Invoke(GetCurrentColorTheme());
	}


	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void OnGameLoad()
	{
		// Runs once after the first scene loads; reading Instance here forces the asset to load
		// before the handler is subscribed.
		EventSystem.Connect(Game.GameSession, "SettingsLoaded", Instance.OnSettingsLoaded);
	}

	private void OnSettingsLoaded(EventData obj)
	{
		OnUIThemeChanged.Invoke(GetCurrentColorTheme());
	}

	private void OnValidate () {
		OnUIThemeChanged.Invoke(GetCurrentColorTheme());
	}

	public void OnBeforeSerialize()
	{
		
	}

	public void OnAfterDeserialize()
	{

	}
}
