/*
 * Manages the game's files under Application.persistentDataPath: a settings file, a
 * character-names file and a dictionary of save games from the Saves folder, keyed by file name.
 * Awake sets the static Instance and indexes the saves on disk. Start deletes saves whose major
 * version is unsupported, then opens or creates the settings file and loads it. The names file is
 * loaded only after the "AllCharactersLoaded" event. Saving builds a SaveFileInfo whose
 * serialization hook gathers live game state, while loading pauses time and raises events around
 * the scene change.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Serialization;
using System.Linq;
using System;
using static SaveableFile;
using UnityEngine.AddressableAssets;
using Yarn.Unity;
using DisCo;

/// <summary>
/// Save game manager subsystem. Controls saving and loading how the game operates.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class SaveGameManager : MonoBehaviour
{
    /// <summary>
    /// Passed to every JsonUtility.ToJson call in the nested classes, so all nested JSON is written
    /// compact.
    /// </summary>
    private const bool PrettyPrint = false;

    private const string SaveFileFolder = "Saves";
    private const string SaveFileExtension = ".pone";
    private const string SettingsFileName = "Settings";
    private const string CharacterNamesFileName = "CharacterNames";

    /// <summary>
    /// Set in Awake; every static member reads it, so any call made before Awake throws a
    /// NullReferenceException.
    /// </summary>
    public static SaveGameManager Instance;
    public GameObject ConfirmationPrefab;
    /// <summary>
    /// The camera renders into this texture to make thumbnails, so its width and height set the
    /// thumbnail's size.
    /// </summary>
    public RenderTexture ThumbnailTexture;

    public static bool SettingsChanged => Instance.SettingsFile.Modified || Instance.CharacterNamesFile.Modified;

    public SaveableFile<SettingsInfo> SettingsFile;
    public SaveableFile<CharacterNamesInfo> CharacterNamesFile;

    /// <summary>
    /// Contains file info for all saves
    /// </summary>
    public Dictionary<string, SaveableFile<SaveFileInfo>> SaveFileList;

    /// <summary>
    /// Whether or not the game is loading game data
    /// </summary>
    public static bool LoadingGame { get; private set; }

    #region Unity Methods

    /// <summary>
    /// DefaultExecutionOrder(-1000) makes this Awake run ahead of scripts with a higher order, so
    /// Instance and SaveFileList are ready when their Awake runs.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        SaveFileLocation = Application.persistentDataPath;

        EventSystem.Connect(Game.GameSession, "LoadSettings", OnLoadSettings);

        // Gathers every file with the .pone extension found in the Saves folder.
        GetAllFilesAtPath(SaveFileLocation + "/" + SaveFileFolder, SaveFileExtension, out List<SaveableFile<SaveFileInfo>> saveFileList);

        SaveFileList = new Dictionary<string, SaveableFile<SaveFileInfo>>(saveFileList.Count);

        foreach (var saveable in saveFileList)
        {
            // Add throws if two files report the same FileName. Each key must equal its file's
            // FileName, because DeleteSaveGame removes entries by saveFile.FileName.
            SaveFileList.Add(saveable.FileName, saveable);
        }
    }

    private void Start()
    {
        // Runs before the settings are loaded, so saves that can no longer be read are removed
        // before any other code can list them.
        DeleteIncompatibleFiles();

        // If no settings file exists, LoadFile first writes a default one. LoadSettings then reads
        // it and dispatches "SettingsLoaded".
        LoadFile(out SettingsFile, SaveFileLocation, SettingsFileName);
        LoadSettings();
        // Names wait for this event because CharacterNamesInfo copies Settings.CharacterList in
        // its constructor, which would be incomplete before every character exists.
        EventSystem.Connect(Game.GameSession, "AllCharactersLoaded", OnAllCharactersLoaded);
    }

    private void OnAllCharactersLoaded(EventData data)
    {
        LoadFile(out CharacterNamesFile, SaveFileLocation, CharacterNamesFileName);
        LoadNames();

        // Forces every character's name colour to be fully opaque; a loaded colour with alpha 0.5
        // becomes alpha 1.
        foreach (var character in Settings.CharacterList)
        {
            var color = character.NameColor;
            if(color.a != 1)
            {
                color.a = 1;
                character.NameColor = color;
            }
        }
    }

    #endregion

    #region Methods

    private void DeleteIncompatibleFiles()
    {
        PlayerPrefs.DeleteKey("ResetNumber");

        // This assignment is replaced in Start by LoadFile, which also creates the file if it is
        // missing.
        SettingsFile = SaveableFile.Open<SettingsInfo>(SaveFileLocation, SettingsFileName);

        if (SaveFileList.Count > 0)
        {
            bool showReset = false;
            // Iterates over a copy because DeleteSaveGame removes entries from SaveFileList;
            // removing from a dictionary while enumerating it would throw
            // InvalidOperationException.
            var files = new List<SaveableFile<SaveFileInfo>>(SaveFileList.Values);
            foreach (var s in files)
            {
                // Only the version is read from each file, so a save with an unsupported major
                // version is deleted without its full contents being parsed.
                if (!VersionManager.IsVersionSupported(GetFileVersion(s.FullPath).MajorVersion))
                {
                    DeleteSaveGame(s.FileName);
                    showReset = true;
                }
            }

            //only show reset if a save was deleted
            if (showReset)
                EventRoutine.Create(Game.GameSession, "ResetState", () => GameGlobals.SpawnOkConfirmation("Older save files were incompatable and have been cleared."));

        }
    }

    private void OnLoadSettings(EventData obj)
    {
        LoadSettings();
    }

    /// <summary>
    /// Opens the file, and if it does not exist, writes a default-constructed T so that later Load
    /// calls always find a file. Files default to the ".data" extension.
    /// </summary>
    private void LoadFile<T>(out SaveableFile<T> saveableFile, string fileLocation, string fileName, string fileExtension = ".data") where T : new()
    {
        saveableFile = SaveableFile.Open<T>(fileLocation, fileName, fileExtension);
        if (!saveableFile.Exists)
            saveableFile.SaveFromData(new T());
    }

    /// <summary>
    /// Unlike the static SaveSettings, this also dispatches "SettingsSaved".
    /// </summary>
    public void SaveSettingsInstance()
    {
        SaveSettings();
        EventSystem.DispatchEvent(Game.GameSession, "SettingsSaved");
    }


    /// <summary>
    /// Writes the settings without dispatching any event.
    /// </summary>
    public static void SaveSettings() => Instance.SettingsFile.Save();

    /// <summary>
    /// Checks only the in-memory list, not the disk.
    /// </summary>
    public static bool SaveExists(string fileName) => Instance.SaveFileList.ContainsKey(fileName);

    public void LoadSettingsInstance()
    {
        LoadSettings();
    }

    public void SaveNamesInstance()
    {
        SaveNames();
    }

    public static void SaveNames()
    {
        // Null until "AllCharactersLoaded" has fired, so calls before that return silently.
        if (Instance.CharacterNamesFile == null)
            return;

        Instance.CharacterNamesFile.Save();
        EventSystem.DispatchEvent(Game.GameSession, "NamesSaved");
    }

    public static void LoadNames()
    {
        if (Instance.CharacterNamesFile == null)
            return;

        Instance.CharacterNamesFile.Load(false);
        EventSystem.DispatchEvent(Game.GameSession, "NamesLoaded");
    }

    public void LoadNamesInstance()
    {
        LoadNames();
    }

    public static void LoadSettings()
    {
        // Null before Start runs, in which case nothing is loaded and no event fires.
        if (Instance.SettingsFile == null)
            return;

        Instance.SettingsFile.Load(false);

        EventSystem.DispatchEvent(Game.GameSession, "SettingsLoaded");
    }

    public static void SaveGame(string fileName)
    {
        // Saves with no thumbnail, not as an autosave, and with no callback.
        SaveGame(fileName, null);
    }

    /// <summary>
    /// A new name saves at once; an existing one asks first. Declining destroys the thumbnail and
    /// reports false; accepting deletes the old save before writing the new one.
    /// </summary>
    public static void SaveGame(string fileName, Texture2D thumbnail, bool isAutosave = false, Action<bool> onSaveResult = null)
    {
        if (!Instance.SaveFileList.TryGetValue(fileName, out var file))
        {
            NewSaveGameInternal(fileName, thumbnail, isAutosave);
            onSaveResult?.Invoke(true);
        }
        else
        {
            void onYes()
            {
                DeleteSaveGame(fileName);
                NewSaveGameInternal(fileName, thumbnail, isAutosave);
                onSaveResult?.Invoke(true);
            }
            void onNo()
            {
                UnityEngine.Object.Destroy(thumbnail);
                onSaveResult?.Invoke(false);
            }

            // The overwrite path finishes only after the player answers. SaveGame has already
            // returned by then, so callers must use onSaveResult rather than assume the save
            // exists. Either path destroys the thumbnail, so the caller gives up ownership of it.
            GameGlobals.SpawnYesNoConfirmation("Are you sure you want to overwrite this save?", onYes, onNo);
        }
    }

    public static bool TryGetSaveGame(string fileName, out SaveableFile<SaveFileInfo> file) => Instance.SaveFileList.TryGetValue(fileName, out file);

    /// <summary>
    /// Returns false if newName is already taken or fileName is unknown. Renaming "A" to "A"
    /// therefore returns false, because the new name already exists.
    /// </summary>
    public static bool RenameSaveGame(string fileName, string newName)
    {
        if (Instance.SaveFileList.TryGetValue(newName, out _))
            return false;

        if (!Instance.SaveFileList.TryGetValue(fileName, out var oldFile))
            return false;

        // The entry is removed and then added again under the new key, so the dictionary key keeps
        // matching the file's name.
        Instance.SaveFileList.Remove(fileName);
        oldFile.RenameFile(newName);
        Instance.SaveFileList.Add(newName, oldFile);

        return true;
    }

    private static void NewSaveGameInternal(string fileName, Texture2D thumbnail, bool autoSave = false)
    {
        // The constructor stamps the latest version and copies the current character list.
        var saveData = new SaveFileInfo();
        saveData.IsAutosave = autoSave;

        if (thumbnail)
        {
            // The thumbnail is stored inside the JSON as a base64 PNG, with its width and height
            // saved beside it so it can be rebuilt later.
            saveData.Base64Thumbnail = Convert.ToBase64String(thumbnail.EncodeToPNG());

            saveData.TextureDimensions.x = thumbnail.width;
            saveData.TextureDimensions.y = thumbnail.height;
            // The texture is destroyed once encoded, so the caller's reference is no longer
            // usable.
            UnityEngine.Object.Destroy(thumbnail);
        }
        else
        {
            // Without a thumbnail, the dimensions are 0 by 0 rather than the 53 by 30 field
            // default.
            saveData.TextureDimensions = new Vector2Int();
        }

        // Building the file with its data writes it; only then is it listed, and Add throws if the
        // name is still present.
        var saveFile = new SaveableFile<SaveFileInfo>(saveData, Instance.SaveFileLocation + "/" + SaveFileFolder, fileName, SaveFileExtension, saveImmediately: true);
        Instance.SaveFileList.Add(fileName, saveFile);
    }

    public static void DeleteSaveGame(string fileName)
    {
        if (TryGetSaveGame(fileName, out var saveFile))
        {
            // Unknown names do nothing. Known ones leave the list before the file is deleted.
            Instance.SaveFileList.Remove(saveFile.FileName);
            saveFile.Delete();
        }
    }

    public static string GetSettingsJson() => Instance.SettingsFile.ToJson();

    /// <summary>
    /// Serializing a fresh SaveFileInfo runs its OnBeforeSerialize, so the JSON reflects the
    /// current game state rather than an empty save.
    /// </summary>
    public static string GetSaveJson() => JsonUtility.ToJson(new SaveFileInfo());

    public static void LoadGame(string fileName)
    {
        Debug.Log("Loading Save: " + fileName);

        // An unknown name returns without any event. A failed Load also returns, leaving the pause
        // state untouched.
        if (!Instance.SaveFileList.TryGetValue(fileName, out var saveFile))
            return;

        //Load save json
        if (saveFile.Load(false))
        {
            // Applies version handling and the saved character data before any load event fires.
            saveFile.SaveData.DeserializeFile();
            LoadingGame = true;
            // The game stays paused with time stopped until the "NewSceneLoaded" routine below
            // undoes it.
            Game.Paused = true;

            Time.timeScale = 0;

            //preload save data so that we have it before scene transition
            EventSystem.DispatchEvent(Game.GameSession, "PreGameLoaded");

            //cull any event routines that should be killed when the game is loaded
            EventSystem.DispatchEvent(Game.GameSession, "CullEventRoutines");

            //wait for scene to load
            EventRoutine.Create(Game.GameSession, "NewSceneLoaded", () =>
            {
                LoadingGame = false;
                Game.Paused = false;
                Time.timeScale = 1;
                // Restores pause and time scale first, then hands listeners the same SaveFileInfo
                // the earlier events used.
                EventSystem.DispatchEvent(Game.GameSession, "PostGameLoaded", new EventData<SaveFileInfo>(saveFile.SaveData));
            });

            EventSystem.DispatchEvent(Game.GameSession, "GameLoaded", new EventData<SaveFileInfo>(saveFile.SaveData));
        }
    }

    public void LoadGameInstance(string fileName)
    {
        LoadGame(fileName);
    }

    public void AutosaveInstance()
    {
        Autosave();
    }

    public static void Autosave()
    {
        // The old autosave is removed first so that SaveGame sees a new name and does not ask to
        // overwrite. The new save is written at the end of the frame by the coroutine.
        DeleteSaveGame("Autosave");
        Instance.StartCoroutine(SaveWithThumbnail("Autosave", true));
    }

    #endregion

    #region Utilities 

    private static void SaveGameWithThumbnail(string fileName, bool isAutosave = false)
    {
        Instance.StartCoroutine(SaveWithThumbnail(fileName, isAutosave));
    }

    private static IEnumerator SaveWithThumbnail(string fileName, bool isAutosave = false)
    {
        // Waits until the frame has finished rendering before the camera is rendered again and its
        // pixels are read.
        yield return new WaitForEndOfFrame();

        var thumbnail = GenerateThumbnail();

        SaveGame(fileName, thumbnail, isAutosave, null);
    }


    /// <summary>
    /// Renders the main camera into ThumbnailTexture over its full viewport, applies the outline
    /// post-process when one is present, and copies the pixels into a new Texture2D. It then
    /// restores the camera's target and rect. The caller owns the returned texture.
    /// </summary>
    public static Texture2D GenerateThumbnail()
    {
        var camera = Camera.main;

        var previousCamTarget = camera.targetTexture;
        var postProcess = camera.GetComponent<OutlinePostProcess>();
        var renderTexture = Instance.ThumbnailTexture;
        var thumbnail = new Texture2D(renderTexture.width, renderTexture.height);

        var previousAspect = camera.aspect;

        var previousRect = camera.rect;
        // A full viewport fills the whole render texture whatever rect the camera normally uses.
        camera.rect = new Rect(0, 0, 1, 1);

        camera.targetTexture = renderTexture;

        camera.Render();

        if (postProcess)
        {
            // Copies into a temporary texture so the post-process reads from one texture and
            // writes into another, never reading and writing the same one.
            RenderTexture temp = RenderTexture.GetTemporary(thumbnail.width, thumbnail.height);
            Graphics.Blit(renderTexture, temp);
            postProcess.OnRenderImage(temp, renderTexture);
            RenderTexture.ReleaseTemporary(temp);
        }

        // ReadPixels copies from RenderTexture.active, so the thumbnail texture must be active
        // before the read.
        RenderTexture.active = renderTexture;
        thumbnail.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        thumbnail.Apply();

        Camera.main.targetTexture = previousCamTarget;

        renderTexture.DiscardContents(true, true);

        camera.rect = previousRect;

        return thumbnail;
    }

    public static FileVersion GetFileVersion(string path)
    {
        // The struct has only a Version field, so the rest of the saved data is ignored.
        LoadDataFromFile(path, out FileVersionInfo info);
        return info.Version;
    }

    #endregion
    #region Private Data

    /// <summary>
    /// Filled in Awake; every file path is built from it.
    /// </summary>
    private string SaveFileLocation = "";

    #endregion
    [Serializable]
    private struct FileVersionInfo
    {
        public FileVersion Version;

        public FileVersionInfo(FileVersion version)
        {
            Version = version;
        }
    }

    /// <summary>
    /// Saves every ScriptableObject in the global settings list. On load, each pair is resolved
    /// from Resources instead of ObjectList, so a pair named "Audio" loads
    /// "ScriptableObjects/Settings/Audio".
    /// </summary>
    [Serializable]
    public class SettingsInfo : ObjectSerializer<ScriptableObject>
    {
        public List<ScriptableObject> SettingsList => Settings.Instance.SettingsList;

        public const int LatestMajorVersion = 2;

        public bool IsLatestMajorVersion => MajorVersion == LatestMajorVersion;

        public int MajorVersion = LatestMajorVersion;

        public SettingsInfo()
        {
            // ObjectList and Settings.Instance.SettingsList are the same list object, so changes
            // to either show in both.
            ObjectList = SettingsList;
        }

        public override ScriptableObject GetObjectForData(NameObjectPair dataPair)
        {
            return Resources.Load<ScriptableObject>("ScriptableObjects/Settings/" + dataPair.Name);
        }
    }

    /// <summary>
    /// Saves only each character's names and name colour, along with the location labels, under its
    /// own version number.
    /// </summary>
    [Serializable]
    public class CharacterNamesInfo : ObjectSerializer<CharacterSettings>, IVersionable
    {
        public const int LatestMajorVersion = 1;

        public const int LatestMinorVersion = 0;

        public FileVersion FileVersion => Version;

        public bool IsLatestVersion => Version.MajorVersion == LatestMajorVersion;

        public bool IsSupportedVersion => VersionManager.IsVersionSupported(Version.MajorVersion);

        public List<CustomName> LocationNames;

        public CharacterNamesInfo()
        {
            Version = new FileVersion(LatestMajorVersion, LatestMinorVersion);
            LocationNames = GameGlobals.Instance.Labels;

            // A copy, so characters added to Settings.CharacterList later are not included in this
            // file.
            ObjectList = new List<CharacterSettings>(Settings.CharacterList);
        }

        public override string SerializeObject(CharacterSettings obj)
        {
            return JsonUtility.ToJson(new NameInfo(obj), PrettyPrint);
        }

        public override void DeserializeObject(string data, CharacterSettings objToOverwrite)
        {
            JsonUtility.FromJson<NameInfo>(data).LoadNames(objToOverwrite);
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            // Refreshed after the base pass so that the written file holds the labels as they are
            // now.
            LocationNames = GameGlobals.Instance.Labels;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // The loaded names go into the label objects CustomTags holds, matched by tag.
            foreach (CustomName label in GameGlobals.Instance.Labels)
            {
                // A label with no entry of the same TagName keeps its current name. So does one
                // whose entry has a null ActualName.
                label.ActualName = LocationNames.Find(loaded => loaded.TagName == label.TagName)?.ActualName ?? label.ActualName;
            }
        }

        [Serializable]
        private struct NameInfo
        {
            public string FirstName, LastName, Nickname;

            public Color Color;

            public NameInfo(CharacterSettings character)
            {
                FirstName = character.FirstName.Name;
                LastName = character.LastName.Name;
                Nickname = character.Nickname.Name;
                Color = character.NameColor;
            }

            public void LoadNames(CharacterSettings character)
            {
                // A null character is skipped by the null-conditional call.
                character?.LoadNames(FirstName, LastName, Nickname, Color);
            }
        }
    }

    /// <summary>
    /// Structure for serializing all relevant save information.
    /// </summary>
    /// <remarks>
    /// Not all game data is contained in the save file, for example settings.
    /// Only includes what should be saved per save game file.
    /// </remarks>
    [Serializable]
    public class SaveFileInfo : ObjectSerializer<CharacterSettings>, IVersionable
    {
        /// <summary>
        /// A file written with these values reports 6.1. Whether an older file can still be read
        /// depends on VersionManager.IsVersionSupported.
        /// </summary>
        public const int LatestMajorVersion = 6;
        public const int LatestMinorVersion = 1;

        public const string GlobalVariablesName = "GlobalVariables";


        public FileVersion FileVersion => Version;

        public bool IsLatestVersion => Version.MajorVersion == LatestMajorVersion;

        public bool IsSupportedVersion => VersionManager.IsVersionSupported(Version.MajorVersion);

        public float GameVersion;
        /// <summary>
        /// Each string is one manager singleton serialized to JSON at save time.
        /// </summary>
        public string WaybackMachineJSON, PoseManagerJSON, CommandHandlerJSON, MusicControllerJSON, WorldManagerJSON;
        public RoomInfo RoomInfoData;
        public List<SerializationPair> FadeControllers, SavedAnimationTriggers, CharacterNodes;
        public InventoryManager.InventoryStorage PlayerInventories;
        public bool IsAutosave;
        public string Base64Thumbnail;
        /// <summary>
        /// Default thumbnail size. NewSaveGameInternal always overwrites it, either with the real
        /// size or with 0 by 0.
        /// </summary>
        public Vector2Int TextureDimensions = new Vector2Int(53, 30);

        public SaveFileInfo()
        {
            Version = new FileVersion(LatestMajorVersion, LatestMinorVersion);
            ObjectList = new List<CharacterSettings>(Settings.CharacterList);
        }

        public override void OnBeforeSerialize()
        {
            // The base pass runs first so ObjectData holds each character's JSON before the game
            // state is gathered.
            base.OnBeforeSerialize();

            GameVersion = GameGlobals.CurrentVersion;

            MusicControllerJSON = JsonUtility.ToJson(MusicController.Instance, PrettyPrint);
            WaybackMachineJSON = JsonUtility.ToJson(WaybackMachine.Instance, PrettyPrint);
            PoseManagerJSON = JsonUtility.ToJson(PoseManager.Instance, PrettyPrint);
            CommandHandlerJSON = JsonUtility.ToJson(CommandHandler.Instance, PrettyPrint);
            WorldManagerJSON = JsonUtility.ToJson(WorldManager.Instance, PrettyPrint);

            // Each list holds the serialized data of every live instance of that behaviour type.
            FadeControllers = SerializedBehaviour<FadeController>.GetSerializedObjects();
            SavedAnimationTriggers = SerializedBehaviour<SaveAnimationTrigger>.GetSerializedObjects();
            CharacterNodes = SerializedBehaviour<CharacterNode>.GetSerializedObjects();
            PlayerInventories = new InventoryManager.InventoryStorage(InventoryManager.Instance.Inventories);

            var characterSpeaking = DialogueManager.CharacterSpeaking;

            string initials = "";

            // Initials stay empty when no character is speaking.
            if (characterSpeaking)
                initials = characterSpeaking.YarnInitials;

            // WasNotFinalPage compares the shown page with the page count: page 2 of 3 gives true,
            // page 3 of 3 gives false. The dialogue is saved only while it is running; otherwise
            // it is null.
            RoomInfoData = new RoomInfo
            (
                RoomLoader.CurrentRoom ? RoomLoader.CurrentRoom.Name : null,
                DialogueManager.Instance.IsDialogueRunning ? DialogueManager.Instance.Dialogue.Save() : null,
                DialogueManager.Instance.Dialogue.visitedNodeCount,
                TextBoxProController.Instance.TextComp.pageToDisplay,
                TextBoxProController.Instance.TextComp.pageToDisplay < TextBoxProController.Instance.TextComp.textInfo.pageCount,
                initials,
                TextBoxProController.Instance.TextComp.text,
                TextBoxProController.Instance.IsRunning,
                DialogueManager.LastNodeType,
                DialogueManager.Instance.DialogueQueue
            );

            //We're viewing the history, so save the page shown there
            if (WaybackMachine.Instance.IsInHistory)
            {
                // While history is shown, the saved line, page and speaker come from the last
                // history entry. If that entry has no character, the speaker initials are null.
                RoomInfoData.LastLine = WaybackMachine.Instance.PageList.Back().Text;
                RoomInfoData.CurrentPageNumber = WaybackMachine.Instance.FinalCurrentPage;
                var character = WaybackMachine.Instance.PageList.Back().Character;

                if (character)
                    RoomInfoData.CharacterSpeakingInitials = character.YarnInitials;
                else
                    RoomInfoData.CharacterSpeakingInitials = null;
            }
        }

        /// <summary>
        /// Left empty so that Unity's own deserialization does not apply character data. That
        /// happens only when DeserializeFile is called.
        /// </summary>
        public override void OnAfterDeserialize()
        {
        }

        public void DeserializeFile()
        {
            // Version handling must run before the base pass, which then writes each character's
            // saved data over the matching live character.
            VersionManager.DeserializeSaveFile(this);
            base.OnAfterDeserialize();
        }

        public override string SerializeObject(CharacterSettings obj)
        {
            // Characters are written through CharacterSettingsInfo rather than serialized
            // directly.
            return JsonUtility.ToJson(new CharacterSettings.CharacterSettingsInfo(obj), PrettyPrint);
        }

        public override void DeserializeObject(string data, CharacterSettings objToOverwrite)
        {
            JsonUtility.FromJson<CharacterSettings.CharacterSettingsInfo>(data).LoadSaveData(objToOverwrite);
        }

        [Serializable]
        public struct RoomInfo
        {
            public string CurrentRoomName, SerializedDialogue, CharacterSpeakingInitials, LastLine;
            public StringIntDict VisitedNodes;
            public int CurrentPageNumber;
            public bool WasNotFinalPage, WasPageRunning;
            public DialogueManager.NodeType LastNodeType;
            public List<string> DialogueQueue;

            public RoomInfo(string currentRoomName, string serializedDialogue, Dictionary<string, int> visitedNodes, int currentPageNumber, bool wasNotFinalPage, string characterSpeakingInitials, string lastLine, bool wasPageRunning, DialogueManager.NodeType lastNodeType, List<string> dialogueQueue)
            {
                CurrentRoomName = currentRoomName;
                SerializedDialogue = serializedDialogue;
                // The dictionary is wrapped because JsonUtility does not serialize Dictionary
                // fields.
                VisitedNodes = new StringIntDict(visitedNodes);
                CurrentPageNumber = currentPageNumber;
                WasNotFinalPage = wasNotFinalPage;
                CharacterSpeakingInitials = characterSpeakingInitials;
                LastLine = lastLine;
                WasPageRunning = wasPageRunning;
                LastNodeType = lastNodeType;
                DialogueQueue = dialogueQueue;
            }
        }
    }
}
