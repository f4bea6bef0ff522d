/*
 * When its event fires, sets the animator's InstantCompleteSpeed parameter to float.MaxValue. A
 * sequence then sets it back to 1 after half of the current deltaTime.
 */
using UnityEngine;

public class InstantCompleteAnimatorOnEvent : OnEvent
{
	private Animator Anim;

	public override void Awake()
	{
		base.Awake();
		Anim = GetComponent<Animator>();
	}

	public override void OnEventFunc(EventData data)
	{
		Anim.SetFloat("InstantCompleteSpeed", float.MaxValue);
		var sequence = gameObject.GetActions().Sequence();
		sequence.Delay(Time.deltaTime / 2);
		sequence.Call(Anim.SetFloat, "InstantCompleteSpeed", 1f);
	}
}
