/// <summary>
/// The device an InputCodes binding belongs to.
/// </summary>
public enum InputTypes
{
    Keyboard,
    Controller,
    Mouse,
}
