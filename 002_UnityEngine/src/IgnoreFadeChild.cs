using UnityEngine;

/// <summary>
/// Marks a character's sprite that keeps its alpha when the character fades.
/// </summary>
public class IgnoreFadeChild : MonoBehaviour
{
}
