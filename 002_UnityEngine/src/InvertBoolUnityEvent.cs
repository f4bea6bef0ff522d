/*
 * Relays a bool to InvertedEvent after negating it, for UnityEvent wiring.
 */
using UnityEngine;
using UnityEngine.Events;

public class InvertBoolUnityEvent : MonoBehaviour
{
	public BoolUnityEvent InvertedEvent = new BoolUnityEvent();
	public void Invoke(bool value)
	{
		InvertedEvent.Invoke(!value);
	}
}
