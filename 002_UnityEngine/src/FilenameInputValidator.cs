/*
 * Filters each typed character in a TextMeshPro input field, rejecting characters invalid in
 * Windows filenames, zero-width space, newlines and tabs.
 */
using TMPro;
using UnityEngine;

public class FilenameInputValidator : MonoBehaviour {

	public TMP_InputField InputField;

	private void OnEnable()
	{
		if (InputField)
		{
			InputField.onValidateInput = Validate;
		}
	}

	public static char Validate(string text, int pos, char ch)
	{
		switch (ch)
		{
			case '\"':
			case '*':
			case '/':
			case ':':
			case '<':
			case '>':
			case '?':
			case '\\':
			case '|':
			case '\u200B':
			case '\n':
			case '\r':
			case '\t':
				// Returning '\0' makes the field drop the typed character.
				return '\0';
		}

		return ch;
	}
}
