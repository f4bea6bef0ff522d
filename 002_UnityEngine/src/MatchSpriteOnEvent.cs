/*
 * On its event, copies SpriteToCopy's current sprite onto this object's SpriteRenderer, which
 * Awake adds if it is missing. With no source set, the sprite is cleared.
 */
using UnityEngine;


[ExecuteInEditMode]
public class MatchSpriteOnEvent : OnEvent
{
	public SpriteRenderer SpriteToCopy;
	[SerializeField]
	private SpriteRenderer MyRenderer;
	public override void Awake()
	{
		base.Awake();
		MyRenderer = this.GetOrAddComponent<SpriteRenderer>();
	}
	public override void OnEventFunc(EventData data)
	{
		if (!SpriteToCopy)
		{
			MyRenderer.sprite = null;
			return;
		}
		MyRenderer.sprite = SpriteToCopy.sprite;
	}
}
