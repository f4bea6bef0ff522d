/// <summary>
/// Label options of CustomNamesAttribute.
/// </summary>
public enum EditorNameFlags
{
    AllSame,
}
