using UnityEngine;
using Yarn;

/// <summary>
/// The world clock and the global Yarn state: the time of day, the global variables and arrays,
/// and the date storages. Its JSON is the save file's WorldManagerJSON.
/// </summary>
public class WorldManager : MonoBehaviour
{
    public enum WorldTime { Morning, Afternoon, Night }

    private static WorldManager _Instance;

    /// <summary>
    /// The world manager, created (and kept across scene loads) on first use when there is none.
    /// </summary>
    public static WorldManager Instance
    {
        get
        {
            if (!_Instance)
            {
                _Instance = FindObjectOfType<WorldManager>() ?? new GameObject("WorldManager").AddComponent<WorldManager>();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// True while ProgressTime runs, from its call until the room it reloads has faded in.
    /// </summary>
    public static bool PassingTime { get; private set; }

    [SerializeField]
    private WorldTime _CurrentTime;

    /// <summary>
    /// Setting it sends "WorldTimeUpdated" (EventData&lt;WorldTime&gt;) on the game session.
    /// </summary>
    public WorldTime CurrentTime
    {
        get => _CurrentTime;
        set
        {
            _CurrentTime = value;
            EventSystem.DispatchEvent(Game.GameSession, "WorldTimeUpdated", new EventData<WorldTime>(value));
        }
    }

    public VariableStorage GlobalVariables = new VariableStorage();
    public YarnArrayStorage YarnArrays = new YarnArrayStorage();
    /// <summary>Date name -> true once the date has ended; the "Date" holder.</summary>
    public VariableStorage CompletedDates = new VariableStorage();
    /// <summary>Choices made in the current date; the "DateChoices" holder.</summary>
    public VariableStorage DateChoices = new VariableStorage();
    /// <summary>Variables of the current date, cleared with it; the "DateTemp" holder.</summary>
    public VariableStorage DateTempVariables = new VariableStorage();
    /// <summary>The "Temp" holder (choice labels, the selected object).</summary>
    [SerializeField]
    private VariableStorage TempVariables = new VariableStorage();
    /// <summary>The "PTemp" holder (the room's map type).</summary>
    [SerializeField]
    private VariableStorage PTempVariables = new VariableStorage();

    /// <summary>Whether the time-of-day lighting is drawn.</summary>
    public bool LightingOn = true;

    /// <summary>Blur settings given to the camera's OutlinePostProcess by SetBlur.</summary>
    [SerializeField]
    private float BlurIterations = 3, BlurSpread = 0.6f, BlurDuration = 0.5f;

    /// <summary>The game version that wrote the loaded save (0 before any load).</summary>
    public float SavedVersion { get; private set; }

    /// <summary>The player's money, the "$Bits" variable.</summary>
    public int Bits
    {
        get
        {
            VariableStorage.TryGetVariable("$Bits", out Value bits);
            return (int)bits.AsNumber;
        }
    }

    private void Awake()
    {
        _Instance = this;
        DontDestroyOnLoad(gameObject);
        RegisterVariableHolders();
        EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
        EventSystem.Connect(Game.GameSession, "PostGameLoaded", SendWorldManagerLoaded);
    }

    /// <summary>
    /// Loads the dates, then sends "WorldManagerLoaded" so each date can offer itself.
    /// </summary>
    private void Start()
    {
        StartCoroutine(AssetManager.Instance.Dates.LoadAllAssetsRoutine(_ => SendWorldManagerLoaded(null)));
    }

    /// <summary>
    /// The loaded JSON (read by VersionManager) may bring new storages, so they are registered
    /// again, and the loaded time is announced.
    /// </summary>
    private void OnGameLoaded(EventData data)
    {
        SaveGameManager.SaveFileInfo info = data as EventData<SaveGameManager.SaveFileInfo>;
        SavedVersion = info.GameVersion;
        RegisterVariableHolders();
        CurrentTime = _CurrentTime;
    }

    /// <summary>
    /// Also sent on "PostGameLoaded", after the "GameLoaded" handlers have emptied the characters'
    /// date lists.
    /// </summary>
    private void SendWorldManagerLoaded(EventData data)
    {
        EventSystem.DispatchEvent(Game.GameSession, "WorldManagerLoaded");
    }

    /// <summary>
    /// Registers every character's variables and arrays under its initials, and the date and
    /// temporary storages under their holder names.
    /// </summary>
    public void RegisterVariableHolders()
    {
        foreach (CharacterSettings character in Settings.CharacterList)
        {
            VariableStorageManager.RegisterVariableHolder(character.YarnInitials, character.LocalVariables);
            VariableStorageManager.RegisterYarnArrayHolder(character.YarnInitials, character.YarnArrays);
        }
        VariableStorageManager.RegisterVariableHolder("Date", CompletedDates);
        VariableStorageManager.RegisterVariableHolder("DateChoices", DateChoices);
        VariableStorageManager.RegisterVariableHolder("DateTemp", DateTempVariables);
        VariableStorageManager.RegisterVariableHolder("Temp", TempVariables);
        VariableStorageManager.RegisterVariableHolder("PTemp", PTempVariables);
    }

    /// <summary>
    /// Moves the clock on while the room (the current one when room is null) is loaded again with
    /// a fade of duration seconds: when the room is switched the time advances, then
    /// "PreTimePassed" and "WorldTimeUpdated" are sent; once it has faded in, "TimePassed".
    /// While a room is being loaded, the time passes with that load.
    /// </summary>
    public void ProgressTime(string room, float duration)
    {
        PassingTime = true;
        EventSystem.DispatchEvent(Game.GameSession, "SetFadeDuration", new FloatEvent(duration));
        EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () =>
        {
            _CurrentTime = (WorldTime)(((int)_CurrentTime + 1) % 3);
            EventSystem.DispatchEvent(Game.GameSession, "PreTimePassed");
            CurrentTime = _CurrentTime;
        });
        EventRoutine.Create(Game.GameSession, "PostRoomLoaded", () =>
        {
            PassingTime = false;
            EventSystem.DispatchEvent(Game.GameSession, "SetFadeDuration");
            EventSystem.DispatchEvent(Game.GameSession, "TimePassed");
        });
        if (!RoomManager.IsRoomBeingLoaded)
        {
            RoomManager.LoadRoom(room ?? RoomManager.CurrentRoomName);
        }
    }

    /// <summary>
    /// Blurs the background (the camera's OutlinePostProcess) or clears the blur, over
    /// BlurDuration seconds unless instant.
    /// </summary>
    public void SetBlur(bool on, bool instant)
    {
        var post = Camera.main.GetComponent<OutlinePostProcess>();
        post.BlurIterations = on ? BlurIterations : 0;
        float spread = on ? BlurSpread : 0;
        if (instant)
        {
            post.BlurSpread = spread;
        }
        else
        {
            ActionSystem.Action.Property(post.GetActions(), post.GetProperty(p => p.BlurSpread), spread, BlurDuration);
        }
    }
}
