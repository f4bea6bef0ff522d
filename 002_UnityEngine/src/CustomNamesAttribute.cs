using UnityEngine;

/// <summary>
/// Inspector labels for the flags of a Boolean2/Boolean3 field. Only an editor drawer reads them,
/// so it has no effect at run time.
/// </summary>
public class CustomNamesAttribute : PropertyAttribute
{
    public CustomNamesAttribute(params string[] names)
    {
    }

    public CustomNamesAttribute(string[] names, bool flag, EditorNameFlags flags)
    {
    }
}
