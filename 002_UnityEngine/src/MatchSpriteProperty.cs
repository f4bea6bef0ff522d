/*
 * Copies a value from one sprite property delegate to another on enable, on inspector edits and
 * before each render, in edit and play mode. It copies only when both exist, the source is
 * readable and the target writable.
 */
using UnityEngine;
using UEAT;

[ExecuteAlways]
public class MatchSpriteProperty : MonoBehaviour
{
	public SpritePropertyDelegate FromProp;
	public SpritePropertyDelegate ToProp;
	void OnEnable()
	{
		CopyTo();
	}
	void OnWillRenderObject()
	{
		CopyTo();
	}
	private void OnValidate()
	{
		CopyTo();
	}

	public void CopyTo()
	{
		if (FromProp != null && ToProp != null &&
			FromProp.CanGet && ToProp.CanSet)
		{
			ToProp.SetValue(FromProp.GetValue());
		}
	}
}
