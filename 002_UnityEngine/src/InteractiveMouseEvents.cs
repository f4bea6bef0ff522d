/*
 * Mouse dispatcher for interactive objects. It removes another DispatchMouseEvents found on the
 * object and can report a blocked mouse as unblocked.
 */
using UnityEngine;

public class InteractiveMouseEvents : DispatchMouseEvents
{
	public bool AllowSpecialObjectInteractions = true;

	protected virtual void Awake()
	{
		DispatchMouseEvents otherExtension = GetComponent<DispatchMouseEvents>();
		if (otherExtension != this)
		{
			Destroy(otherExtension);
		}
	}

	public override bool IsMouseBlocked()
	{
		bool isMouseBlocked = base.IsMouseBlocked();

		var dialogue = GetComponent<StartDialogueOnInventoryObjectUse>();
		// Only a blocked result can be overturned: it becomes unblocked when the attached dialogue
		// component accepts the selected item. An unblocked mouse stays unblocked.
		if (isMouseBlocked && dialogue)
		{
			isMouseBlocked = !dialogue.SelectedItemIsValid();
		}

		return isMouseBlocked;
	}
}
