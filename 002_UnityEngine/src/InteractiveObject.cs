/*
 * Gives a GameObject hover feedback. On mouse enter it registers itself or its children with
 * OutlinePostProcess, tints its first child SpriteRenderer and moves the listed behind-objects
 * onto the PostOutline layer. On mouse exit it undoes each of these. Awake ensures a
 * DispatchMouseEvents exists and subscribes to its enter and exit events, and it records the
 * starting layer and colour used when restoring. IsMouseOver tracks hover so that enabling,
 * disabling or destroying the component reapplies or removes the highlight.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractiveObject : MonoBehaviour
{
	public int InitialLayer { get; private set; }

	public bool AffectChildLayers = true;
	public bool Outline;
	public bool Tint;
	/// <summary>
	/// Objects drawn behind this one; while it is selected they move to PostOutline, and each
	/// passes the change on to its own behind-objects.
	/// </summary>
	public List<InteractiveObject> OutlineBehindObjects = new List<InteractiveObject>();
	public bool AffectBehindObjects;
	public bool IsMouseOver { get; private set; }

	protected SpriteRenderer TintSprite;
	protected Color OriginalColor;
	private int PostOutlineLayer;

	virtual protected void Awake()
	{
		gameObject.GetOrAddComponent<DispatchMouseEvents>();
		TintSprite = GetComponentInChildren<SpriteRenderer>();
		if (TintSprite)
		{
			OriginalColor = TintSprite.color;
		}
		// This object returns to this layer when it is a behind-object of a deselected object.
		InitialLayer = gameObject.layer;
		PostOutlineLayer = LayerMask.NameToLayer("PostOutline");

		EventSystem.Connect(gameObject, Events.MouseEnter, OnMouseEnterEvent);
		EventSystem.Connect(gameObject, Events.MouseExit, OnMouseExitEvent);
	}

	virtual protected void OnMouseEnterEvent(EventData data)
	{
		// The event connection is not removed while the component is disabled, so the handler
		// ignores the event and leaves IsMouseOver unchanged.
		if (!isActiveAndEnabled)
		{
			return;
		}
		IsMouseOver = true;
		Select();
	}

	virtual protected void OnMouseExitEvent(EventData data)
	{
		if (!isActiveAndEnabled)
		{
			return;
		}
		IsMouseOver = false;
		Deselect();
	}

	public virtual void Select()
	{
		if (Outline)
		{
			MouseMinicon.MiniconHighlight = true;

			if (AffectChildLayers)
			{
				// GetComponentsInChildren includes this object's own Transform, so the root is
				// outlined too unless it is filtered out below.
				var children = GetComponentsInChildren<Transform>();

				foreach (Transform child in children)
				{
					if (!child.GetComponent<IgnoreOutlineChild>() && child.gameObject.layer != LayerMask.NameToLayer("Lighting"))
					{
						OutlinePostProcess.AddOutlinedObject(child.gameObject);
					}
				}
			}
			else
			{
				OutlinePostProcess.AddOutlinedObject(gameObject);
			}
		}
		if (Tint)
		{
			// Tint relies on Awake having found a SpriteRenderer in this object or its children.
			TintSprite.color = GameGlobals.Instance.InteractiveObjectTintColor;
		}
		SetBehindObjectsLayer(PostOutlineLayer);
	}
	private void SetLayer(int layer)
	{
		if (AffectChildLayers)
		{
			gameObject.SetLayerRecursively(layer, excludeMask: LayerMask.GetMask("Lighting"));
		}
		else
		{
			gameObject.layer = layer;
		}
		// Behind-objects pass the change on to their own behind-objects, so chains are followed.
		SetBehindObjectsLayer(layer);
	}
	private void SetBehindObjectsLayer(int layer)
	{
		foreach (var obj in OutlineBehindObjects)
		{
			if (obj)
			{
				// Any layer but PostOutline is a restore, so each object takes back its own layer.
				obj.SetLayer(layer == PostOutlineLayer ? layer : obj.InitialLayer);
			}
		}
	}

	public virtual void Deselect()
	{
		// Deselect removes every child from the outline without checking Outline or the Lighting
		// and IgnoreOutlineChild filters, so it covers whatever Select added.
		MouseMinicon.MiniconHighlight = false;

		if (AffectChildLayers)
		{
			var children = GetComponentsInChildren<Transform>();
			foreach (Transform child in children)
			{
				OutlinePostProcess.RemoveOutlinedObject(child.gameObject);
			}
		}
		else
		{
			OutlinePostProcess.RemoveOutlinedObject(gameObject);
		}

		if (Tint)
		{
			TintSprite.color = OriginalColor;
		}
		SetBehindObjectsLayer(InitialLayer);
	}

	virtual protected void OnEnable()
	{
		// Restores the highlight when the component is re-enabled while the pointer is still
		// recorded as hovering.
		if (IsMouseOver)
		{
			Select();
		}
	}

	virtual protected void OnDisable()
	{
		if (IsMouseOver)
		{
			Deselect();
		}
	}

	virtual protected void OnDestroy()
	{
		// Clears outlines and restores behind-object layers so they are not left highlighted after
		// this object is gone.
		if (IsMouseOver)
		{
			Deselect();
		}
	}
}
