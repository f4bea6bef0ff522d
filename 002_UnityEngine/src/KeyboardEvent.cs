/*
 * Event data carrying the single KeyCode that a keyboard event concerns.
 */
using UnityEngine;

public class KeyboardEvent : EventData
{
	public KeyCode KeyCode;
	public KeyboardEvent(KeyCode keyCode)
	{
		KeyCode = keyCode;
	}
}
