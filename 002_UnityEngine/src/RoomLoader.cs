/*
 * Instantiates the rooms mapped to this scene and switches between them with a fade sequence
 * driven by game-session events. Awake starts the instantiation. OnRoomsLoaded deactivates the
 * rooms, except the one matching RoomManager.CurrentRoomName outside the editor, announces
 * RoomsLoaded, then loads StartingRoom once the UI is ready. A switch sends UIOff, waits for
 * FadeOutDone if a room is showing, swaps the active room, sets $CurrentRoom and sends
 * PreRoomLoaded. It then requests FadeIn after assets finish loading, and the RoomLoaded events
 * follow on FadeInDone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomLoader : MonoBehaviour
{
    public Room StartingRoom;

    public static RoomLoader Instance { get; set; } = null;
    public static Room CurrentRoom { get; private set; } = null;
    internal static List<Room> LoadedRooms = new List<Room>();
    public bool AreRoomsLoading { get; private set; }

    private void Awake()
    {
        Instance = this;
        // LoadedRooms is static, so it is emptied here to avoid keeping rooms from an earlier
        // load.
        LoadedRooms.Clear();

        // If the scene has no entry in the map, AreRoomsLoading stays false and no rooms are
        // instantiated.
        if(RoomManager.Instance.SceneToRoomsMap.TryGetValue(gameObject.scene.name, out RoomDatabase.RoomList rooms))
        {
            AreRoomsLoading = true;
            StartCoroutine(rooms.InstantiateAllRooms(OnRoomsLoaded));
        }
    }

    void OnRoomsLoaded(Room[] rooms)
    {
        foreach (var r in rooms)
        {
            if(r)
            {
                r.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                // Strips the trailing (Clone) by length, which expects every instantiated name to
                // end with it.
                r.name = r.name.Remove(r.name.Length - "(Clone)".Length);

                // If we are loading the starting scene, or not in the editable scene
                if (r.Name != RoomManager.CurrentRoomName || UnityEngine.Application.isEditor)
                {
                    r.gameObject.SetActive(false);
                }
                else
                {
                    // In the editor this branch is never taken, so CurrentRoom stays unset and
                    // LoadStartingRoom can still load StartingRoom.
                    CurrentRoom = r;
                    r.gameObject.SetActive(true);
                }

                LoadedRooms.Add(r);
            }
        }
        AreRoomsLoading = false;
        EventSystem.DispatchEvent(Game.GameSession, "RoomsLoaded");
        LoadFirstRoom();
    }

    void LoadFirstRoom()
    {
        // Waits for the UIInitialized event unless the UI is already set up.
        if (UIVisibilityController.UIInitialized)
            LoadStartingRoom();
        else
            EventRoutine.Create(Game.GameSession, "UIInitialized", LoadStartingRoom);
    }

    void LoadStartingRoom()
    {
        // StartingRoom is skipped while a save is loading, while dialogue is loading, while a room
        // is being loaded, or once a room is current.
        if (StartingRoom && !SaveGameManager.LoadingGame && !CurrentRoom && !RoomManager.IsRoomBeingLoaded && !DialogueManager.IsDialogueLoading)
            RoomManager.LoadRoom(StartingRoom.Name);
    }

    public static void LoadRoomFromList(string roomName, System.Action onRoomEnabled = null)
    {
        // Requests made while rooms are still instantiating wait for RoomsLoaded, since
        // LoadedRooms is incomplete until then.
        if(Instance.AreRoomsLoading)
        {
            EventRoutine.Create(Game.GameSession, "RoomsLoaded", () => { LoadRoomInternal(roomName, onRoomEnabled); });
        }
        else
            LoadRoomInternal(roomName, onRoomEnabled);
    }

    static void LoadRoomInternal(string roomName, System.Action onRoomEnabled = null)
    {
        // Rooms are matched by ConstantIdentifier rather than Name. A name with no match sends
        // nothing at all.
        foreach (var room in LoadedRooms)
            if (room.ConstantIdentifier == roomName)
            {
                EventSystem.DispatchEvent(Game.GameSession, "UIOff");
                // With no room showing there is nothing to fade out, so the switch happens
                // immediately.
                if (CurrentRoom)
                {
                    EventRoutine.Create(Game.GameSession, "FadeOutDone", () => OnFadeOutDone(room, onRoomEnabled));
                    EventSystem.DispatchEvent(Game.GameSession, "FadeOut");
                }
                else
                {
                    OnFadeOutDone(room, onRoomEnabled);
                }
            }
    }

    static void OnFadeOutDone(Room room, System.Action onRoomEnabled = null)
    {
        // RoomExit goes to the session and to the old room object before that room is deactivated.
        if (CurrentRoom)
        {
            EventSystem.DispatchEvent(Game.GameSession, "RoomExit");
            EventSystem.DispatchEvent(CurrentRoom.gameObject, "RoomExit");
            CurrentRoom.gameObject.SetActive(false);
        }
        CurrentRoom = room;
        CurrentRoom.gameObject.SetActive(true);
        // The callback runs after the new room is active, but before $CurrentRoom is set and
        // PreRoomLoaded is sent.
        onRoomEnabled?.Invoke();

        VariableStorage.SetVariable("$CurrentRoom", new Yarn.Value(CurrentRoom.Name), false);

        EventSystem.DispatchEvent(Game.GameSession, "PreRoomLoaded", new EventData<Room>(room));
        EventSystem.DispatchEvent(room.gameObject, "PreRoomLoaded");

        // Registered before FadeIn is requested. UIOn is resent only if the UI was on and dialogue
        // is running, and the room events are skipped if the room no longer exists.
        EventRoutine.Create(Game.GameSession, "FadeInDone", () => 
        {
            if (UIVisibilityController.WasUIOn && DialogueManager.Instance.IsDialogueRunning)
                EventSystem.DispatchEvent(Game.GameSession, "UIOn");

            if(room)
            {
                EventSystem.DispatchEvent(room.gameObject, "RoomLoaded");
                EventSystem.DispatchEvent(Game.GameSession, "RoomLoaded", new EventData<Room>(room));
                EventSystem.DispatchEvent(Game.GameSession, "PostRoomLoaded");
            }
        });
        // StartCoroutine is an instance method, so this static path runs the wait on Instance.
        Instance.StartCoroutine(WaitForFadeIn());
    }

    static IEnumerator WaitForFadeIn()
    {
        // Checks once per frame and sends FadeIn only after AssetManager stops reporting loading.
        while (AssetManager.AreAssetsLoading)
            yield return null;
        EventSystem.DispatchEvent(Game.GameSession, "FadeIn");
    }
}
