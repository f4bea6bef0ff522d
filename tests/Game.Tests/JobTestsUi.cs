/*
 * Exercises the UI, settings, audio and save components through the statically imported TestScene
 * helpers, with Host standing in for frames, elapsed time, key presses, clicks, drags and typing.
 * Each test builds a small scene, acts on it, then asserts on component state and on the names of
 * events it recorded. Record and the inline Connect handlers append to the shared events list, so
 * comparing that list with an array checks both the order and the count of dispatches. xUnit makes
 * a new instance of the class for every test, so the list starts empty each time. Most assertions
 * come only after Host.Frame or Host.RunFor, because the components react on later frames or over
 * time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

/// <summary>The UI, settings and save jobs, each started as the game starts it.</summary>
public class JobTestsUi
{
    /// <summary>
    /// Handlers append here in the order they fire, and the tests assert on it as a whole, so one
    /// extra or missing dispatch fails them.
    /// </summary>
    readonly List<string> events = new List<string>();

    /// <summary>
    /// Adds one handler per name that ignores the event data and appends the name. If a name is
    /// passed twice, each dispatch of it is recorded twice.
    /// </summary>
    void Record(GameObject target, params string[] names)
    {
        foreach (string name in names)
        {
            // The lambda captures the foreach variable, which C# scopes to each iteration, so
            // every handler records its own name.
            target.Connect(name, d => events.Add(name));
        }
    }

    [Fact]
    public void J15_InitialYarnNodesRunWhenTheTextsHaveLoaded()
    {
        // The JSON lists one Yarn script under the tag Intro with the asset GUID yarn-intro. The
        // next line registers a TextAsset under that GUID so the lookup finds it.
        GameGlobals globals = Begin(null, "{\"YarnScripts\": {\"SerializedAssets\": [{\"AssetTag\": \"Intro\", \"AssetRef\": {\"m_AssetGUID\": \"yarn-intro\"}}]}}");
        Assets.Register("yarn-intro", new TextAsset(Node("Intro", "<<set $Began to true>>")) { name = "Intro" });
        globals.InitialYarnNodes.Add("Intro");
        // $Began is read at the moment AllTextsInitialized fires. "initialized True" therefore
        // shows that the Intro node had already run by then.
        Game.GameSession.Connect("AllTextsInitialized", _ => events.Add("initialized " + Var("$Began").AsBool));

        Dialogue();

        Assert.Equal(new[] { "initialized True" }, events);
    }

    [Fact]
    public void J15_RemoteVersionIsTheGameVersionOfTheHostsRemoteSettings()
    {
        Begin();
        // The settings file is written after Begin and before RemoteVersion is first read.
        Host.RemoteSettingsFile = Path.GetTempFileName();
        // game_version sits on the second line behind an unrelated key. The expected 2.5 shows the
        // value is found by its key, not by its position.
        File.WriteAllText(Host.RemoteSettingsFile, "other=1\ngame_version=2.5\n");

        Assert.Equal(2.5f, GameGlobals.RemoteVersion);
    }

    [Fact]
    public void J15_AllTextsInitializedFollowsTheOtherAllTextsLoadedHandlers()
    {
        Begin();
        // These two handlers are connected in the order loaded, then initialized. The expected
        // list shows AllTextsInitialized is sent only after the AllTextsLoaded handlers have run.
        Game.GameSession.Connect("AllTextsLoaded", _ => events.Add("loaded"));
        Game.GameSession.Connect("AllTextsInitialized", _ => events.Add("initialized"));

        Dialogue();

        Assert.Equal(new[] { "loaded", "initialized" }, events);
    }

    /// <summary>The pause manager and a layer that closes on "SetInactive" (open).</summary>
    static (GameObject background, Canvas canvas, GameObject menu) PauseMenu()
    {
        // The background starts inactive and carries a Canvas. This lets J17 see the pause manager
        // switch it on and give it the layer's sorting order.
        var background = new GameObject("Blocking");
        var canvas = background.AddComponent<Canvas>();
        background.SetActive(false);
        // The manager gets the blocking background before the menu layer exists, so the layer can
        // already switch it on while it is being set up.
        Make<PauseMenuManager>(p => p.BlockingBackground = background);
        // The menu hides its own object when it receives SetInactive. Its UILayerObject with
        // BlockingLayer 12 is what pauses the game, and 12 is the value canvas.sortingOrder is
        // checked against.
        var menu = On<SetObjectActiveOnEvent>("SetInactive", s =>
        {
            s.TargetObj = s.gameObject;
            s.State = SetObjectActiveOnEvent.ActiveState.Inactive;
            s.gameObject.AddComponent<UILayerObject>().BlockingLayer = 12;
        }).gameObject;
        return (background, canvas, menu);
    }

    [Fact]
    public void J17_AnOpenLayerPausesTheGameAndEscapeClosesIt()
    {
        Begin();
        // EscapePressedFollowup is recorded to tell whether a key press was used up by an open
        // layer or passed on.
        Record(Game.GameSession, "EscapePressedFollowup");
        var (background, canvas, menu) = PauseMenu();

        // The layer counts as open as soon as it is created, so the game is already paused with a
        // time scale of 0.
        Assert.True(Game.Paused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(background.activeSelf);
        Assert.Equal(12, canvas.sortingOrder);
        // With the layer open, Escape closes it and unpauses the game. The empty events list at
        // the next checks shows the press was not also passed on as EscapePressedFollowup.
        Host.PressKey(KeyCode.Escape);
        Host.Frame();
        Assert.False(menu.activeSelf);
        Assert.False(Game.Paused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(background.activeSelf);
        Assert.Empty(events);
        // One frame passes with no key down before the second press. With no layer open, that
        // press produces exactly one EscapePressedFollowup.
        Host.Frame();
        Host.PressKey(KeyCode.Escape);
        Host.Frame();

        Assert.Equal(new[] { "EscapePressedFollowup" }, events);
    }

    [Fact]
    public void J17_DuringAFadeEscapeClosesTheOpenLayerButOpensNoPauseMenu()
    {
        Begin();
        Record(Game.GameSession, "EscapePressedFollowup");
        GameObject menu = PauseMenu().menu;
        // FadeOut starts a fade. Until FadeInDone arrives, Escape may still close layers but sends
        // no follow-up.
        Game.GameSession.DispatchEvent("FadeOut");

        Host.PressKey(KeyCode.Escape);
        Host.Frame();
        Assert.False(menu.activeSelf);
        Host.Frame();
        // This press comes after the layer has closed and while the fade is still running. The
        // empty list shows nothing is passed on during a fade.
        Host.PressKey(KeyCode.Escape);
        Host.Frame();
        Assert.Empty(events);
        // FadeInDone ends the fade, so the next Escape is passed on as usual.
        Game.GameSession.DispatchEvent("FadeInDone");
        Host.Frame();
        Host.PressKey(KeyCode.Escape);
        Host.Frame();

        Assert.Equal(new[] { "EscapePressedFollowup" }, events);
    }

    [Fact]
    public void J18_DialogueShowsTheUIRootAndFadesTheHudOutUntilItCloses()
    {
        Begin(RoomScene, "{}", "Hall");
        Dialogue(Node("Start", "Hello"));
        RoomManager.LoadRoom("Hall");
        // One second lets the Hall room finish loading before the UI pieces are built.
        Host.RunFor(1f);
        var root = new GameObject("DialogueUI");
        // The dialogue root starts inactive, so switching it on can be observed when dialogue
        // begins.
        root.SetActive(false);
        Make<UIVisibilityController>(u => u.UIToggleObj = root);
        var hud = new GameObject("Hud").AddComponent<CanvasGroup>();
        var raycaster = hud.gameObject.AddComponent<GraphicRaycaster>();
        // The fade controller gets the HUD group, its raycaster and a separate toggled object.
        Make<GameCanvasFadeController>(g => { g.FadeGroup = hud; g.Raycaster = raycaster; g.ToggledUI = new GameObject("Map"); });
        Host.Frame();
        // Before any dialogue the HUD is fully visible.
        Assert.Equal(1f, hud.alpha);

        Manager.StartDialogue("Start");
        // Two seconds into the dialogue, the 0.4–0.6 range accepts only a HUD fade that is still
        // in progress. Input to the HUD is already off for the whole fade.
        Host.RunFor(2f);
        Assert.True(root.activeSelf);
        Assert.InRange(hud.alpha, 0.4f, 0.6f);
        Assert.False(hud.interactable || hud.blocksRaycasts || raycaster.enabled);
        // After 2.1 more seconds the fade has finished and the HUD object is deactivated.
        Host.RunFor(2.1f);
        Assert.False(hud.gameObject.activeSelf);
        // Space moves past the node's only line, "Hello", which ends the dialogue. The 4.1 seconds
        // that follow cover the UI turning off and the HUD fading back to full alpha.
        Host.PressKey(KeyCode.Space);
        Host.RunFor(4.1f);

        Assert.False(UIVisibilityController.IsUIOn);
        Assert.True(hud.gameObject.activeSelf && hud.interactable && raycaster.enabled);
        Assert.Equal(1f, hud.alpha);
    }

    [Fact]
    public void J19_SetTimeChangesTheSkyTheTimeTextAndCallsTheTimeEvent()
    {
        GameGlobals globals = Begin();
        // The sprites are told apart only by name, which is what the sky assertions compare.
        globals.MorningSky = Sprite("morning");
        globals.NightSky = Sprite("night");
        Dialogue();
        var room = Make<RoomSky>();
        var display = Make<PlayerBitsDisplay>(p =>
        {
            p.TimeText = new GameObject("Time").AddComponent<TextMeshProUGUI>();
            // The {0} placeholders are what the display fills with the time name and the bits
            // count.
            p.TimeText.text = "It is {0}";
            p.BitsText = new GameObject("Bits").AddComponent<TextMeshProUGUI>();
            p.BitsText.text = "{0} bits";
        });
        int nights = 0;
        // Counts OnNight calls. The expected 1 shows one time change raises the night event once.
        Make<CallUnityEventsOnTimeChange>(c => c.OnNight.AddListener(() => nights++));
        SpriteRenderer sky = room.GetComponentInChildren<SpriteRenderer>();
        Assert.Equal("morning", sky.sprite.name);

        // setTime goes through the Yarn command path. $Bits is set directly, and both texts are
        // read after one frame.
        Command("setTime night");
        VariableStorage.SetVariable("$Bits", new Yarn.Value(12));
        Host.Frame();

        Assert.Equal("night", sky.sprite.name);
        // The night sky is also expected at local z 100 as part of the same change.
        Assert.Equal(100f, sky.transform.localPosition.z);
        Assert.Equal("It is Night", display.TimeText.text);
        Assert.Equal("12 bits", display.BitsText.text);
        Assert.Equal(1, nights);
    }

    [Fact]
    public void J24_AResolutionChangeSwitchesTheOutlineShaderKeyword()
    {
        Begin();
        // The event carries the old resolution (1920×1080) and the new one (1280×720). Only the
        // keyword for the new one is expected to be on.
        Game.GameSession.DispatchEvent("ResolutionChanged", new ResolutionEventData(new Vector2Int(1920, 1080), new Vector2Int(1280, 720)));
        Assert.True(Shader.IsKeywordEnabled("RES_1280x720"));
        Assert.False(Shader.IsKeywordEnabled("RES_1920x1080"));

        // Setting the cap alone, with no resolution event, switches the keyword. Here the 800×450
        // cap is below the active 1280×720, so the cap wins.
        GraphicsSettings.Instance.MaximumOutlineRes = GraphicsSettings.PostProcessQuality.RES_800x450;

        Assert.True(Shader.IsKeywordEnabled("RES_800x450"));
        Assert.False(Shader.IsKeywordEnabled("RES_1280x720"));
        Assert.Equal(new Vector2Int(800, 450), GraphicsSettings.GetBestOutlineResolution());
    }

    [Fact]
    public void J24_ACapEqualToTheActiveQualityHoldsOnTheNextResolutionChange()
    {
        Begin();
        Game.GameSession.DispatchEvent("ResolutionChanged", new ResolutionEventData(new Vector2Int(1920, 1080), new Vector2Int(1280, 720)));
        // The cap is set equal to the quality already active.
        GraphicsSettings.Instance.MaximumOutlineRes = GraphicsSettings.PostProcessQuality.RES_1280x720;

        // The screen grows to 1920×1080, yet the keyword stays at the 1280×720 cap.
        Game.GameSession.DispatchEvent("ResolutionChanged", new ResolutionEventData(new Vector2Int(1280, 720), new Vector2Int(1920, 1080)));

        Assert.True(Shader.IsKeywordEnabled("RES_1280x720"));
        Assert.False(Shader.IsKeywordEnabled("RES_1920x1080"));
    }

    [Fact]
    public void J26_PlayMusicCrossFadesFromTheOldCueToTheNew()
    {
        Begin();
        var music = Make<MusicController>();
        MusicCue[] cues = new[] { "Calm", "Storm" }.Select(n =>
        {
            var cue = ScriptableObject.CreateInstance<MusicCue>();
            cue.name = n;
            // 44100 samples at 44100 Hz, one channel, is a one-second clip.
            cue.MusicData.Music = AudioClip.Create(n, 44100, 1, 44100, false);
            return cue;
        }).ToArray();
        var player = On<PlayMusicOnEvent>("Play", p => p.Music = cues[0]);

        player.gameObject.DispatchEvent("Play");
        // Half a second after Play, the volume has to lie between 0.1 and 0.4, so the first cue is
        // fading in rather than starting at full volume.
        Host.RunFor(0.5f);
        // The sources are fetched once here. Both must already exist after the first cue, and the
        // later checks index into this same array.
        AudioSource[] sources = music.GetComponents<AudioSource>();
        Assert.Equal("Calm", sources[0].clip.name);
        Assert.InRange(sources[0].volume, 0.1f, 0.4f);
        Host.RunFor(0.6f);
        player.Music = cues[1];
        // The second cue is started by calling Play directly rather than through the event.
        player.Play();
        Host.RunFor(0.5f);
        // Midway through the swap both sources play, which is the cross-fade.
        Assert.True(sources[0].isPlaying && sources[1].isPlaying);
        Host.RunFor(0.6f);

        // After about 1.1 s the old source still holds Calm but has stopped, and the new one plays
        // Storm at volume 0.5.
        Assert.Equal(new[] { "Calm", "Storm" }, sources.Select(a => a.clip.name));
        Assert.Equal(new[] { false, true }, sources.Select(a => a.isPlaying));
        Assert.Equal(0.5f, sources[1].volume);
        Assert.Same(cues[1], MusicController.CurrentCue);
        // JsonUtility writes the controller's serialized fields. LastCueName shows the new cue is
        // stored in the state that gets serialized.
        Assert.Contains("\"LastCueName\":\"Storm\"", JsonUtility.ToJson(music));
    }

    [Fact]
    public void J27_TheSpeakersVoicePlaysATalkBlipPerEvent()
    {
        Begin();
        var voice = ScriptableObject.CreateInstance<CharacterVoice>();
        // 4410 samples at 44100 Hz gives a blip 0.1 s long.
        voice.TalkSound = AudioClip.Create("squeak", 4410, 1, 44100, false);
        voice.Volume = 0.5f;
        voice.Pitch = 1.5f;
        voice.PitchVariation = 0;
        // The expected blip volume 0.4 is the voice volume 0.5 times the SFX volume 0.8. A
        // PitchVariation of 0 leaves the pitch at exactly 1.5.
        AudioSettings.Instance.SFXVolume = 0.8f;
        var speaker = On<PlaySoundOnEvent>("CharacterPlaced", p => p.gameObject.AddComponent<UpdateSpeakingSound>());
        var character = ScriptableObject.CreateInstance<CharacterSettings>();
        character.Voice = voice;

        // CharacterSpeakingInfo tells the speaking-sound component whose voice to use.
        Game.GameSession.DispatchEvent("CharacterSpeakingInfo", new EventData<CharacterSettings>(character));
        speaker.gameObject.DispatchEvent("CharacterPlaced");
        // Single requires exactly one AudioSource in the scene, the blip itself.
        AudioSource blip = Object.FindObjectsOfType<AudioSource>().Single();
        Assert.Equal(("squeak", 0.4f, 1.5f, true), (blip.clip.name, blip.volume, blip.pitch, blip.isPlaying));
        // 0.15 s is longer than the 0.1 s clip, and by then the blip's AudioSource is gone.
        Host.RunFor(0.15f);
        Assert.Empty(Object.FindObjectsOfType<AudioSource>());
        // With character voices switched off, a new CharacterPlaced event creates no source at
        // all.
        Game.GameSession.DispatchEvent("SetCharacterVoicesActive", new BoolEvent(false));
        speaker.gameObject.DispatchEvent("CharacterPlaced");

        Assert.Empty(Object.FindObjectsOfType<AudioSource>());
    }

    [Fact]
    public void J29_ThePickerListsTheThemesAndAPickSetsTheTheme()
    {
        Begin();
        ColorSettings settings = ColorSettings.Instance;
        settings.Themes.Add(new ColorSettings.ColorTheme { Name = "Dark" });
        settings.Themes.Add(new ColorSettings.ColorTheme { Name = "Light" });
        // Light is chosen before the picker exists, so the picker has to open on index 1.
        settings.SetThemeByName("Light");
        var themes = new List<string>();
        settings.OnUIThemeChanged.AddListener(t => themes.Add(t.Name));
        // -1 is never a theme index, so 0 at the end can only come from OnAfterThemeSet.
        int after = -1;
        var picker = Make<ColorThemePicker>(p =>
        {
            p.Settings = settings;
            p.Dropdown = p.gameObject.AddComponent<TMP_Dropdown>();
            p.OnAfterThemeSet = new IntUnityEvent();
            p.OnAfterThemeSet.AddListener(i => after = i);
        });
        Assert.Equal(new[] { "Dark", "Light" }, picker.Dropdown.options.Select(o => o.text));
        Assert.Equal(1, picker.Dropdown.value);

        // Assigning a different value to a TMP_Dropdown raises its onValueChanged, which is how
        // the pick reaches the settings.
        picker.Dropdown.value = 0;

        Assert.Equal("Dark", settings.GetCurrentColorTheme().Name);
        Assert.Equal("Dark", themes.Last());
        Assert.Equal(0, after);
    }

    [Fact]
    public void J30_ThePickerOpensWithTheColourAndSendsThePickedOne()
    {
        GameGlobals globals = Begin();
        Popups(globals);
        GameObject prefab = Host.CreatePrefab("Picker");
        var pad = prefab.AddComponent<ColorSaturationBrightnessPicker>();
        pad.backgroundMaterial = new Material(Shader.Find("UI/Hue"));
        pad.onColorChanged = new ColorSaturationBrightnessPicker.ColorChangedEvent();
        var swatch = new GameObject("Swatch").AddComponent<Image>();
        // Pure red has saturation 1 and value 1, which is what the opened picker is checked to
        // start with.
        swatch.color = new Color(1, 0, 0);
        var pick = On<PickColorOnEvent>("Pick", p =>
        {
            p.ColorPickerPrefab = prefab;
            // The initial colour is read through reflection from the swatch's Graphic.color
            // property.
            p.InitialColor = new UEAT.ColorPropertyDelegate { TargetObject = swatch, PropInfo = typeof(Graphic).GetProperty("color") };
            p.OnColorPicked.AddListener(c => swatch.color = c);
            // Writes a private field so that the pick is also sent as a ColorChosen event.
            p.Set("_DispatchEventNames", new Events[] { "ColorChosen" });
        });
        Color sent = default;
        pick.gameObject.Connect("ColorChosen", d => sent = (EventData<Color>)d);

        // Pick creates the picker from the prefab as a child of the globals' UI canvas.
        pick.gameObject.DispatchEvent("Pick");
        var open = Object.FindObjectOfType<ColorSaturationBrightnessPicker>();
        Assert.Equal(globals.UICanvas.transform, open.transform.parent);
        Assert.Equal((1f, 1f), (open.Saturation, open.Value));
        var changes = new List<Color>();
        open.onColorChanged.AddListener(changes.Add);
        // A hue of 2/3 is 240°. With saturation and value at 1 that is pure blue, 0000FF.
        open.Hue = 2 / 3f;
        // ColorPicked confirms the choice. The same blue reaches onColorChanged once, the
        // ColorChosen event and the swatch.
        open.gameObject.DispatchEvent("ColorPicked");
        Host.Frame();

        Assert.Equal("0000FF", ColorUtility.ToHtmlStringRGB(changes.Single()));
        Assert.Equal("0000FF", ColorUtility.ToHtmlStringRGB(sent));
        Assert.Equal("0000FF", ColorUtility.ToHtmlStringRGB(swatch.color));
        // Unity's overloaded == reports a destroyed object as null, so this shows the picker
        // closed itself.
        Assert.True(open == null);
    }

    [Fact]
    public void J30_DraggingThePadSetsSaturationAndValue()
    {
        Begin();
        var pad = new GameObject("Pad", typeof(RectTransform));
        // The pad stays inactive while the handle is wired up, and is activated only once the
        // handle is in place.
        pad.SetActive(false);
        var picker = pad.AddComponent<ColorSaturationBrightnessPicker>();
        picker.onColorChanged = new ColorSaturationBrightnessPicker.ColorChangedEvent();
        var handle = new GameObject("Handle", typeof(RectTransform)).AddComponent<Image>();
        handle.transform.SetParent(pad.transform, false);
        picker.Set("_handleGraphic", handle);
        pad.SetActive(true);

        // A new RectTransform is 100×100 and centred on the origin. The end point (50, -25)
        // therefore maps to x = (50+50)/100 = 1 and y = (-25+50)/100 = 0.25, which become
        // saturation and value.
        Host.Drag(pad, new Vector2(-50, -50), Vector2.zero, new Vector2(50, -25));

        Assert.Equal((1f, 0.25f), (picker.Saturation, picker.Value));
        // The handle is placed by setting its anchorMin to that same normalised point.
        Assert.Equal(new Vector2(1f, 0.25f), handle.rectTransform.anchorMin);
    }

    [Fact]
    public void J31_LoadingASaveRestoresItsVariablesAndSendsTheLoadEvents()
    {
        Begin(() => { RoomScene(); DialogueObjects(); Saves(); }, "{}", "Hall");
        Dialogue();
        RoomManager.LoadRoom("Hall");
        Host.RunFor(1f);
        VariableStorage.SetVariable("$Gold", new Yarn.Value(5));
        // Saved with $Gold at 5, then changed to 1, so a restored 5 can only come from the save.
        SaveGameManager.SaveGame("slot");
        VariableStorage.SetVariable("$Gold", new Yarn.Value(1));
        // Records $Gold, the paused flag and the time scale at the moment GameLoaded fires. "5
        // True 0" means variables are restored while the game is still paused and frozen.
        Game.GameSession.Connect("GameLoaded", _ => events.Add("GameLoaded " + Var("$Gold").AsNumber + " " + Game.Paused + " " + Time.timeScale));
        Record(Game.GameSession, "PreGameLoaded", "CullEventRoutines", "NewSceneLoaded", "PostGameLoaded");

        // LoadGame is scheduled for the next frame rather than called straight away.
        Manager.gameObject.CallFunctionNextFrame(() => SaveGameManager.LoadGame("slot"));
        Host.Frame();
        Host.RunFor(1f);

        Assert.Equal(new[] { "PreGameLoaded", "CullEventRoutines", "GameLoaded 5 True 0", "NewSceneLoaded", "PostGameLoaded" }, events);
        // Once loading finishes, the game is unpaused, time runs at 1 and the saved room is
        // current.
        Assert.False(SaveGameManager.LoadingGame || Game.Paused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(5, Var("$Gold").AsNumber);
        Assert.Equal("Hall", RoomLoader.CurrentRoom.name);
    }

    [Fact]
    public void J31_LoadingASaveWhileARoomWaitsForItsLinePlaysOnFromTheSavesLine()
    {
        Begin(RoomScene, "{}", "Hall", "Garden");
        // The room command sits between lines A and B, so the room change belongs to the line
        // after it.
        Dialogue(Node("Start", "S\nA\n<<room Garden>>\nB"));
        SaveGameManager saves = Saves();
        // The dialogue and the saves stay over the load's scene reload, as the game's managers do.
        foreach (Component c in new Component[] { Manager, TextBox, Object.FindObjectOfType<DialogueNavigator>(), saves, Camera.main })
        {
            Object.DontDestroyOnLoad(c.gameObject);
        }
        RoomManager.LoadRoom("Hall");
        // The save is taken one second in, while S is on screen.
        Manager.StartDialogue("Start");
        Host.RunFor(1f);
        SaveGameManager.SaveGame("slot");
        // Moving on to A after the save lets the load show that it returns to S.
        Host.PressKey(KeyCode.Space);
        Host.RunFor(1f);

        Manager.gameObject.CallFunctionNextFrame(() => SaveGameManager.LoadGame("slot"));
        Host.Frame();
        Host.RunFor(3f);
        // After the load, dialogue resumes from the saved line S rather than from where it stood.
        Assert.Equal("S", TextBox.TextComp.text);
        Host.PressKey(KeyCode.Space);
        Host.RunFor(1f);
        Assert.Equal("A", TextBox.TextComp.text);
        // Going past A runs the room command. B then shows with Garden as the current room.
        Host.PressKey(KeyCode.Space);
        Host.RunFor(2f);

        Assert.Equal(("B", "Garden"), (TextBox.TextComp.text, RoomLoader.CurrentRoom.name));
    }

    [Fact]
    public void J31_ATruncatedSaveStopsNeitherTheStartNorTheSettingsLoad()
    {
        Begin();
        Directory.CreateDirectory(Path.Combine(Host.PersistentDataPath, "Saves"));
        // A save file cut off midway through its JSON.
        File.WriteAllText(Path.Combine(Host.PersistentDataPath, "Saves", "cut.pone"), "{\"Version\": {\"MajorVersion\": 6,");
        Asset<Settings>("Settings", "{}");
        Record(Game.GameSession, "SettingsLoaded");

        // Creating the saves manager must still send SettingsLoaded exactly once, despite the
        // broken file.
        Saves();
        Host.Frame();

        Assert.Equal(new[] { "SettingsLoaded" }, events);
    }

    [Fact]
    public void J31_AFileVersionReadsAsMajorDotMinor()
    {
        Assert.Equal(1.1f, new FileVersion(1, 1).ToFloat(), 5);
        // The expected values compare as floats with five decimal places.
        Assert.Equal(6.25f, new FileVersion(6, 25).ToFloat(), 5);
        // The major number outweighs the minor: 1.10 still ranks below 2.0.
        Assert.True(new FileVersion(1, 10).ToFloat() < new FileVersion(2, 0).ToFloat());
    }

    [Fact]
    public void J32_TheSaveListShowsTheNewestFirstAndRenamesOnlyToAFreeValidName()
    {
        GameGlobals globals = Begin();
        Popups(globals);
        Dialogue();
        Saves();
        SaveGameManager.SaveGame("old");
        // The old save's write time is moved back a day, so the list has to put "new" first.
        File.SetLastWriteTime(Path.Combine(Host.PersistentDataPath, "Saves", "old.pone"), System.DateTime.Now.AddDays(-1));
        SaveGameManager.SaveGame("new");
        GameObject prefab = Host.CreatePrefab("Row");
        var field = prefab.AddComponent<TMP_InputField>();
        prefab.AddComponent<FilenameInputValidator>().InputField = field;
        var row = prefab.AddComponent<SaveFileScript>().Set("DateText", prefab.AddComponent<TextMeshProUGUI>());
        var thumbnail = new GameObject("Thumbnail");
        thumbnail.transform.SetParent(prefab.transform);
        row.Thumbnail = thumbnail.AddComponent<Image>();
        var list = Make<SaveFileList>(l =>
        {
            new GameObject("AddButton").transform.SetParent(l.transform);
            l.SaveFilePrefab = row;
        });
        // The AddButton child has no SaveFileScript. Unity's bool conversion of the null component
        // drops it, leaving only the rows.
        SaveFileScript[] rows = list.transform.Cast<Transform>().Select(t => t.GetComponent<SaveFileScript>()).Where(r => r).ToArray();
        Assert.Equal(new[] { "new", "old" }, rows.Select(r => r.SaveFileName));
        var names = new List<string>();
        rows[1].gameObject.Connect("NameExists", _ => names.Add("exists"));

        rows[1].PrepareFilenameUpdate();
        rows[1].GetComponent<TMP_InputField>().text = "";
        // Renaming old to new, a name already taken, is refused. NameExists fires once and a
        // confirmation titled with the clash appears, once three frames have passed.
        Host.Type(rows[1].gameObject, "new");
        rows[1].UpdateFilename();
        Host.Frames(3);
        Assert.Equal("old", rows[1].SaveFileName);
        Assert.Equal(new[] { "exists" }, names);
        Assert.Equal("A save named new already exists.", Object.FindObjectOfType<ConfirmationObject>().Title.text);
        rows[1].GetComponent<TMP_InputField>().text = "";
        // The validator removes : < > and ?, leaving "mysave". The file is then renamed on disk
        // and the old name no longer exists.
        Host.Type(rows[1].gameObject, "my:<save>?");
        rows[1].UpdateFilename();

        Assert.Equal("mysave", rows[1].SaveFileName);
        Assert.True(File.Exists(Path.Combine(Host.PersistentDataPath, "Saves", "mysave.pone")));
        Assert.True(SaveGameManager.SaveExists("mysave") && !SaveGameManager.SaveExists("old"));
    }

    [Fact]
    public void J32_TypingOverASaveTitleReplacesItAndRenamesTheSave()
    {
        Begin();
        Dialogue();
        Saves();
        SaveGameManager.SaveGame("Main_1");
        var title = new GameObject("Title").AddComponent<TMP_InputField>();
        var row = Make<SaveFileScript>(r =>
        {
            r.Set("TitleText", title).Set("DateText", new GameObject("Date").AddComponent<TextMeshProUGUI>());
            r.Thumbnail = new GameObject("Thumbnail").AddComponent<Image>();
        });
        // Binds the row to the existing save before any typing.
        row.SetFileName("Main_1");
        // UpdateFilename runs when the edit ends, so the typed title is what the save is renamed
        // to.
        title.onEndEdit.AddListener(_ => row.UpdateFilename());

        Host.Type(title.gameObject, "GardenSave");

        Assert.True(SaveGameManager.SaveExists("GardenSave") && !SaveGameManager.SaveExists("Main_1"));
    }
}
