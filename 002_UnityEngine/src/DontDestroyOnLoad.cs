using UnityEngine;

/// <summary>
/// Keeps its (root) GameObject alive across scene loads.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
