/*
 * Mouse event data that also carries the drag movement vector, Delta.
 */
using UnityEngine;

public class DragEvent : MouseEvent
{
	public Vector2 Delta;
	public DragEvent(Mouse button, Vector2 position, Vector2 delta)
		: base(button, position)
	{
		Delta = delta;
	}
}
