using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Defines the <see cref="ConfirmationObject" />.
/// </summary>
public class ConfirmationObject : MonoBehaviour
{
	/// <summary>
	/// Prefix for confirmation object names.
	/// </summary>
	public const string ConfirmationPrefix = "Confirm_";
	/// <summary>
	/// Defines the ButtonPrefab.
	/// </summary>
	public ButtonObject ButtonPrefab;

	/// <summary>
	/// Defines the Title.
	/// </summary>
	public TMP_Text Title;

	/// <summary>
	/// Defines the Body.
	/// </summary>
	public TMP_Text Body;

	/// <summary>
	/// Defines the ButtonParent.
	/// </summary>
	public Transform ButtonParent;

	/// <summary>
	/// Defines the ChildButtons.
	/// </summary>
	public List<ButtonObject> ChildButtons;

	/// <summary>
	/// The Awake.
	/// </summary>
	private void Awake()
	{
		EventSystem.Connect( gameObject , "EnterPressed" , OnEnterPessed );
	}

	/// <summary>
	/// Adds a button named ButtonNamePrefix + title under ButtonParent. A press runs onClick (when
	/// given) and then closes this confirmation. flag has no effect.
	/// </summary>
	public ButtonObject AddButton( string title , UnityAction onClick = null , bool flag = false )
	{
		ButtonObject button = Instantiate( ButtonPrefab , ButtonParent );
		button.name = ButtonObject.ButtonNamePrefix + title;
		button.TitleText = title;
		if ( onClick != null ) {
			button.Button.onClick.AddListener( onClick );
		}
		button.Button.onClick.AddListener( () => Destroy( gameObject ) );
		ChildButtons.Add( button );
		return button;
	}

	/// <summary>
	/// The OnEnterPessed.
	/// </summary>
	/// <param name="obj">The <see cref="EventData"/>.</param>
	private void OnEnterPessed( EventData obj )
	{
		// Enter selects the first button whose title reads "yes" ignoring case; without one
		// nothing is selected.
		foreach ( var child in ChildButtons ) {
			if ( child.Title.text.ToLower() == "yes" ) {
				child.Button.Select();
				break;
			}
		}
	}
}
