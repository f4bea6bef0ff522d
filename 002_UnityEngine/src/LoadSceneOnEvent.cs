/*
 * Loads the scene named by the hidden serialized SceneName in SceneMode when the event fires; an
 * empty name does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneOnEvent : OnEvent
{
    [HideInInspector]
    [SerializeField]
    string SceneName;

    public LoadSceneMode SceneMode = LoadSceneMode.Single;

    public override void OnEventFunc(EventData data)
    {
        if(SceneName == "")
        {
            return;
        }
        SceneManager.LoadScene(SceneName, SceneMode);
    }

    void Update()
    {

    }
}
