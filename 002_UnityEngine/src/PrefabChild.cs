using UnityEngine;

/// <summary>
/// Component that allows specifying a prefab game object instance for a GameObject.
/// </summary>
[ExecuteAlways]
public class PrefabChild : MonoBehaviour
{
    public bool ResizeCollider = true;

    [SerializeField]
    private GameObject _ChildPrefab;

    /// <summary>
    /// The child prefab to instantiate into the world when this is in the scene.
    /// The setter of this field calls the OnValidate method, which updates the instance.
    /// </summary>
    public GameObject ChildPrefab
    {
        get => _ChildPrefab;
        set
        {
            _ChildPrefab = value;
            // Only marks the instance as stale; the rebuild happens on the next Update.
            OnValidate();
        }
    }

    /// <summary>
    /// The instance of the child prefab created under this object.
    /// </summary>
    [HideInInspector]
    public GameObject PrefabInstance;
    private bool prefabChanged = true;
    public bool RecreateIfDestroyed = true;
    public bool SetLayerToThisLayer = true;
    
    private void Start() => OnValidate();
    
    private void OnValidate() => prefabChanged = true;
    
    /// <summary>
    /// On update, we update the prefab instance if
    ///     A) the prefab asset has changed
    ///     B) the prefab instance was destroyed, but we need to recreate it
    /// </summary>
    private void Update()
    {
        if (PrefabInstance)
        {
            // The instance name equals the prefab name once "(Clone)" is stripped, so a name
            // mismatch means a different prefab was assigned.
            if (!ChildPrefab || PrefabInstance.name != ChildPrefab.name)
                prefabChanged = true;
        }

        // If the prefab changed, or we need to recreate the prefab, create the prefab.
        if (prefabChanged || (!PrefabInstance && RecreateIfDestroyed))
        {
            // Destroy the existing prefab instance if it exists.
            if (PrefabInstance)
                PrefabInstance.DestroyAgnostic();

            // If we have a set child prefab, then create it and rename it, setting its layer if necessary.
            if (ChildPrefab)
            {
                // Create the prefab, setting its position and parent.
                PrefabInstance = Instantiate(_ChildPrefab, Vector3.zero, Quaternion.identity, transform);
                // Instantiate with a parent takes a world position, so the local position is reset
                // to put the child on this object's origin.
                PrefabInstance.transform.localPosition = Vector3.zero;
                
                // Remove (Clone) from the prefab instance's name, only to make the hierarchy more readable.
                PrefabInstance.name = PrefabInstance.name.Replace("(Clone)", "");
                
                // If we have set the setting that we want the prefab to have the same layer as its parent, then do so.
                if (SetLayerToThisLayer)
                    PrefabInstance.SetLayerRecursively(gameObject.layer);
            }

            // After recreating we resize the collider if necessary
            if (ResizeCollider)
            {
                // Searches this object and its parents, so the collider can sit on an ancestor.
                BoxCollider2D col = GetComponentInParent<BoxCollider2D>();
                if (col)
                    col.ResizeToRenderer();
            }
            
            // The instance is now up to date.
            prefabChanged = false;
        }
    }
}
