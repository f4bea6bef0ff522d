/*
 * Forwards a bool as a call to OnTrue when true, otherwise OnFalse.
 */
using Yarn.Unity;
using UnityEngine;
using UnityEngine.Events;
public class SplitBooleanEvent : MonoBehaviour
{
	public UnityEvent OnTrue;
	public UnityEvent OnFalse;

	public void SendEvent(bool val)
	{
		if (val)
		{
			OnTrue.Invoke();
		}
		else
		{
			OnFalse.Invoke();
		}
	}
}
