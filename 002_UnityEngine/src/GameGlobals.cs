/*
 * Provides a shared game-wide settings asset, loaded on demand from Resources. It holds version
 * numbers, lighting and sky choices for each time of day, RP thresholds for date tiers, the main
 * UI canvas, and spawning of confirmation dialogs. On enable it snapshots Labels as JSON and
 * registers every label that has a tag with CustomTags; ResetToDefault uses the snapshot to
 * restore them later. After the first scene loads it waits for "AllTextsLoaded", then on the next
 * frame runs every initial Yarn node that exists, sets AllTextsInitialized and dispatches
 * "AllTextsInitialized".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu (fileName = "GameGlobals", menuName = "Settings/GameGlobals", order = 1)]
public class GameGlobals : ScriptableObject
{
	private const string CanvasTag = "MainCanvas";

	private static GameGlobals _Instance;
	public static GameGlobals Instance
	{
		get
		{
			if (!_Instance)
			{
				_Instance = Resources.Load<GameGlobals>( "ScriptableObjects/GameGlobals" );
			}

			return _Instance;
		}
	}

	/// <summary>
	/// Becomes true only once OnAssetsLoaded has run the initial nodes.
	/// </summary>
	public static bool AllTextsInitialized { get; private set; } = false;

	[SerializeField]
	private float _CurrentVersion = 2f;
	public static float CurrentVersion { get { return Instance._CurrentVersion; } }
	private static float _remoteVersion = -1;
	public static float RemoteVersion
	{
		get
		{
			// A value of zero or less counts as not yet fetched, so the remote setting is read
			// again on each access until it yields a positive value; 0 is the fallback when the
			// key is absent.
			if (_remoteVersion <= 0f)
			{
				_remoteVersion = RemoteSettings.GetFloat("game_version", 0f);
			}

			return _remoteVersion;
		}
	}
		
	public Color InteractiveObjectTintColor = Color.yellow;
	public Color ToggleableObjectTintColor = Color.grey;


	public Color MorningLighting = new Color(0f / 255f, 37f / 255f,  138f / 255f);
	public Color AfternoonLighting = new Color(0, 0, 0, 0);
	public Color NightLighting = new Color(0f / 255f, 37f / 255f, 138f / 255f);

	public Color CurrentLightingColor
	{
		get
		{
			// A "LightingColor" Yarn variable holding a parseable HTML color such as "#FF8800"
			// overrides the time-of-day color; an unparseable value falls through to the switch.
			if (VariableStorage.TryGetVariable("LightingColor", out Yarn.Value value))
			{
				if (ColorUtility.TryParseHtmlString(value.stringValue, out Color lightingColor))
				{
					return lightingColor;
				}
			}

			switch (WorldManager.Instance.CurrentTime)
			{
				case WorldManager.WorldTime.Morning:
					return MorningLighting;
				case WorldManager.WorldTime.Afternoon:
					return AfternoonLighting;
				case WorldManager.WorldTime.Night:
					return NightLighting;
				default:
					return AfternoonLighting;
			}
		}
	}

	public Sprite MorningSky;
	public Sprite AfternoonSky;
	public Sprite NightSky;

	public Sprite CurrentSkySprite
	{
		get
		{
			switch (WorldManager.Instance.CurrentTime)
			{
				case WorldManager.WorldTime.Morning:
					return MorningSky;
				case WorldManager.WorldTime.Afternoon:
					return AfternoonSky;
				case WorldManager.WorldTime.Night:
					return NightSky;
				default:
					return AfternoonSky;
			}
		}
	}

	public Material NameMaterial;

	/// <summary>
	/// These are the thresholds for DateInfo's tier checks; with these defaults, Relationship and
	/// Lewd both start at 60.
	/// </summary>
	public float CuddlesRPMin = 20f;
	public float DatingRPMin = 40f;
	public float RelationshipRPMin = 60f;
	public float LewdRPMin = 60f;
	public bool OutlineByDefault;

    [SerializeField, HideInInspector]
    private Canvas _UICanvas;
    public Canvas UICanvas
    {
        get
        {
            // Cached after the first lookup: it finds an object tagged MainCanvas and takes the
            // first Canvas on it or in its children.
            if (!_UICanvas)
            {
                _UICanvas = GameObject.FindGameObjectWithTag(CanvasTag).GetComponentInChildren<Canvas>();
            }

            return _UICanvas;
        }
    }

	public bool UseCharacterTextStyle = true;
	public bool UseCharacterTextColor = true;
	public ConfirmationObject ConfirmationPrefab;
	public bool DefaultInstantPoseChange = true;

	public static ConfirmationObject SpawnEmptyConfirmation(string title)
	{
		// The dialog is parented under the UI canvas; the Yes/No and Ok helpers add their buttons
		// to the returned object.
		ConfirmationObject confirmationObject = Instantiate(Instance.ConfirmationPrefab.gameObject, Instance.UICanvas.transform).GetComponent<ConfirmationObject>();
		confirmationObject.name = "Confirmation";
		confirmationObject.Title.text = title;

		return confirmationObject;
	}

	public static ConfirmationObject SpawnYesNoConfirmation(string title, UnityAction onYes = null, UnityAction onNo = null)
	{
		ConfirmationObject confirmationObject = SpawnEmptyConfirmation(title);

		confirmationObject.AddButton("Yes", onYes);
		confirmationObject.AddButton("No", onNo);

		return confirmationObject;
	}

	public static ConfirmationObject SpawnOkConfirmation(string title, UnityAction onOk = null, UnityAction onCancel = null)
	{
		ConfirmationObject confirmationObject = SpawnEmptyConfirmation(title);
		confirmationObject.AddButton("Ok", onOk);

		return confirmationObject;
	}

	public List<string> InitialYarnNodes = new List<string>();
	public List<CustomName> Labels = new List<CustomName>();
	private List<string> DefaultLocationsJSON;

	private void OnEnable()
	{
		// The snapshot is taken before any runtime change, with one JSON string per label in list
		// order; ResetToDefault pairs the strings back to labels by index.
		DefaultLocationsJSON = Labels.ConvertAll(label => JsonUtility.ToJson(label));
		
		foreach (CustomName label in Labels)
		{
			// A label with an empty tag is kept for reset but not registered.
			if (!string.IsNullOrEmpty(label.NameTagPair.Tag))
			{
				CustomTags.AddReplacementTag(label);
			}
		}
	}

	/// <summary>
	/// OnAssetsLoaded runs on the frame after "AllTextsLoaded", so the other handlers (the characters'
	/// setup nodes) have run before "AllTextsInitialized".
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void OnGameLoad() => EventRoutine.Create(Game.GameSession, "AllTextsLoaded", () => Game.GameSession.CallFunctionNextFrame(() => Instance.OnAssetsLoaded(null)));

	public void OnAssetsLoaded(EventData obj)
	{
		foreach (string yarnNode in InitialYarnNodes)
		{
			// Nodes missing from the loaded dialogue are skipped rather than started.
			if (DialogueManager.Instance.NodeExists(yarnNode))
			{
				DialogueManager.Instance.StartDialogue(yarnNode);
			}
		}
		
		Debug.Log("AllTextsInitialized");
		// The flag is set before the dispatch, so handlers of "AllTextsInitialized" already see it
		// as true.
		AllTextsInitialized = true;
		EventSystem.Disconnect(Game.GameSession, "AllTextsLoaded", OnAssetsLoaded);
		EventSystem.DispatchEvent(Game.GameSession, "AllTextsInitialized");
	}

	public void ResetToDefault()
	{
		// Each label is overwritten in place, so references held elsewhere see the restored
		// values; Labels must still have at least as many entries as when the snapshot was taken.
		for (int i = 0; i < DefaultLocationsJSON.Count; i++)
		{
			JsonUtility.FromJsonOverwrite(DefaultLocationsJSON[i], Labels[i]);
		}
	}

	private void OnValidate()
	{
        // Editor changes to this asset notify listeners through "GameGlobalsUpdated".
        EventSystem.DispatchEvent(Game.GameSession, "GameGlobalsUpdated");
    }
}
