/*
 * Opens the serialized URL through Application.OpenURL whenever the event fires; OpenURL can also
 * be called directly.
 */
using UnityEngine;

public class OpenURLOnEvent : OnEvent
{
    [SerializeField]
    string _URL;

    public string URL { get => _URL; set => _URL = value; }

    public override void OnEventFunc(EventData data)
    {
        OpenURL(URL);
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }
}
