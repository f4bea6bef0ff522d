using System.Collections.Generic;
using System.IO;
using DisCo;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The managers in a small scene "Town": rooms Hall and Park (with the "Sofa" dialogue node), a
/// fader, the "Center" dialogue node and the character MK (pose "happy"), with commands sent as the
/// dialogue sends them.
/// </summary>
public class ManagerTests
{
    readonly List<string> events = new List<string>();

    /// <summary>
    /// Runs before every test, so each test starts in a freshly built Town with Hall loaded and an
    /// empty event log.
    /// </summary>
    public ManagerTests()
    {
        Host.Reset();
        Assets.Folder = Path.Combine(Path.GetTempPath(), "manager-tests");
        // The asset JSON must exist before Host.Start so that the managers find it on startup.
        Write("Resources/ScriptableObjects/AssetManager", @"{""m_Script"": ""AssetManager"", ""Rooms"": {
            ""SerializedAssets"": [{""AssetTag"": ""Hall"", ""AssetRef"": {""m_AssetGUID"": ""room-hall""}},
                                   {""AssetTag"": ""Park"", ""AssetRef"": {""m_AssetGUID"": ""room-park""}}],
            ""SerializedRooms"": [{""RoomName"": ""Hall"", ""SceneName"": ""Town""}, {""RoomName"": ""Park"", ""SceneName"": ""Town""}]}}");
        Write("Resources/ScriptableObjects/GameGlobals", @"{""m_Script"": ""GameGlobals"", ""UseCharacterTextStyle"": false, ""UseCharacterTextColor"": false}");
        Write("Characters/MK", @"{""m_Script"": ""CharacterSettings"", ""_YarnInitials"": ""MK"", ""_DefaultPose"": ""happy"",
            ""PoseDatabase"": {""SerializedAssets"": [{""AssetTag"": ""happy"", ""AssetRef"": {""m_AssetGUID"": ""mk-happy""}}]}}");
        foreach (string room in new[] { "Hall", "Park" })
        {
            GameObject prefab = Host.CreatePrefab(room);
            prefab.AddComponent<Room>();
            Assets.Register("room-" + room.ToLower(), prefab);
        }
        var sofa = new GameObject("Sofa");
        // Sofa lives inside the Park prefab, so that node exists only while Park is loaded.
        sofa.transform.SetParent(((GameObject)Assets.Load("room-park", typeof(GameObject))).transform);
        sofa.AddComponent<CharacterNode>();
        GameObject mk = Host.CreatePrefab("MK");
        mk.AddComponent<SpriteRenderer>();
        mk.AddComponent<Animator>();
        mk.AddComponent<BasicCharacter>();
        // The prefab is registered under the GUID that MK's "happy" pose points to.
        Assets.Register("mk-happy", mk);
        Assets.Load("Characters/MK", typeof(CharacterSettings));
        Host.RegisterScene("Town", BuildTown);
        Host.Start("Town");
        foreach (string name in new[] { "FadeOutDone", "FadeInDone", "PreTimePassed", "TimePassed", "NewSceneLoaded" })
        {
            Game.GameSession.Connect(name, _ => events.Add(name));
        }
        // Five frames let startup finish before Hall loads. Clearing the log drops the startup
        // events.
        Host.Frames(5);
        RoomManager.LoadRoom("Hall");
        Host.RunFor(2);
        events.Clear();
    }

    static void Write(string key, string json)
    {
        string file = Path.Combine(Assets.Folder, key + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, json);
    }

    static void BuildTown()
    {
        new GameObject("DialogueManager").AddComponent<DialogueManager>().enabled = false;
        new GameObject("CommandHandler").AddComponent<CommandHandler>();
        var fade = new GameObject("Fade") { tag = "FadeInOut" };
        fade.AddComponent<Image>();
        fade.AddComponent<FadeController>();
        new GameObject("RoomLoader").AddComponent<RoomLoader>();
        new GameObject("Center").AddComponent<CharacterNode>();
    }

    /// <summary>Runs a command as the dialogue does, then two seconds of frames.</summary>
    static void Command(string text)
    {
        // With InstantComplete set, the command runs at once instead of waiting for the next line,
        // as Queue does.
        DialogueManager.Instance.InstantComplete = true;
        DialogueManager.Instance.gameObject.DispatchEvent("CommandResult", new CommandEventData(text));
        Host.RunFor(2);
    }

    [Fact]
    public void RoomCommandFadesOutSwitchesTheRoomAndFadesIn()
    {
        Image fade = FadeController.Instance.GetComponent<Image>();
        Room hall = RoomLoader.CurrentRoom;
        var atFadedOut = new List<object>();
        // Read at FadeOutDone: the screen is fully dark and the room has not switched yet.
        Game.GameSession.Connect("FadeOutDone", _ => atFadedOut.AddRange(new object[] { fade.color.a, RoomLoader.CurrentRoom.name }));

        Command("room Park");

        Assert.Equal(new object[] { 1f, "Hall" }, atFadedOut);
        Assert.Equal(new[] { "FadeOutDone", "FadeInDone" }, events);
        Assert.Equal("Park", RoomLoader.CurrentRoom.name);
        // The old room is deactivated, not destroyed.
        Assert.False(hall.gameObject.activeSelf);
        Assert.Equal(0f, fade.color.a);
        Assert.False(RoomManager.IsRoomBeingLoaded);
    }

    [Fact]
    public void PassTimeAdvancesTheWorldTimeWhileTheRoomReloads()
    {
        var times = new List<WorldManager.WorldTime>();
        Game.GameSession.Connect("WorldTimeUpdated", data => times.Add((EventData<WorldManager.WorldTime>)data));

        Command("passTime");

        Assert.Equal(WorldManager.WorldTime.Afternoon, WorldManager.Instance.CurrentTime);
        Assert.Equal(new[] { WorldManager.WorldTime.Afternoon }, times);
        Assert.Equal(new[] { "FadeOutDone", "PreTimePassed", "FadeInDone", "TimePassed" }, events);
        Assert.False(WorldManager.PassingTime);
    }

    /// <summary>Queues a command as the dialogue does outside an instant context: it runs at the next line start.</summary>
    static void Queue(string text)
    {
        DialogueManager.Instance.InstantComplete = false;
        DialogueManager.Instance.gameObject.DispatchEvent("CommandResult", new CommandEventData(text));
    }

    [Fact]
    public void PassTimeQueuedAfterARoomPassesWithThatRoomsLoad()
    {
        Game.GameSession.Connect("UIOff", _ => events.Add("UIOff"));
        Queue("room Park");
        Queue("passTime");

        // Both queued commands run here. One fade covers the room load and the passing time, so
        // UIOff and each fade event appear once.
        Game.GameSession.DispatchEvent("LineStarted");
        Host.RunFor(2);

        Assert.Equal(new[] { "UIOff", "FadeOutDone", "PreTimePassed", "FadeInDone", "TimePassed" }, events);
        Assert.Equal(("Park", WorldManager.WorldTime.Afternoon), (RoomLoader.CurrentRoom.name, WorldManager.Instance.CurrentTime));
        Assert.False(RoomManager.IsRoomBeingLoaded || Game.Paused);
    }

    [Fact]
    public void J10_SpeakingWithAPosePutsTheCharacterOnTheCenterNode()
    {
        Command("speaking MK pose=happy");

        PoseManager.NodeInfo node = PoseManager.GetNodeWithCharacter("MK");
        Assert.Equal("Center", node.NodeName);
        ICharacter character = node.CharacterInstance.GetComponent<ICharacter>();
        Assert.Equal("happy", character.Pose);
        Assert.Equal(1f, character.Alpha);
        Assert.Equal("MK", DialogueManager.CharacterSpeaking.YarnInitials);
    }

    [Fact]
    public void APersistentPoseWithoutItemDialoguesIsPlacedAndPlacedAgainOnItsNode()
    {
        CharacterSettings mk = Settings.GetCharacterSettings("MK");
        // Startup exceptions are cleared so that only those from the pose calls count.
        Host.Exceptions.Clear();

        mk.AddPersistentPose("Center", "happy");
        Host.RunFor(2);
        Assert.Empty(YarnArrayStorage.GetYarnArrayFromName("MK.ItemDialogues"));
        // Placing the pose again, with an empty ItemDialogues array, must not throw.
        mk.SetupPoses();
        Host.RunFor(2);

        Assert.Empty(Host.Exceptions);
        Assert.Equal("Center", PoseManager.GetNodeWithCharacter("MK").NodeName);
    }

    [Fact]
    public void SetNodeFadeForACharacterOnNoNodeIsWarnedOf()
    {
        Command("setNodeFade MK in=left");
        // The node lookup uses the character's initials, so before MK is placed the command only
        // warns.
        Assert.Contains("Warning: Could not find node with name: MK", Host.Logs);
        Command("speaking MK pose=happy");
        Command("setNodeFade MK in=left");

        Assert.Equal(PoseManager.FadeDirection.Left, PoseManager.GetNodeWithCharacter("MK").FadeInDirection);
    }

    /// <summary>A save of the characters and commands as they are, in that room.</summary>
    static SaveGameManager.SaveFileInfo Save(string room)
    {
        var save = new SaveGameManager.SaveFileInfo
        {
            PoseManagerJSON = JsonUtility.ToJson(PoseManager.Instance),
            CommandHandlerJSON = JsonUtility.ToJson(CommandHandler.Instance),
            CharacterNodes = SerializedBehaviour<CharacterNode>.GetSerializedObjects(),
        };
        // The saved room is set apart from the scene's state, so a test can save a room other than
        // the current one.
        save.RoomInfoData.CurrentRoomName = room;
        return save;
    }

    [Fact]
    public void GameLoadedPutsTheSavedCharactersBackInTheReloadedScene()
    {
        Command("speaking MK pose=happy");
        SaveGameManager.SaveFileInfo save = Save("Hall");
        GameObject before = PoseManager.GetNodeWithCharacter("MK").CharacterInstance;

        Game.GameSession.DispatchEvent("GameLoaded", new EventData<SaveGameManager.SaveFileInfo>(save));
        // Nodes are cleared as soon as GameLoaded fires, and refilled only after the scene
        // reloads.
        Assert.Null(PoseManager.GetNodeWithCharacter("MK"));
        Host.RunFor(2);

        PoseManager.NodeInfo node = PoseManager.GetNodeWithCharacter("MK");
        Assert.Equal("Center", node.NodeName);
        Assert.True(node.CharacterInstance && node.CharacterInstance != before);
        Assert.Equal("happy", node.CharacterInstance.GetComponent<ICharacter>().Pose);
        Assert.Equal(new[] { "NewSceneLoaded", "FadeOutDone", "FadeInDone" }, events);
        Assert.Equal("Hall", RoomLoader.CurrentRoom.name);
    }

    [Fact]
    public void GameLoadedPlacesTheSavedOccupantOfANodeInARoomNotSwitchedOn()
    {
        Command("room Park");
        Command("place MK node=Sofa pose=happy");
        // The save names Hall while MK stands on Sofa in Park.
        SaveGameManager.SaveFileInfo save = Save("Hall");

        Game.GameSession.DispatchEvent("GameLoaded", new EventData<SaveGameManager.SaveFileInfo>(save));
        Host.RunFor(2);
        Assert.Equal("Sofa", PoseManager.GetNodeWithCharacter("MK").NodeName);
        GameObject mk = PoseManager.GetNodeWithCharacter("MK").CharacterInstance;
        Command("room Park");

        // Entering Park reuses the instance placed on load instead of making another.
        Assert.Same(mk, PoseManager.GetNodeWithCharacter("MK").CharacterInstance);
        Assert.True(mk.activeInHierarchy);
    }

    [Fact]
    public void AnUnknownRoomIsWarnedOfAndLoadsNothing()
    {
        Command("room Attic");

        Assert.Contains("Warning: No room named Attic", Host.Logs);
        // A failed room command leaves no loading, pause or pending-room flag behind, so the next
        // room command still works.
        Assert.False(RoomManager.IsRoomBeingLoaded || Game.Paused || CommandHandler.Instance.RoomWillBeLoaded);
        Command("room Park");
        Assert.Equal("Park", RoomLoader.CurrentRoom.name);
    }

    [Fact]
    public void PlacingUnknownInitialsIsWarnedOfAndLeavesTheNode()
    {
        Command("speaking MK pose=happy");
        Command("place ZZ node=Center pose=happy");
        // Neither the default replace nor replace=false lets unknown initials touch MK on Center.
        Command("place ZZ node=Center pose=happy replace=false");

        PoseManager.NodeInfo node = PoseManager.GetNodeWithCharacter("MK");
        Assert.Equal("Center", node.NodeName);
        Assert.False(node.IsCharacterLoading);
        Assert.True(node.CharacterInstance);
    }
}
