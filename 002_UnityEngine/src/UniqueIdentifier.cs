/*
 * Holds an Id string and hides this component from the Inspector and the Hierarchy, in edit mode
 * too.
 */
using UnityEngine;

[ExecuteAlways]
public class UniqueIdentifier : MonoBehaviour
{
    public string Id;

    void Awake()
    {
        hideFlags = HideFlags.HideInInspector | HideFlags.HideInHierarchy;
    }
}
