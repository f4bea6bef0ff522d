/*
 * Fills two text fields by using their starting text as format strings. The time is refreshed on
 * each "WorldTimeUpdated" event and once in Awake; the $Bits variable is refreshed every frame.
 */
#nullable enable

using TMPro;
using UnityEngine;
using Yarn;

public class PlayerBitsDisplay : MonoBehaviour {
    public TMP_Text TimeText;
    public TMP_Text BitsText;

    /// <summary>
    /// Captured once in Awake, before any formatting, so the format placeholder survives later
    /// updates.
    /// </summary>
    private string? InitialTimeText;
    private string? InitialBitsText;

    private void Awake() {
        InitialTimeText = TimeText.text;
        InitialBitsText = BitsText.text;
        
        EventSystem.Connect(Game.GameSession, "WorldTimeUpdated", OnWorldTimeUpdated);
        OnWorldTimeUpdated(null);
    }

    private void OnWorldTimeUpdated(EventData? obj) {
        TimeText.text = string.Format(InitialTimeText!, WorldManager.Instance.CurrentTime.ToString());
    }

    private void Update() {
        VariableStorage.TryGetVariable("$Bits", out Value bitsValue);
        BitsText.text = string.Format(InitialBitsText!, bitsValue.numberValue);
    }
}
