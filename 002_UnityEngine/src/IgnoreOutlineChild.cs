using UnityEngine;

/// <summary>
/// Marks a child that an InteractiveObject does not outline.
/// </summary>
public class IgnoreOutlineChild : MonoBehaviour
{
}
