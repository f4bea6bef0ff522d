using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One group of interchangeable pose sprites: the SpriteRenderers below this object, each named
/// after its pose. Only the current pose is shown, in Color with its alpha scaled by the global
/// and local visibility.
/// </summary>
public class PoseClass : MonoBehaviour
{
    [SerializeField] string _Pose;
    [SerializeField] Color _Color = Color.white;
    float Global = 1, Local = 1;

    public IEnumerable<SpriteRenderer> Poses => GetComponentsInChildren<SpriteRenderer>(true);

    public string Pose
    {
        get => _Pose;
        set { _Pose = value; Refresh(); }
    }

    public Color Color
    {
        get => _Color;
        set { _Color = value; Refresh(); }
    }

    /// <summary>
    /// The whole character's visibility (0 to 1).
    /// </summary>
    public float GlobalVisibility
    {
        set { Global = value; Refresh(); }
    }

    /// <summary>
    /// This class's share of a cross-fade between classes (0 to 1).
    /// </summary>
    public float LocalVisibility
    {
        set { Local = value; Refresh(); }
    }

    void Refresh()
    {
        var color = _Color;
        color.a *= Global * Local;
        foreach (var pose in Poses)
        {
            pose.color = color;
            pose.enabled = pose.name == _Pose;
        }
    }
}
