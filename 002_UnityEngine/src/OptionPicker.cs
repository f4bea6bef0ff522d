using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Yarn;

/// <summary>
/// Spawns one button per Yarn option, applies per-option tokens, and forwards the pick to Yarn.
/// </summary>
public class OptionPicker : MonoBehaviour {

	//Used to store choices, and sent off to analytics. Order of choices doesn't matter to me, so those will be counted too
	private static readonly Dictionary<string, object> GlobalChoices = new Dictionary<string, object>();

	[SerializeField]
	private GameObject _DialogueManager;
	public Button OptionButtonPrefab;
	public GameObject DialogueManagerObj {
		get {
			// Falls back to this object when no dialogue manager is assigned.
			if (_DialogueManager == null) {
				_DialogueManager = gameObject;
			}
			return _DialogueManager;
		}
		set => _DialogueManager = value;
	}
	
	private readonly List<Button> CurrentButtons = new List<Button>();
	
    /// <summary>
    /// Number keys 1 to 7 click the first to seventh shown button; later ones can only be clicked.
    /// </summary>
    private readonly List<KeyCode> Keys = new List<KeyCode>
    {
        KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7
    };

	public TextSettings Settings;

    //delegate func to run when token is found
    private static readonly TokenInfo[] Tokens = {
        new TokenInfo("DisableIf:", (str, button) =>
        {
            button.interactable = button.interactable && !ParseStatement(str);
        }),
        new TokenInfo("HideIf:", (str, button) =>
        {
            button.gameObject.SetActive(button.gameObject.activeSelf && !ParseStatement(str));
        }),
        new TokenInfo("EnableIf:", (str, button) =>
        {
            button.interactable = button.interactable && ParseStatement(str);
        }),
        new TokenInfo("ShowIf:", (str, button) =>
        {
            button.gameObject.SetActive(button.gameObject.activeSelf && ParseStatement(str));
        }),
        new TokenInfo("TrackAs:", (str, button) =>
        {
            button.onClick.AddListener(() => SendAnalyticsData(str.Trim(), button));
        }),
		new TokenInfo("Label:", (str, button) =>
		{
			button.onClick.AddListener(() => VariableStorage.SetVariable("$Temp.ChoiceLabel", new Value(str.Trim())));
		}),
	};

    //used for handling tokens
    private struct TokenInfo
    {
        public string TokenName;
        public Action<string, Button> OnToken; //string is the actual line after the token's colon

        public TokenInfo(string tokenName, Action<string, Button> onToken)
        {
            TokenName = tokenName;
            OnToken = onToken;
        }

        public bool CheckRemoveToken(ref string str)
        {
            // Prefix match ignores case, so "hideif:" also matches.
            if (str.StartsWith(TokenName, true, System.Globalization.CultureInfo.CurrentCulture))
            {
                str = str.Remove(0, TokenName.Length);
                return true;
            }
            return false;
        }

        public bool TryRun(string str, Button button)
        {
            if (CheckRemoveToken(ref str))
            {
                OnToken(str, button);
                return true;
            }
            return false;
        }
    }

    private OptionChooser OptionChooser;
    private EventRoutine SpawnRoutine;

	private void Awake() {
		EventSystem.Connect(DialogueManagerObj, "PickOptionResult", OnPickOption);
		EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoadedOrDialogueEnded);
		EventSystem.Connect(Game.GameSession, "EndDialogue", OnGameLoadedOrDialogueEnded);
	}

	private void OnGameLoadedOrDialogueEnded(EventData obj) {
		DestroyButtons();
		SpawnRoutine?.KillRoutine();
		EventSystem.Disconnect(Game.GameSession, Events.Update, OnLogicUpdate);
	}

	private void OnPickOption(EventData eventData) {
		DestroyButtons();
		Dialogue.OptionSetResult result = (eventData as EventData<Dialogue.OptionSetResult>).Value;
		// Buttons appear after OptionsDelay seconds, or at once if instant text is set before or
		// during the wait.
		float delay = Settings.OptionsDelay;
		if (!Settings.InstantCompleteText) {
			Action<EventRoutine> onUpdate = routine => {
				delay -= Time.deltaTime;
				if (delay <= 0 || Settings.InstantCompleteText) {
					SpawnButtons(result);
					routine.KillRoutine();
				}
			};
			SpawnRoutine = EventRoutine.Create(Game.GameSession, Events.Update, onUpdate, true, false);
		} else {
			SpawnButtons(result);
		}
	}

	private void SpawnButtons(Dialogue.OptionSetResult result) {
        for (int i = 0; i < result.options.options.Count; i++)
        {
            if (result.options.options[i] != null)
            {
                Debug.Log((i + 1) + ": " + result.options.options[i]);
                SpawnButton(result.options.options[i], i);
            }
        }

        // The chooser is stored and key input hooked only after buttons exist, so a key cannot
        // pick before spawning.
        OptionChooser = result.SetResult;
        EventSystem.Connect(Game.GameSession, Events.Update, OnLogicUpdate);
        GetComponent<LayoutGroup>().CalculateLayoutInputVertical();
    }

	private System.Collections.IEnumerator UpdateEndOfFrame() {
		yield return new WaitForEndOfFrame();
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
	}

    private void OnLogicUpdate(EventData data)
    {
        for (int i = 0; i < Keys.Count; i++)
        {
            if (InputManager.IsKeyTriggered(Keys[i]))
            {
                List<Button> shown = CurrentButtons.FindAll(button => button.gameObject.activeSelf);
                if (i < shown.Count && shown[i].interactable)
                {
                    shown[i].onClick.Invoke();
                }
                return;
            }
        }
    }

    /// <summary>
    /// The option goes to Yarn first, then buttons are removed and the next line runs; the key hook
    /// is dropped last.
    /// </summary>
    public void PickOption(int optionNum)
    {
        OptionChooser(optionNum);
        DestroyButtons();
        EventSystem.DispatchEvent(DialogueManagerObj, "RunLine");
        Debug.Log("Option Picked: " + (optionNum + 1));
        IntegerEvent optionIntValue = new IntegerEvent(optionNum);
        EventSystem.DispatchEvent(gameObject, "OptionPicked", optionIntValue);
        EventSystem.DispatchEvent(DialogueManagerObj, "OptionPicked", optionIntValue);
        EventSystem.Disconnect(Game.GameSession, Events.Update, OnLogicUpdate);

	}
	
	/// <summary>
	/// Spawns a button that when clicked will call the onClick function. Option number is to tell Yarn what the player
	/// selected. Numbers are normally 0 indexed.
	/// </summary>
	/// <param name="message"></param>
	/// <param name="optionNumber"></param>
	/// <param name="preCallDelegate"></param>
	/// <returns></returns>
	private Button SpawnButton(string message, int optionNumber, UnityAction preCallDelegate = null) {
		//Basically a SpawnButtonSet
		if (message.TrimStart().StartsWith("YarnArray")) {
			string[] split = message.Split(':');
			if (split.Length > 1) {
				string key = split[1].Trim();
				//Check to see if it's a variable name
				if (key.StartsWith("$") && VariableStorage.TryGetVariable(key, out Value var)) {
					key = var.AsString;
				}

				List<Value> yarnArray = YarnArrayStorage.GetYarnArrayFromName(key);
				if (yarnArray != null) {
					for (int i = 0; i < yarnArray.Count; i++) {
						// Captured per iteration so each sub-button records its own index.
						Value index = new Value(i);
						string label = yarnArray[i].AsString;
						SpawnButton(yarnArray[i].AsString, optionNumber, () => {
							VariableStorage.SetVariable("$Temp.ChoiceIndex", index, true);
							VariableStorage.SetVariable("$Temp.Choice", yarnArray[(int) index.AsNumber], true);
							Debug.Log("SubOption " + index + ": " + label);

						});
					}
				}

				//return if we're spawning multiple pre-named buttons
				return null;
			}
		}


		Button button = Instantiate(OptionButtonPrefab.gameObject, transform).GetComponent<Button>();
		CurrentButtons.Add(button);
		TMP_Text buttonText = button.GetComponentInChildren<TMP_Text>();
		if (buttonText) {
			message = TextPreprocesser.PreprocessText(message);
		}
		
		// Runs after preprocessing, so tokens after '|' see text with tags already replaced.
		ParseShouldShow(ref message, button);

		buttonText.text = message;
		if (preCallDelegate != null) {
			//add any special behavior
			button.onClick.AddListener(preCallDelegate);
		}

		//Do this last so everything is setup before we even take the input
		button.onClick.AddListener(() => PickOption(optionNumber));
		
		return button;
	}

    //Puts this in the set of global choices that get sent off to analytics at the end of the game when the
    //options destroyed is called. Increments the values in the dictionary by 1 if called again, which tracks
    //unique events if called only once per line
    public static void SendAnalyticsData(string name, Button button) {
			// During a date, choices are stored as Yarn variables instead of counted for
			// analytics.
			if (VariableStorage.TryGetVariable("CurrentDate", out _)) {
				VariableStorage.SetVariable("DateChoices." + name, new Value(true));
			}
			else if (GlobalChoices.TryGetValue(name, out object count)) {
				int countInt = (int) count;
				GlobalChoices[name] = ++countInt;
			}
			else {
				GlobalChoices[name] = 1;
			}
		}


		/// <summary>
		/// 	If an option has tokens to control its behavior, deal with them here
		/// </summary>
    private void ParseShouldShow(ref string message, Button button) {
			// Text before the first '|' is shown; each later segment is a token or, failing that,
			// a bare Yarn expression.
			string[] messageList = message.Split('|');
			if (messageList.Length >= 1) {
				message = messageList[0];
			}
			for (int i = 1; i < messageList.Length; i++)
			{
				string str = messageList[i].Trim();
				bool FoundToken = false;
				//go through until 1 sends true, and that is it, basically the switch case
				foreach (TokenInfo token in Tokens)
				{
					if (token.TryRun(str, button))
					{
						FoundToken = true;
						break;
					}
				}
				//if no token was found, assume default case
				if (!FoundToken)
				{
					// A bare expression sets visibility outright, overriding earlier HideIf/ShowIf
					// results.
					button.gameObject.SetActive(ParseStatement(str));
				}
			}
		}

    //run a string yarn expression and get if it is true or false
    private static bool ParseStatement(string statement)
    {
        return DialogueManager.Instance.ExecuteStatement(statement).boolValue;
    }
	
	public void DestroyButtons() {
		foreach (Button button in CurrentButtons) {
			ExtensionMethods.Destroy(button.gameObject);
		}
		CurrentButtons.Clear();
	}
	
	private void OnDestroy() {
		// Sends accumulated choices once, stamped with the game version, then clears so they are
		// not resent.
		if (GlobalChoices.Count > 0) {
			GlobalChoices["version"] = GameGlobals.CurrentVersion;
			Analytics.CustomEvent("Global_Choices", GlobalChoices);
			GlobalChoices.Clear();
		}
	}
}
