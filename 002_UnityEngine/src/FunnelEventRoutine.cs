using UnityEngine;

public class FunnelEventRoutine : MultiEventRoutine
{
	//This routine listens to a various amount of events and them invokes a single event. The first overload takes in a target 
	//to listen to, an array of events that will set the callback to invoke when recieved, a target to send the completion event 
	//to, the event to send, and a event data if that is to be sent. cloneIfInUse is for the connect method it dispatches only when all events have fired.
	public static FunnelEventRoutine Create(GameObject listenTarget, Events[] listenEvents, GameObject dispatchTarget, Events dispatchEvents, EventData dispatchEventData = null, bool cloneIfInUse = false)
	{
		return new FunnelEventRoutine(listenTarget, listenEvents, dispatchTarget, dispatchEvents, dispatchEventData, cloneIfInUse);
	}

	/// <summary>
	/// Wraps one dispatch event in a one-item array and always uses AllEvents, so it fires only
	/// after every listened event has arrived.
	/// </summary>
	public FunnelEventRoutine(GameObject listenTarget, Events[] listenEvents, GameObject dispatchTarget, Events dispatchEvents, EventData dispatchEventData = null, bool cloneIfInUse = false) : base(listenTarget, listenEvents, new MultiEventRoutine.SendEventInfo[1] { new MultiEventRoutine.SendEventInfo(dispatchTarget, dispatchEvents, dispatchEventData) }, cloneIfInUse, MultiEventRoutine.DispatchMode.AllEvents)
	{ }
}
