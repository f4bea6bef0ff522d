using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads the input bindings (InputCodes) from the engine's Input, and each frame turns Escape into
/// "EscapePressed" on the game session and Enter into "EnterPressed" on every confirmation box.
/// </summary>
public static class InputManager
{
    /// <summary>KeyCode.JoystickButton0; controller button n is JoystickButton0 + n.</summary>
    private const int JoystickButton0 = 330;

    /// <summary>Whether any of the bindings was pressed this frame.</summary>
    public static bool IsInputTriggered(List<InputCodes> codes)
    {
        return codes.Exists(code => code.InputType == InputTypes.Mouse ? Input.GetMouseButtonDown(code.Value) : Input.GetKeyDown(ToKey(code)));
    }

    /// <summary>Whether any of the bindings is held.</summary>
    public static bool IsInputDown(List<InputCodes> codes)
    {
        return codes.Exists(code => code.InputType == InputTypes.Mouse ? Input.GetMouseButton(code.Value) : Input.GetKey(ToKey(code)));
    }

    /// <summary>Whether the mouse button is held.</summary>
    public static bool IsMouseDown(Mouse button)
    {
        return Input.GetMouseButton((int)button);
    }

    /// <summary>Whether the key was pressed this frame.</summary>
    public static bool IsKeyTriggered(KeyCode key)
    {
        return Input.GetKeyDown(key);
    }

    private static KeyCode ToKey(InputCodes code)
    {
        return (KeyCode)(code.InputType == InputTypes.Controller ? JoystickButton0 + code.Value : code.Value);
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void ConnectToUpdate()
    {
        EventSystem.Connect(Game.GameSession, Events.Update, OnUpdate);
    }

    private static void OnUpdate(EventData data)
    {
        if (IsInputTriggered(GlobalControls.TogglePauseMenu))
        {
            EventSystem.DispatchEvent(Game.GameSession, "EscapePressed");
        }
        if (IsKeyTriggered(KeyCode.Return) || IsKeyTriggered(KeyCode.KeypadEnter))
        {
            foreach (var box in Object.FindObjectsOfType<ConfirmationObject>())
            {
                EventSystem.DispatchEvent(box.gameObject, "EnterPressed");
            }
        }
    }
}
