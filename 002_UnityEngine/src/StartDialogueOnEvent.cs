/*
 * On an event, starts dialogue at StartNode unless dialogue is already running or an inventory
 * object is selected. OverrideCurrentDialogue skips that check.
 */
using System.Linq;
using UnityEngine;
using DisCo;

public class StartDialogueOnEvent : OnEvent {
	public string StartNode;
	[HideInInspector]public bool OverrideCurrentDialogue;
	public override void OnEventFunc(EventData data) {
		if (OverrideCurrentDialogue || (!DialogueManager.Instance.IsDialogueRunning && !InventoryManager.SelectedObject)) {
			CharacterNode charNode = this.GetComponentInParent<CharacterNode>();
			if (charNode) {
				VariableStorage.SetVariable("CurrentCharacter", new Yarn.Value(charNode.CurrentYarnInitials), true);
			}
			// Strips control characters, such as stray newlines, from the node name.
			string toDispatch = new string(StartNode.Where(c => !char.IsControl(c)).ToArray());
			EventSystem.DispatchEvent(Game.GameSession, "StartDialogue", new StringEvent(toDispatch));
		}
	}
}
