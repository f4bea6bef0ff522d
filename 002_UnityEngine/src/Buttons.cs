/// <summary>
/// Controller buttons (none are bound yet).
/// </summary>
public enum Buttons
{
}
