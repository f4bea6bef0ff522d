/*
 * While enabled, relays each listed event from ListenTarget to Forwardtarget by dispatching it
 * again under the same event id; the incoming data is not passed on.
 */
using System;
using UnityEngine;

[DefaultUnityInspector]
public class ForwardEvents : MonoBehaviour
{
	public GameObject ListenTarget;
	public GameObject Forwardtarget;
	[SerializeField] private Events[] EventsToForward = new Events[0];
	private Action<EventData>[] ForwardedEvents;

	void OnEnable()
	{
		ForwardedEvents = new Action<EventData>[EventsToForward.Length];
		int index = 0;
		foreach (Events toForward in EventsToForward)
		{
			// Handlers are stored by index so OnDisable can disconnect the same delegate instances
			// it connected.
			ForwardedEvents[index] = (EventData data) =>
			{
				EventSystem.DispatchEvent(Forwardtarget, toForward);
			};
			EventSystem.Connect(ListenTarget, toForward, ForwardedEvents[index]);
			++index;
		}
	}

	void OnDisable()
	{
		int index = 0;
		foreach(Events toForward in EventsToForward)
		{
			EventSystem.Disconnect(ListenTarget, toForward, ForwardedEvents[index]);
			++index;
		}
	}
}
