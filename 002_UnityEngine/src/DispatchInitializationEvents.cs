/*
 * Forwards its GameObject's Unity lifecycle callbacks to the project's EventSystem as Create,
 * Start, OnEnable, OnDisable and Destroy events, each with null data. Unity runs Awake, then
 * OnEnable, then Start, so listeners receive Create, OnEnable and Start in that order.
 */
using UnityEngine; 

public class DispatchInitializationEvents : MonoBehaviour
{
    private bool Active {get => enabled; set => enabled = value; }

    void Awake()
    {
        EventSystem.DispatchEvent(gameObject, Events.Create,null);
    }

    void Start()
    {
        EventSystem.DispatchEvent(gameObject, Events.Start,null);
    }

    private void OnEnable()
    {
        EventSystem.DispatchEvent(gameObject, Events.OnEnable,null);
    }

    private void OnDisable()
    {
        EventSystem.DispatchEvent(gameObject, Events.OnDisable,null);
    }

    /// <summary>
    /// Sent when an object is destroyed
    /// Reference: http://docs.unity3d.com/ScriptReference/MonoBehaviour.OnDestroy.html
    /// </summary>
    private void OnDestroy()
    {
        EventSystem.DispatchEvent(gameObject, Events.Destroy,null);
    }
}
