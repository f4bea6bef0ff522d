/*
 * Describes one date with a character: node names derived from the character's Yarn initials and
 * the asset name, plus the RP tier, prerequisite dates and conditions that gate it. When the
 * session raises "WorldManagerLoaded", a date that has a character, is enabled and is not yet
 * completed adds itself to that character's AvailableDates, and GetChance later scores it. Running
 * a date uses Setup, Start, End and Clear. Start must come before End, because End reads back the
 * starting RP and Bits that Start stored to report the changes. End marks the date complete and
 * removes it from the available list, and Clear drops the per-date variables.
 */
using UnityEngine;
using Yarn;
using System.Collections.Generic;
using UnityEngine.Analytics;

[CreateAssetMenu(fileName = "DateInfo", menuName = "Settings/DateInfo", order = 8)]
public class DateInfo : ScriptableObject
{
	public CharacterSettings Character;
	[System.Serializable]
	public enum DateTier
	{
		None = 0,
		GetToKnowHer,
		Cuddles,
		Dating,
		Relationship,
		Lewd,
	}

	public DateTier Tier;
	public bool Enabled = true;

	public List<DateInfo> RequiredDates = new List<DateInfo>();
	public List<YarnComparison> Conditions = new List<YarnComparison>();
	[TextArea]
	public string DynamicConditions;

	public bool LockDate = true;

	public string DateName
	{
		get
		{
			// For initials "AB" and an asset named "Beach" the result is "AB_Date_Beach"; with no
			// character the prefix is empty, giving "_Date_Beach".
			string namePrepend = "{0}_Date_{1}";
			string charInitials = "";
			if (Character)
			{
				charInitials = Character.YarnInitials;
			}
			return string.Format(namePrepend, charInitials, name);
		}
		// Assignments are ignored; the name is always derived.
		set { }
	}

	public string DateSetup
	{
		get { return DateName + "_Setup"; }
	}

	public string DateClear
	{
		get { return DateName + "_Clear"; }
	}

	public string DateEnd
	{
		get { return DateName + "_End"; }
	}

	public bool IsCompleted
	{
		get
		{
			Yarn.Value ret;
			WorldManager.Instance.CompletedDates.TryGetValue(DateName, out ret);
			return ret.AsBool;
		}
	}

	protected virtual void OnEnable()
	{
		if (!Character)
		{
			return;
		}
		// A date without a character never subscribes, so it never enters any available list.
		EventSystem.Connect(Game.GameSession, "WorldManagerLoaded", FillCharacterDates);
	}

	private void OnDisable()
	{
		EventSystem.Disconnect(Game.GameSession, "WorldManagerLoaded", FillCharacterDates);
	}

	public virtual void FillCharacterDates(EventData obj = null)
	{
		if (!Enabled)
		{
			return;
		}

		Yarn.Value completed;
		// "Date." + DateName reads WorldManager.CompletedDates (registered as the "Date" holder),
		// the storage IsCompleted and End use.
		if (VariableStorage.TryGetVariable("Date." + DateName, out completed) && completed.boolValue)
		{
			return;
		}
		
		// Tier, required dates and conditions are not checked here; GetChance applies them later.
		Character.AvailableDates.Add(this);	
	}

	private bool HasRPForDate()
	{
		if (Tier == DateTier.None)
		{
			return true;
		}

		Yarn.Value characterRP;
		Character.LocalVariables.TryGetValue("RP", out characterRP);

		// With the default thresholds (Cuddles 20, Dating 40, Relationship 60, Lewd 60), an RP of
		// 45 passes Cuddles and Dating but fails GetToKnowHer, Relationship and Lewd.
		switch (Tier)
		{
			case DateTier.GetToKnowHer:
				return characterRP.numberValue < GameGlobals.Instance.DatingRPMin;
			case DateTier.Cuddles:
				return characterRP.numberValue >= GameGlobals.Instance.CuddlesRPMin && characterRP.numberValue < GameGlobals.Instance.RelationshipRPMin;
			case DateTier.Dating:
				return characterRP.numberValue >= GameGlobals.Instance.DatingRPMin && characterRP.numberValue < GameGlobals.Instance.LewdRPMin;
			case DateTier.Relationship:
				return characterRP.numberValue >= GameGlobals.Instance.RelationshipRPMin;
			case DateTier.Lewd:
				return characterRP.numberValue >= GameGlobals.Instance.LewdRPMin;
			default:
				return true;
		}
	}

	public void Setup()
	{
		string setup = DateSetup;
		if (DialogueManager.Instance.NodeExists(setup))
		{
			DialogueManager.Instance.StartDialogue( setup );
		}
		// Clear removes this variable again.
		Character.LocalVariables.SetValue("LockDate", new Value(LockDate));
	}

	public void Start()
	{
		// CurrentDate stays set until Clear removes it.
		VariableStorage.SetVariable("CurrentDate", new Value(DateName));

		if (DialogueManager.Instance.NodeExists(DateName))
		{
			DialogueManager.Instance.StartDialogue( DateName );
		}

		SendDateStart();
	}

	private void SendDateStart ()
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		FillData(eventData);
		// These unboxing casts work only because FillData stores both values as float.
		float characterRP = (float)eventData["char_rp"];
		Character.LocalVariables.SetValue("Date_Start_RP", new Value(characterRP));
		float currentBits = (float)eventData["current_bits"];
		VariableStorage.SetVariable("Date_Start_Bits", new Value(currentBits));
		Analytics.CustomEvent("Date_Start", eventData as IDictionary<string,object>);
	}

	private void FillData (Dictionary<string, object> data)
	{
		// This dictionary is shared by the Date_Start and Date_End analytics events.
		data["version"] = GameGlobals.CurrentVersion;
		data["date_name"] = name;
		data["char_initials"] = Character.YarnInitials;

		Yarn.Value value;
		Character.LocalVariables.TryGetValue("RP", out value);
		float characterRP = value.AsNumber;
		data["char_rp"] = characterRP;

		VariableStorage.TryGetVariable("Bits", out value);
		float currentBits = value.AsNumber;
		data["current_bits"] = currentBits;
	}

	public void End()
	{
		// The changes are measured before the end node is started and before the date is marked
		// completed.
		SendDateEnd();

		if (DialogueManager.Instance.NodeExists(DateEnd))
		{
			DialogueManager.Instance.StartDialogue( DateEnd );
		}

		WorldManager.Instance.CompletedDates.SetValue(DateName, new Value(true));
		Character.AvailableDates.Remove(this);
		OnAttemptAutosave();
	}

	/// <summary>
	/// If autosave is not disabled, saving waits for dialogue, time passing or room loading to
	/// finish. Only the dialogue case retries this whole check; the other two save directly once
	/// their event arrives.
	/// </summary>
	private void OnAttemptAutosave()
	{
		Value disable;
		if (VariableStorage.TryGetVariable("DisableAutosave", out disable) && disable.AsBool)
		{
			return;
		}

		if (DialogueManager.Instance.IsDialogueRunning)
		{
			EventRoutine.Create(Game.GameSession, Events.DialogueClosed, OnAttemptAutosave);
			return;
		}
		else if (WorldManager.PassingTime)
		{
			EventRoutine.Create(Game.GameSession, Events.TimePassed, SaveGameManager.Autosave);
			return;
		}
		else if (RoomManager.IsRoomBeingLoaded)
		{
			EventRoutine.Create(Game.GameSession, Events.RoomLoaded, SaveGameManager.Autosave);
			return;
		}
		
		SaveGameManager.Autosave();
	}

	private void SendDateEnd()
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		FillData(eventData);

		float characterRP = (float)eventData["char_rp"];
		Value dateStart;
		Character.LocalVariables.TryGetValue("Date_Start_RP", out dateStart);
		// An RP of 52.5 that started at 40 gives 52 - 40 = 12; the current value is truncated but
		// the starting value is not.
		eventData["rp_change"] = (int)characterRP - dateStart.AsNumber;

		Character.LocalVariables.RemoveValue("Date_Start_RP");
		int currentBits = (int)(float)eventData["current_bits"];

		VariableStorage.TryGetVariable("Date_Start_Bits", out dateStart);
		eventData["bits_change"] = currentBits - dateStart.AsNumber;

		VariableStorage.RemoveVariable("Date_Start_Bits");
		Analytics.CustomEvent("Date_End", eventData as IDictionary<string, object>);
		Analytics.FlushEvents();

		// A second event, named after the date, carries only the two changes plus a flag of 1 for
		// each recorded date choice; the choices are then cleared so the next date starts empty.
		Dictionary<string, object> endData = eventData;
		eventData = new Dictionary<string, object>();
		eventData["rp_change"] = endData["rp_change"];
		eventData["bits_change"] = endData["bits_change"];

		VariableStorage dateChoices = WorldManager.Instance.DateChoices;
		foreach (KeyValuePair<string, Yarn.Value> kvp in dateChoices.AllVariables)
		{
			eventData[kvp.Key] = 1;
		}
		Analytics.CustomEvent("Date_" + name, eventData as IDictionary<string, object>);

		dateChoices.Clear();
	}

	public void Clear()
	{
		string clear = DateClear;
		if (DialogueManager.Instance.NodeExists(clear))
		{
			DialogueManager.Instance.StartDialogue( clear );
		}
		// Per-date temporary state is discarded whether or not a clear node exists.
		WorldManager.Instance.DateTempVariables.Clear();
		VariableStorage.RemoveVariable("CurrentDate");
		Character.LocalVariables.RemoveValue("DateDialogue");
		Character.LocalVariables.RemoveValue("DateChoice");
		Character.LocalVariables.RemoveValue("LockDate");
	}

	public virtual int GetChance()
	{
		// Returns 0 when the date is disabled or completed, when RP is outside its tier, or when
		// any required date is incomplete or any condition fails. Otherwise it returns the dynamic
		// expression's value, or 1 if there is none.
		int chance = 0;

		if (!Enabled)
		{
			return 0;
		}

		if (IsCompleted)
		{
			return 0;
		}

		if (!HasRPForDate())
		{
			return chance;
		}

		foreach (DateInfo date in RequiredDates)
		{
			if (!date.IsCompleted)
			{
				return 0;
			}
		}

		foreach (YarnComparison comparison in Conditions)
		{
			if (!comparison.Evaluate(true))
			{
				return 0;
			}
		}

		if (!string.IsNullOrEmpty(DynamicConditions))
		{
			// A non-empty expression replaces the default of 1; its numeric result is truncated
			// toward zero, so 2.7 gives 2.
			return (int)DialogueManager.Instance.ExecuteStatement(DynamicConditions).AsNumber;
		}

		return 1;
	}
	 
}
