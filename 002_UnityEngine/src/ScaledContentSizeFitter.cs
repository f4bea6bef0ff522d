using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode so sizes update in the editor without entering play mode.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu( "Layout/Scaled Content Size Fitter", 142 )]
[RequireComponent( typeof( RectTransform ) )]
/// <summary>
/// Resize the UI object to the preffered size of its children layout elements
/// </summary>
public class ScaledContentSizeFitter : ContentSizeFitter
{
	/// <summary>
	/// Cached lazily by the rectTransform property; GetAxisScale reads m_Rect directly and relies
	/// on that property having been called first.
	/// </summary>
	[NonSerialized]
	private RectTransform m_Rect;

	private DrivenRectTransformTracker m_Tracker;

	private ILayoutController m_parentLayout;

	private RectTransform rectTransform
	{
		get
		{
			if ( m_Rect == null )
				m_Rect = GetComponent<RectTransform>();
			return m_Rect;
		}
	}

	protected ScaledContentSizeFitter()
	{ }

	protected override void OnDisable()
	{
		// The base class clears only its own tracker, so this one is released here.
		m_Tracker.Clear();
		base.OnDisable();
	}

	/// <summary>
	/// Calculate and apply the size along the given axis to the RectTransform
	/// </summary>
	private void HandleSelfFittingAlongAxis( int axis )
	{
		var fitting = (axis == 0 ? horizontalFit : verticalFit);
		// Unconstrained axes are still tracked with no driven properties, so the tracker keeps the
		// reference without locking the size.
		if ( fitting == FitMode.Unconstrained ) {
			// Keep a reference to the tracked transform, but don't control its properties:
			m_Tracker.Add( this , rectTransform , DrivenTransformProperties.None );
			return;
		}
		else {
			m_Tracker.Add( this ,
				rectTransform ,
				( axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY ) );
		}

		// Set size to min or preferred size
		if ( fitting == FitMode.MinSize ) {
			// The size is multiplied by the local scale of that axis, e.g. a preferred width of
			// 200 at scale 0.5 gives a width of 100.
			rectTransform.SetSizeWithCurrentAnchors( (RectTransform.Axis)axis , LayoutUtility.GetMinSize( m_Rect , axis ) * GetAxisScale( axis ) );
		}
		else {
			rectTransform.SetSizeWithCurrentAnchors( (RectTransform.Axis)axis , LayoutUtility.GetPreferredSize( m_Rect , axis ) * GetAxisScale( axis ) );
		}
	}

	public override void SetLayoutHorizontal()
	{
		// Only the horizontal pass clears the tracker, so the horizontal pass must run before the
		// vertical pass in each layout rebuild.
		m_Tracker.Clear();
		HandleSelfFittingAlongAxis( 0 );
		// ------------ The Little Changes
		if ( transform.parent ) {
			// Asks the parent to lay out again so a parent layout sees this object's new size; no
			// receiver is required.
			transform.parent.SendMessage( "SetLayoutHorizontal" , SendMessageOptions.DontRequireReceiver );
		}
	}

	/// <summary>
	/// Calculate and apply the vertical component of the size to the RectTransform
	/// </summary>
	public override void SetLayoutVertical()
	{
		HandleSelfFittingAlongAxis( 1 );
		// ------------ The Same Little Changes
		if ( transform.parent ) {
			transform.parent.SendMessage( "SetLayoutVertical" , SendMessageOptions.DontRequireReceiver );
		}
	}

	private float GetAxisScale( int axis )
	{
		return m_Rect.localScale[ axis ];
	}
}
