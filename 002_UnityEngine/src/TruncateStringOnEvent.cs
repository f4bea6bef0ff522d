/*
 * Shortens a bound string property to at most MaxLength characters when the event fires.
 */
using UnityEngine;
using UEAT;

public class TruncateStringOnEvent : OnEvent
{
    public IntPropertyDelegate MaxLength;
    public StringPropertyDelegate StringToTruncate;

    /// <summary>
    /// Truncates the given string.
    /// </summary>
    public override void OnEventFunc(EventData data)
    {
        string str = StringToTruncate.Value;
        // Min keeps Substring within range when the string is already shorter.
        StringToTruncate.Value = str.Substring(0, Mathf.Min(MaxLength.Value, str.Length));
    }
}
