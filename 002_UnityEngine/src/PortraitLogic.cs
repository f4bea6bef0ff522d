using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a portrait face (one of Faces, by sprite name) on this object's Image.
/// </summary>
[RequireComponent(typeof(Image))]
public class PortraitLogic : MonoBehaviour
{
    public static PortraitLogic Instance { get; private set; }

    [SerializeField]
    private List<Sprite> Faces = new List<Sprite>();

    private Image Portrait;

    private void Awake()
    {
        Instance = this;
        Portrait = GetComponent<Image>();
        ClearFace();
    }

    public void SetFace(string faceName)
    {
        Portrait.sprite = Faces.Find(face => face.name == faceName);
        Portrait.enabled = Portrait.sprite;
    }

    public void ClearFace()
    {
        Portrait.enabled = false;
    }
}
