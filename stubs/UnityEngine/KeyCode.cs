// Stand-in for the Unity engine (UnityEngine): key codes (Unity's numeric values).
namespace UnityEngine
{
    /// <summary>Keyboard keys, with Unity's values (letters and digits are consecutive).</summary>
    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96, A = 97, D = 100, H = 104, I = 105, R = 114, S = 115, W = 119, X = 120, Z = 122,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        PageUp = 280, PageDown = 281, F1 = 282,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
    }
}
