/*
 * Static tables naming which keys and mouse buttons trigger each game action. Each list holds
 * InputCodes, so KeyCode and Mouse values convert implicitly as they are listed. The lists are
 * public and mutable, so any code can rebind an action by editing them. Some inputs serve several
 * actions: for example, DownArrow is in both Crouch and PageDown, and Space is in NextPage, Any
 * and Submit. The static constructor runs before first use and extends Any with every letter and
 * digit key.
 */
using System.Collections.Generic;
using UnityEngine;

class GlobalControls
{

	public static List<InputCodes> NextPage = new()
	{
		KeyCode.Space,
		Mouse.LEFT
	};
	public static List<InputCodes> Crouch = new()
	{
		KeyCode.S,
		KeyCode.DownArrow
	};
	public static List<InputCodes> Left = new()
	{
		KeyCode.A,
		KeyCode.LeftArrow
	};
	public static List<InputCodes> Right = new()
	{
		KeyCode.D,
		KeyCode.RightArrow
	};
	public static List<InputCodes> TogglePauseMenu = new()
	{
		KeyCode.Escape,
	};
	public static List<InputCodes> Restart = new()
	{
		KeyCode.R,
	};
	public static List<InputCodes> Invincible = new()
	{
		KeyCode.I,
	};
	public static List<InputCodes> Any = new()
	{
		Mouse.LEFT,
		Mouse.RIGHT,
		Mouse.MIDDLE,
		KeyCode.Space,
		KeyCode.Escape,
		KeyCode.KeypadEnter,
	};
	public static List<InputCodes> PageUp = new()
	{
		KeyCode.PageUp,
		KeyCode.UpArrow,
	};
	public static List<InputCodes> PageDown = new()
	{
		KeyCode.PageDown,
		KeyCode.DownArrow,
	};
	public static List<InputCodes> ToggleDebugMenu = new()
	{
		KeyCode.BackQuote,
	};
	public static List<InputCodes> ToggleUI = new()
	{
		KeyCode.H,
	};
	public static List<InputCodes> Deselect = new()
	{
		Mouse.RIGHT
	};
    public static List<InputCodes> Submit = new()
    {
        KeyCode.KeypadEnter,
        KeyCode.Return,
		KeyCode.Space,
    };
    public static List<InputCodes> Skip = new()
    {
        KeyCode.F1,
        KeyCode.X,
        KeyCode.LeftControl,
        KeyCode.RightControl
    };
    public static List<InputCodes> NextSelectable = new()
    {
        KeyCode.Tab,
    };
    public static List<InputCodes> Shift = new()
	{
		KeyCode.LeftShift,
		KeyCode.RightShift,
	};
	static GlobalControls()
	{
		// The loops rely on KeyCode.A to KeyCode.Z and Alpha0 to Alpha9 being consecutive enum
		// values. Unity's KeyCode uses ASCII codes for these, so 26 letters and then 10 digits are
		// appended.
		for (int i = (int)KeyCode.A; i <= (int)KeyCode.Z; i++)
		{
			Any.Add((KeyCode)i);
		}

		for (int i = (int)KeyCode.Alpha0; i <= (int)KeyCode.Alpha9; i++)
		{
			Any.Add((KeyCode)i);
		}
	}
}
