/*
 * Tagged input identifier that pairs a device kind with the raw integer of a keyboard key,
 * controller button or mouse button. Implicit conversions let any of the three stand where
 * InputCodes is expected.
 */
using UnityEngine;

public struct InputCodes
{
	public InputTypes InputType;
	/// <summary>
	/// Only meaningful together with InputType, since it is just the integer of whichever enum
	/// built it.
	/// </summary>
	public int Value;
	public InputCodes(KeyCode key)
	{
		InputType = InputTypes.Keyboard;
		Value = (int)key;
	}

	public InputCodes(Buttons button)
	{
		InputType = InputTypes.Controller;
		Value = (int)button;
	}

	public InputCodes(Mouse button)
	{
		InputType = InputTypes.Mouse;
		Value = (int)button;
	}

	public static implicit operator InputCodes(KeyCode a)
	{
		return new InputCodes(a);
	}

	public static implicit operator InputCodes(Buttons a)
	{
		return new InputCodes(a);
	}

	public static implicit operator InputCodes(Mouse a)
	{
		return new InputCodes(a);
	}
}
