using System;

/// <summary>
/// Marks a class to be drawn with Unity's default inspector; it has no effect at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DefaultUnityInspectorAttribute : Attribute
{
}
