using UnityEngine;
using System;

public class MultiEventRoutine : EventRoutine
{
	//This is used for any object that would want an EventRoutine to listen to more than one event and then run.
	//The first overload takes in a target to listen to, an array of events that will set the callback to invoke when recieved,
	//and the events to send on completion. cloneIfInUse is for the connect method.
	//In AllEvents mode it dispatches only when all events have fired, in AnyEvent mode on each recieved event.
	public static MultiEventRoutine Create(GameObject target, Events[] connectEvents, SendEventInfo[] dispatchEvents, bool cloneIfInUse = false, DispatchMode mode = DispatchMode.AllEvents)
	{
		return new MultiEventRoutine(target, connectEvents, dispatchEvents, cloneIfInUse, mode);
	}

	
	//This is used for any object that would want an EventRoutine to listen to more than one event and then run.
	//It takes in a target to listen to, an array of events that will set the callback to invoke when recieved,
	//and the function that one needs to run as the callback. cloneIfInUse is for the connect method.
	//This overload is used if the requirement is only needing to have an EventRoutine to listen to more than one event, but does not have a
	//completion event to send.
	public static MultiEventRoutine Create(GameObject target, Events[] connectEvents, Action func, bool cloneIfInUse = false, DispatchMode mode = DispatchMode.AllEvents)
	{
		return new MultiEventRoutine(target, connectEvents, func, cloneIfInUse, mode);
	}

	public enum DispatchMode
	{
		AnyEvent,
		AllEvents
	}

	public struct RecievedEventInfo
	{
		public Events EventName;
		public bool EventRecieved;
		public Action<EventData> Callback;
	}

	public struct SendEventInfo
	{
		public GameObject Target;
		public Events EventName;
		public EventData Data;

		public void Send()
		{
			if (Target is null)
			{
				return;
			}
			EventSystem.DispatchEvent(Target, EventName, Data);
		}

		public SendEventInfo(GameObject target, Events eventName, EventData data)
		{
			Target = target;
			EventName = eventName;
			Data = data;
		}
	}
	public RecievedEventInfo[] RecievedEvents;
	public SendEventInfo[] DispatchEvents;
	public GameObject DispatchTarget;
	private DispatchMode Mode = DispatchMode.AllEvents;
	private int RecievedCount = 0;

	/// <summary>
	/// Base is built with no callback; finishing only sends DispatchEvents.
	/// </summary>
	public MultiEventRoutine(GameObject target, Events[] connectEvents, SendEventInfo[] dispatchEvents, bool cloneIfInUse = false, DispatchMode mode = DispatchMode.AllEvents) : base(target, null, null, true, cloneIfInUse)
	{
		Mode = mode;
		DispatchEvents = dispatchEvents;

		RecievedEvents = new RecievedEventInfo[connectEvents.Length];
		for (int i = 0; i < connectEvents.Length; i++)
		{
			// Copying the loop variable gives each callback its own index for RecieveEvent.
			var index = i;
			var evt = connectEvents[index];
			RecievedEvents[index].Callback = (data) =>
			{
				RecieveEvent(index);
			};
			RecievedEvents[index].EventName = evt;

			EventSystem.Connect(target, evt, RecievedEvents[index].Callback, cloneIfInUse);
		}
	}

	public MultiEventRoutine(GameObject target, Events[] connectEvents, Action func, bool cloneIfInUse = false, DispatchMode mode = DispatchMode.AllEvents) : base(target, null, func, true, cloneIfInUse)
	{
		Mode = mode;
		DispatchEvents = new SendEventInfo[0];

		RecievedEvents = new RecievedEventInfo[connectEvents.Length];
		for (int i = 0; i < connectEvents.Length; i++)
		{
			var index = i;
			var evt = connectEvents[index];
			RecievedEvents[index].Callback = (data) =>
			{
				RecieveEvent(index);
			};
			RecievedEvents[index].EventName = evt;

			EventSystem.Connect(target, evt, RecievedEvents[index].Callback, cloneIfInUse);
		}
	}

	void RecieveEvent(int index, bool sendCompletionEvent = true)
	{
		// Repeats of an event already received are ignored, so each one counts at most once toward
		// RecievedCount.
		if (RecievedEvents[index].EventRecieved)
		{
			return;
		}

		RecievedEvents[index].EventRecieved = true;
		var ev = RecievedEvents[index];
		
		if (!(ListenTarget is null))
		{
			EventSystem.Disconnect(ListenTarget, ev.EventName, ev.Callback);
		}
		RecievedCount++;

		// In AnyEvent mode this completes on each event, sending DispatchEvents and invoking the
		// callback every time.
		if (sendCompletionEvent && ((Mode == DispatchMode.AllEvents && RecievedCount == RecievedEvents.Length) || Mode == DispatchMode.AnyEvent))
		{ 
			foreach (SendEventInfo info in DispatchEvents)
			{
				info.Send();
			}

			// Cleared before invoking the callback so the routine is not kept alive after it
			// finishes.
			this.KeepAlive = false;
			OnEventFunc(new EventData<RecievedEventInfo[]>(RecievedEvents));
		}
	}

	public override void KillRoutine()
	{
		base.KillRoutine();


		// Disconnects every listener without sending completion events or running the callback.
		for (int i = 0; i< RecievedEvents.Length; i++)
		{
			RecieveEvent(i, false);
		}
	}
}
