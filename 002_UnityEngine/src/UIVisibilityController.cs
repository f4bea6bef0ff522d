/*
 * Shows or hides one UI root object on the session's UIOn and UIOff events. Before each change it
 * stores in WasUIOn whether the UI was visible. The state is exposed statically, and UIInitialized
 * turns true when this object's Start dispatches that event. On every scene load, the current
 * EventSystem is set to the one found in its children.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIVisibilityController : MonoBehaviour
{

    public static bool UIInitialized { get; private set; }
    public static bool WasUIOn { get; private set; }
    /// <summary>
    /// Reads the static object assigned in Awake, so it cannot be used before any instance has
    /// woken.
    /// </summary>
    public static bool IsUIOn => UIToggleObject.activeInHierarchy;

    static GameObject UIToggleObject;

    public GameObject UIToggleObj;

    private void Awake()
    {
        UIToggleObject = UIToggleObj;

        EventSystem.Connect(Game.GameSession, "UIOff", OnUIOff);
        EventSystem.Connect(Game.GameSession, "UIOn", OnUIOn);
        EventSystem.Connect(Game.GameSession, "UIInitialized", OnUIInitialized);

        SceneManager.sceneLoaded += OnSceneLoad;
    }

    private void Start() => EventSystem.DispatchEvent(Game.GameSession, "UIInitialized");

    private void OnDestroy() => SceneManager.sceneLoaded -= OnSceneLoad;

    private void OnUIInitialized(EventData data)
    {
        UIInitialized = true;
    }

    void OnUIOff(EventData data)
    {
        WasUIOn = IsUIOn;
        UIToggleObj.SetActive(false);
    }

    void OnUIOn(EventData data)
    {
        WasUIOn = IsUIOn;
        UIToggleObj.SetActive(true);
    }

    void OnSceneLoad(Scene scene, LoadSceneMode mode)
    {
        UnityEngine.EventSystems.EventSystem.current = GetComponentInChildren<UnityEngine.EventSystems.EventSystem>();
    }
}
