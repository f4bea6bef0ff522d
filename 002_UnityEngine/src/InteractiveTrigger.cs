/*
 * Click handler that listens for MouseUpAsButton. It runs the Yarn trigger registered under
 * TriggerTag, or falls back to the inherited event handling when none exists. LoadRoom and
 * StartDialogue are available for event wiring.
 */
using UnityEngine;

public class InteractiveTrigger : CallUnityEventOnEvent
{
	[SerializeField, HideInInspector]
	private string TriggerTag_;
	public string TriggerTag {
		get {
			// An empty tag is built lazily and cached in the serialized field: room 'Hall' with
			// object 'Door' gives 'Hall_Door', and without a parent Room just 'Door'.
			if (string.IsNullOrEmpty(TriggerTag_))
			{
				string name = gameObject.name;

				var room = GetComponentInParent<Room>();
				if (room)
				{
					name = room.Name + "_" + name;
				}
				TriggerTag_ = name;
			}
			return TriggerTag_;
		}
		set {
			TriggerTag_ = value;
		}
	}

	public InteractiveTrigger() : base()
	{
		_ListenEventName = Events.MouseUpAsButton;
	}

	public override void OnEventFunc(EventData data)
	{
		CommandHandler.YarnTrigger trigger;
		if (CommandHandler.TryGetYarnTrigger(TriggerTag, out trigger))
		{
			trigger.Trigger();
		}
		else
		{
			base.OnEventFunc(data);
		}
	}

	public void LoadRoom(Room room)
	{
		RoomManager.LoadRoom(room.Name);
	}

	public void StartDialogue(string nodeName)
	{
		EventSystem.DispatchEvent(Game.GameSession, "StartDialogue", new StringEvent(nodeName));
	}
}
