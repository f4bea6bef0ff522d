/*
 * On its event, loads RoomName unless a room is already loading or the name is empty.
 */
using UnityEngine;

public class LoadRoomOnEvent : OnEvent
{
	[HideInInspector]
	public string RoomName;

	public override void OnEventFunc(EventData data)
	{
		LoadRoom();
	}

	public void LoadRoom()
	{
		if (!RoomManager.IsRoomBeingLoaded && !string.IsNullOrEmpty(RoomName))
		{
			RoomManager.LoadRoom(RoomName);
		}
	}


}
