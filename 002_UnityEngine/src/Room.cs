/*
 * A scene component that hides itself on wake and, each time it is enabled, writes its lighting
 * colour and default map type into Yarn variable storage. OpenMap swaps in a different map type
 * for a single "ToggleMap" event and then puts the inspector value back. Name follows the
 * GameObject's name and also serves as the constant identifier.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Yarn.Unity;

public class Room : MonoBehaviour, IConstantIdentifier
{
    public string Name
    {
        get
        {
            // Re-reads the GameObject name on every access, so a rename is picked up and
            // overwrites the cached field.
            if (_Name != gameObject.name)
            {
                _Name = gameObject.name;
            }

            return _Name;
        }
    }

    [SerializeField]
    public string _Name;

    public bool AffectedByLighting;

    public enum MapType { TownMap, EverfreeMap };
    public MapType MapToOpen;

    public Color LightingColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

    [SerializeField]
    [HideInInspector]
    private bool _OverrideLightingColor;

    public bool OverrideLightingColor
    {
        get => _OverrideLightingColor;
        // Turning the override on also sets AffectedByLighting; turning it off leaves that flag as
        // it is.
        set
        {
            if (value)
            {
                AffectedByLighting = true;
            }
            _OverrideLightingColor = value;
        }
    }

    public bool GameUIVisible = true;
    public bool AllowPauseMenu = true;

    [SerializeField]
    [HideInInspector]
    [FormerlySerializedAs("SceneName")]
    public string _SceneName;

    public string SceneName { get => _SceneName; }

    public string ConstantIdentifier => Name;

    /// <summary>
    /// The room stays hidden until something else activates it.
    /// </summary>
    public void Awake() => gameObject.SetActive(false);

    private void OnEnable()
    {
        // Clears any colour left over from an earlier enable before this room may set its own.
        VariableStorage.RemoveVariable("LightingColor");
        if (OverrideLightingColor)
        {
            // Stored as "#RRGGBBAA"; the default half-grey gives "#80808080".
            VariableStorage.SetVariable("LightingColor", new Yarn.Value("#" + ColorUtility.ToHtmlStringRGBA(LightingColor)), true);
        }

        VariableStorage.SetVariable("$PTemp.MapType", new Yarn.Value(MapToOpen.ToString()), true);
    }

    /// <summary>Opens the Everfree map.</summary>
    public void OpenEverfreeMap()
    {
        OpenMap(MapType.EverfreeMap);
    }

    /// <summary>Opens the Town map.</summary>
    public void OpenTownMap()
    {
        OpenMap(MapType.TownMap);
    }

    public void OpenMap( MapType type )
    {
        VariableStorage.SetVariable("$PTemp.MapType", new Yarn.Value(type.ToString()), true);
        // Handlers that read $PTemp.MapType during this dispatch see the requested type, not the
        // inspector one.
        EventSystem.DispatchEvent(Game.GameSession, "ToggleMap", null);

        // Restore the value as per the inspector
        VariableStorage.SetVariable("$PTemp.MapType", new Yarn.Value(MapToOpen.ToString()), true);
    }

    void OnDisable()
    {
        // The colour is removed when the room is disabled, but the map type variable stays set.
        VariableStorage.RemoveVariable("LightingColor");
    }
}
