/*
 * Event data for a scroll input, recording only whether it went up or down.
 */
using UnityEngine;

public class ScrollEvent : EventData
{
	public enum ScrollDirection
	{
		Up,
		Down,
	}

	public ScrollDirection Direction;
	public ScrollEvent(ScrollDirection direction)
	{
		Direction = direction;
	}
}
