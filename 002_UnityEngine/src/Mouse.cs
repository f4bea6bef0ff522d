/// <summary>
/// Mouse buttons; the value is Unity's mouse button index.
/// </summary>
public enum Mouse
{
    LEFT = 0,
    RIGHT = 1,
    MIDDLE = 2,
}
