/*
 * Base event data for mouse input: the button involved and the pointer position.
 */
using UnityEngine;

public class MouseEvent : EventData
{
	public Mouse Button;
	public Vector2 Position;
	public MouseEvent(Mouse button, Vector2 position)
	{
		Button = button;
		Position = position;
	}
}
