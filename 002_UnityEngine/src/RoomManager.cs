using UnityEngine.SceneManagement;

/// <summary>
/// Loads rooms by name: through the RoomLoader when the room's scene is loaded, else after loading
/// that scene first.
/// </summary>
public static class RoomManager
{
    /// <summary>Rooms of the menus.</summary>
    public enum MenuRooms { MainMenu }

    /// <summary>The room database of the asset manager: the rooms of each scene and back.</summary>
    public static RoomDatabase Instance => AssetManager.Instance.Rooms;

    /// <summary>The room shown, or being loaded.</summary>
    public static string CurrentRoomName { get; private set; }

    /// <summary>True from LoadRoom until the room is switched on (before "PreRoomLoaded").</summary>
    public static bool IsRoomBeingLoaded { get; private set; }

    /// <summary>
    /// Shows the room. With reloadScene its scene is loaded afresh even when it is the loaded one
    /// (as when a save is loaded). After a scene load "NewSceneLoaded" is sent on the game session.
    /// An unknown room loads nothing.
    /// </summary>
    public static void LoadRoom(string roomName, bool reloadScene = false)
    {
        if (!IsKnownRoom(roomName))
        {
            return;
        }
        CurrentRoomName = roomName;
        IsRoomBeingLoaded = true;
        Instance.RoomToSceneMap.TryGetValue(roomName, out string scene);
        if (!reloadScene && RoomLoader.Instance && (scene == null || scene == RoomLoader.Instance.gameObject.scene.name))
        {
            RoomLoader.LoadRoomFromList(roomName, OnRoomEnabled);
        }
        else
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.LoadScene(scene);
        }
    }

    /// <summary>Whether the room is in the room database or among the loaded rooms; if not, a warning is logged.</summary>
    public static bool IsKnownRoom(string roomName)
    {
        if (Instance.RoomToSceneMap.ContainsKey(roomName) || RoomLoader.LoadedRooms.Exists(room => room.ConstantIdentifier == roomName))
        {
            return true;
        }
        UnityEngine.Debug.LogWarning("No room named " + roomName);
        return false;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        EventSystem.DispatchEvent(Game.GameSession, "NewSceneLoaded");
        RoomLoader.LoadRoomFromList(CurrentRoomName, OnRoomEnabled);
    }

    private static void OnRoomEnabled()
    {
        IsRoomBeingLoaded = false;
    }
}
