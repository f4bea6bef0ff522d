using TMPro;
using UnityEngine;

/// <summary>
/// A prefab root that holds a reference to its text input field.
/// </summary>
public class InputFieldObject : MonoBehaviour
{
    public TMP_InputField InputField;
}
