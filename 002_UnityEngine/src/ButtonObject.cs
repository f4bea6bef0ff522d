using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Defines the <see cref="ButtonObject" />.
/// </summary>
public class ButtonObject : MonoBehaviour
{
	/// <summary>
	/// Prefix for button object names.
	/// </summary>
	public const string ButtonNamePrefix = "Button_";
	/// <summary>
	/// Defines the Title.
	/// </summary>
	public TMP_Text Title;

	/// <summary>
	/// Defines the Button.
	/// </summary>
	public Button Button;

	/// <summary>
	/// Gets or sets the TitleText.
	/// </summary>
	public string TitleText
	{
		// Returns null when no Title is assigned; setting without a Title is ignored.
		get { return Title?.text; }
		set
		{
			if ( Title ) {
				Title.text = value;
			}
		}
	}

	/// <summary>
	/// Gets the ButtonGraphic.
	/// </summary>
	public Graphic ButtonGraphic => Button.targetGraphic;
}
