/*
 * Turns command lines from Yarn dialogue into game actions. Each CommandResult event is looked up
 * by its command word in a static name-to-delegate table, which is filled mainly in Awake; a word
 * that matches a character's initials becomes a speaking command instead. Most handlers run in two
 * passes. During normal playback the first pass only queues the command data in DelayedCommands,
 * and OnLineStarted counts each entry down and dispatches it again when its count reaches zero.
 * While a room change is pending, RoomWillBeLoaded is set, and visual changes wait for
 * PreRoomLoaded so they land in the new room. Named YarnTriggers live in a second static table,
 * connect to session events, and are copied into a serialized list so saves can restore and
 * reconnect them.
 */
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

using System.Collections.Generic;
using System.Linq;

using TMPro;
using Yarn.Unity;
using DisCo;


using static PoseManager;


using Priority_Queue;

using System;

using static NodeTransformation;
using static CommandHandler.YarnTrigger;

/// <summary>
/// The possible arguments to a command are broken into 2 categories
/// Tags/arguments, and Raw arguments
///
/// Tags are key-value pairs that specify individual arguments to a command.
/// They follow many predictible and simple rules, and are a bit more explicit.
///
/// Raw arguments are simply all the arguments past the command name that have no '='.
/// They are less explicit (do I need to put "" around this? What order are they expected in?),
/// but are a lot cleaner if there's only a few arguments, as it doesn't require you to put the argument name in.
///
/// Examples:
///
/// room "miyamas_hall"
/// room room=miyamas_hall
/// room "miyamas_hall" passingTime=true
/// room room=miyamas_hall passingtime=true
/// room room="miyamas_hall" passingtime=true
/// room passingtime=true room="miyamas_hall"
///
/// speaking "MK"
/// speaking MK pose=concerned placeNode=true
/// speaking "MK" pose=concerned placeNode=true
///
/// Etc
///
/// Currently the recommended approach is to avoid using tags for the most common fields, and to use tags for all others.
/// That approach is most visible in the second set of examples.
/// </summary>

// DefaultUnityInspector allows ISerializationCallbackReceiver to serialize the field 'TriggerMap'
[DefaultUnityInspector]
public class CommandHandler : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// Signature shared by all registered handlers. A handler reads its arguments from Data, and
    /// may set FinishImmediately to false to keep the dialogue waiting until it calls Finish
    /// itself.
    /// </summary>
    public delegate void Command(CommandEventData data);

    /// <summary>
    /// A Command is a function that is called based on a string in the YarnText, and no other active function.
    /// </summary>
    private static Dictionary<string, Command> CommandMap = new Dictionary<string, Command>();

    /// <summary>
    /// A Yarn Trigger is a way to start dialogue, dispatch an event, or fire a Command, and remove itself if it is part of a one-time command.
    /// YarnTriggers are routinely serialized to save, so internal data to classes should be easily serializable.
    /// </summary>
    private static Dictionary<string, YarnTrigger> TriggerMap = new Dictionary<string, YarnTrigger>();


    /// <summary>
    /// Holds triggers only between OnBeforeSerialize, which copies the static map into it, and
    /// OnAfterDeserialize, which moves them back into the map and empties it. Unity and JsonUtility
    /// do not serialize static fields, so this list is the only way the trigger table reaches the
    /// saved JSON.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected List<YarnTrigger> YarnTriggers;

    /// <summary>
    /// Commands waiting for later lines. Each entry carries its own DelayCount, which OnLineStarted
    /// decrements once per started line; the entry is dispatched again when the count reaches zero.
    /// Because the list is serialized, it can be part of the JSON this component is saved to.
    /// OnGameLoaded and OnResetState empty it.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected List<CommandEventData> DelayedCommands = new List<CommandEventData>();

    /// <summary>
    /// Cache behind FadeInOut; it stays null until the property is first read.
    /// </summary>
    protected FadeController _FadeInOut;

    public static CommandHandler Instance { get; private set; }

    /// <summary>
    /// Read fresh on every check instead of being cached, so each command sees the dialogue
    /// manager's current mode. When this is true, the delay checks run command bodies on the first
    /// pass.
    /// </summary>
    private static bool ShouldInstantComplete => DialogueManager.Instance.InstantComplete;


    public FadeController FadeInOut
    {
        // Finds the controller by the FadeInOut tag on first use and caches it. If no object
        // carries the tag, FindGameObjectWithTag returns null and the GetComponent call throws.
        get => _FadeInOut ?? (_FadeInOut = GameObject.FindGameObjectWithTag("FadeInOut").GetComponent<FadeController>());
    }


    protected FadeController _FadeInOutBelowUI;

    public FadeController FadeInOutBelowUI
    {
        // Same lazy lookup as FadeInOut, by the FadeInOutBelowUI tag; the BelowUI fade commands
        // drive this controller.
        get => _FadeInOutBelowUI ?? (_FadeInOutBelowUI = GameObject.FindGameObjectWithTag("FadeInOutBelowUI").GetComponent<FadeController>());
    }

    /// <summary>
    /// Make command where if we are running this command for the first time, run it, otherwise run all UnityEvents and stop the command from running.
    /// This is called a "Delayable" command, meaning that a typical command will not run when it is unskippable (and is then re-run when make skippable),
    /// but that the events called by this command will still be run in the case that the command is being run in an unskippable manner.
    ///
    /// A delayable command DELAYS the execution of the inner function of the command.
    /// A command should be made delayable any time it only affects assets in the room ( like poses )
    /// </summary>
    private static Command Delayable(Command f)
    {
        // Example: in normal playback a pose command first only lands in DelayedCommands with a
        // count of one. When the next line starts, OnLineStarted dispatches the same data again,
        // the wrapper sees WasDelayed, and f runs. With instant completion f runs on the first
        // call.
        return new Command((CommandEventData data) =>
        {
            if (!ShouldInstantComplete && !data.WasDelayed)
            {
                DelayCommand(data);
            }
            else
            {
                f(data);
            }
        });
    }


    /// <summary>
    /// Works like Delayable, but onBeforeDelay runs only on the queuing pass, just before the data
    /// is queued; it does not run when the body executes at once. passTime uses it to raise
    /// TimeWillPass during the wait.
    /// </summary>
    private static Command DelayableCallback(Command f, Command onBeforeDelay)
    {
        return new Command((CommandEventData data) =>
        {
            if (!ShouldInstantComplete && !data.WasDelayed)
            {
                onBeforeDelay(data);
                DelayCommand(data);
            }
            else
            {
                f(data);
            }
        });
    }

    /// <summary>
    ///
    /// Register a command to be called when the YarnText parses the given command name.
    ///
    /// For example: RegisterCommand("example", OnExampleCommand) would call the function `OnExampleCommand` any time the YarnText encounters `<<example te st foo>>`, with `data` being `te st foo`.
    ///
    /// </summary>
    public static void RegisterCommand(string commandName, Command func)
    {
        // Assignment replaces any delegate already stored under the name instead of combining with
        // it, so registering a name twice keeps only the latest handler. Dictionary lookups
        // compare names exactly, case included.
        CommandMap[commandName] = func;
    }


    public static void DeregisterCommand(string commandName, Command func)
    {
        Command f;
        // Removes func from the stored delegate and drops the key once nothing remains; a later
        // lookup then falls back to the character-initials check in OnCommandResult. An
        // unregistered name, or a func that is not part of the stored delegate, leaves the table
        // as it was.
        if (CommandMap.TryGetValue(commandName, out f))
        {
            f -= func;
            if (f == null)
                CommandMap.Remove(commandName);
            else
                CommandMap[commandName] = f;
        }
    }

    /// <summary>
    /// Runs before the type is first used, so print is available even before any CommandHandler has
    /// woken. The remaining commands are registered by Awake, and their delegates are bound to that
    /// instance.
    /// </summary>
    static CommandHandler()
    {
        RegisterCommand("print", OnPrintCommand);
    }

    #region Helper 'Decorators' for creating uniform command behaviors

    private static bool ParamaterCountIsShort(string name, int expected, CommandEventData data)
    {
        // Convenience overload with no extra message appended to the warning.
        return ParamaterCountIsShort(name, expected, null, data);
    }

    private static bool ParamaterCountIsShort(string name, int expected, string extraMessage, CommandEventData data)
    {
        var args = data.Data;

        // Only a list that is too short is rejected; extra arguments pass through. Example: pose
        // with just MK gives 1 < 2, so it logs "Not enough arguments to pose, expected 2 but found
        // 1 : pose command is missing character initials/node name and pose." and returns true.
        if (args.Length < expected)
        {
            Debug.LogWarningFormat("Not enough arguments to {0}, expected {1} but found {2}{3}", name, expected, args.Length, string.IsNullOrEmpty(extraMessage) ? "" : " : " + extraMessage);
            return true;
        }
        else return false;
    }

    private static Command MinParamaters(string name, int expected, Command f)
    {
        return MinParamaters(name, expected, null, f);
    }

    private static Command MinParamaters(string name, int expected, string extraMessage, Command f)
    {
        // A command that is too short logs the warning and does nothing else. OnCommandResult
        // still applies its usual finish step afterwards.
        return new Command((data) =>
        {
            if (!ParamaterCountIsShort(name, expected, extraMessage, data)) f(data);
        });
    }

    private static void WarnName(string name, string tag)
    {
        // Shared warning for an argument that a handler does not recognise. The argument is only
        // reported, and the command still runs with the rest.
        Debug.LogWarningFormat("Command '{0}' does not accept any parameters with tag {1} but one was found.", name, tag);
    }

    #endregion

    private void Awake()
    {
        // The trigger table is static and outlives any one instance, so triggers connected under
        // an earlier handler are disconnected and dropped before this instance takes over.
        ClearYarnTriggers();
        // Static helpers such as DelayCommand and the Delayable wrappers reach the queue and the
        // room and time flags through this property.
        Instance = this;

        // These handlers are instance methods, so each delegate is bound to this object. A later
        // Awake on another CommandHandler registers the same names again and replaces them.
        // setNodeFade and setCharacterFade share one handler, which accepts either initials or a
        // node name.
        RegisterCommand("room", OnRoomChangeCommand);
        RegisterCommand("speaking", OnSpeakingCommand);
        RegisterCommand("passTime", OnPassTimeCommand);
        RegisterCommand("mysterySpeaking", OnMysterySpeakingCommand);
        RegisterCommand("place", OnPlaceCharacterCommand);
        RegisterCommand("placePersistent", OnPlacePersistentCommand);
        RegisterCommand("updatePersistent", OnUpdatePersistentCommand);
        RegisterCommand("placeImmediately", OnPlaceImmediatelyCommand);
        RegisterCommand("pose", OnPoseCommand);
        RegisterCommand("poseNode", OnPoseNodeCommand);
        RegisterCommand("clear", OnClearNodeCommand);
        RegisterCommand("clearCharacter", OnClearCharacterCommand);
        RegisterCommand("clearPersistent", OnClearPersistentCommand);
        RegisterCommand("editPersistent", OnEditPersistentCommand);
        RegisterCommand("editAddPersistent", OnEditAddPersistentCommand);
        RegisterCommand("setAlpha", OnSetAlphaCommand);
        RegisterCommand("setColor", OnSetColorCommand);
        RegisterCommand("setObjectPose", OnSetObjectPose);
        RegisterCommand("setCharacterParam", OnSetCharacterPose);
        RegisterCommand("setNodeParam", OnSetNodePose);
        RegisterCommand("waitLine", OnWaitLineCommand);
        RegisterCommand("delay", OnDelayCommand);
        RegisterCommand("fadeColor", OnFadeColorCommand);
        RegisterCommand("fadeDuration", OnFadeDurationCommand);
        RegisterCommand("fadeIn", OnFadeInCommand);
        RegisterCommand("fadeOut", OnFadeOutCommand);
        RegisterCommand("fadeOutIn", OnFadeOutInCommand);
        RegisterCommand("fadeInBelowUI", OnFadeInBelowUICommand);
        RegisterCommand("fadeOutBelowUI", OnFadeOutBelowUICommand);
        RegisterCommand("fadeOutInBelowUI", OnFadeOutInBelowUICommand);
        RegisterCommand("dispatchEvent", OnDispatchEvent);
        RegisterCommand("dispatchEventOnClick", OnDispatchEventOnClick);
        RegisterCommand("uiOff", OnUIOff);
        RegisterCommand("uiOn", OnUIOn);
        RegisterCommand("autosave", OnAutosave);
        RegisterCommand("screenShake", OnScreenShakeCommand);
        RegisterCommand("flash", OnFlash);
        RegisterCommand("transformNode", OnTransformNode);
        RegisterCommand("setNodeFade", OnSetNodeFade);
        RegisterCommand("setCharacterFade", OnSetNodeFade);
        RegisterCommand("setMysteryCharacter", OnSetMysteryCharacterCommand);
        RegisterCommand("stopMusic", OnStopMusicCommand);
        RegisterCommand("setMusic", OnSetMusicCommand);
        RegisterCommand("playSound", OnPlaySoundCommand);
        RegisterCommand("setTime", OnSetTimeCommand);
        RegisterCommand("remove", OnRemoveVariableCommand);
        RegisterCommand("yarnTrigger", OnYarnTriggerCommand);
        RegisterCommand("trigger", OnTriggerCommand);
        RegisterCommand("removeYarnTrigger", OnRemoveYarnTriggerCommand);
        RegisterCommand("clearYarnTriggers", OnClearYarnTriggersCommand);
        RegisterCommand("blurOn", OnSetBlurOn);
        RegisterCommand("blurOff", OnSetBlurOff);
        RegisterCommand("desaturationOn", OnSetDesaturationOn);
        RegisterCommand("desaturationOff", OnSetDesaturationOff);
        RegisterCommand("startDate", OnStartDate);
        RegisterCommand("pickDates", OnPickDates);
        RegisterCommand("pickDate", OnPickDate);
        RegisterCommand("clearDate", OnClearDate);
        RegisterCommand("endDate", OnEndDate);
        RegisterCommand("queueDialogue", OnQueueDialogue);
        RegisterCommand("addItem", OnAddItem);
        RegisterCommand("removeItem", OnRemoveItem);
        RegisterCommand("openShop", OnOpenShop);
        RegisterCommand("noop", Noop);
        RegisterCommand("openInventory", OnOpenInventory);
        RegisterCommand("closeInventory", OnCloseInventory);
        RegisterCommand("setLightingColor", OnSetLightingColor);
        RegisterCommand("setPlayerPref", OnSetPlayerPref);
        RegisterCommand("playLoop", OnPlayLoop);
        RegisterCommand("setVolume", OnSetVolume);
        RegisterCommand("resetName", OnResetName);
        RegisterCommand("confetti", OnConfetti);
        RegisterCommand("move", OnMove);
        RegisterCommand("setOnClick", OnSetOnClick);
        RegisterCommand("setPortrait", OnSetPortrait);
        RegisterCommand("clearPortrait", OnClearPortrait);
        RegisterCommand("flipxOn", OnFlipxOn);
        RegisterCommand("flipxOff", OnFlipxOff);

        // Commands reach this component only through the CommandResult event on the dialogue
        // manager's object. LineStarted and FinishCommands both tick the delayed queue. The
        // remaining events clear or restore the queue and trigger table around loads and resets,
        // and remove triggers that ask to be removed.
        EventSystem.Connect(DialogueManager.Instance.gameObject, "CommandResult", OnCommandResult);
        EventSystem.Connect(Game.GameSession, "LineStarted", OnLineStarted);
        EventSystem.Connect(Game.GameSession, "FinishCommands", OnLineStarted);
        EventSystem.Connect(Game.GameSession, "PreGameLoaded", OnPreGameLoaded);
        EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
        EventSystem.Connect(Game.GameSession, "ResetState", OnResetState);
        EventSystem.Connect(Game.GameSession, "RemoveYarnTrigger", OnRemoveYarnTrigger);
    }

    /// <summary>
    /// Does nothing itself; OnCommandResult then applies its usual finish step, so noop simply
    /// completes.
    /// </summary>
    private void Noop(CommandEventData data)
    {
    }

    #region Yarn Trigger Handling

    /// <summary>
    /// True from the moment a room command is seen until PreRoomLoaded fires, or until the room
    /// name turns out to be unknown. While it is true, many handlers wrap their work in a
    /// PreRoomLoaded routine so characters, poses and node changes apply to the incoming room
    /// rather than the outgoing one.
    /// </summary>
    public bool RoomWillBeLoaded { get; private set; }

    /// <summary>
    /// Raised by passTime while it waits in the delayed queue and lowered when its body runs;
    /// OnGameLoaded also lowers it.
    /// </summary>
    public bool TimeWillPass { get; private set; }

    /// <summary>
    /// This is the handler for the yarn command `<<room >>`. It accepts a multitude of arguments.
    ///
    /// The command 'performs' at the same time it is called from the YarnText.
    ///
    /// If the command is not being run in an instant context, the command will first wait for a certain number of lines to pass before completing.
    ///
    /// The default is one line, so there's usually no wait.
    /// </summary>
    private static void OnRoomChangeCommand(CommandEventData data)
    {
        // On the first pass the flag is raised right away, so other commands that run before the
        // room actually loads defer their work. The body runs when the queued data comes back from
        // OnLineStarted.
        if (!ShouldInstantComplete && !data.WasDelayed)
        {
            Instance.RoomWillBeLoaded = true;

            DelayCommand(data);
            return;
        }

        bool passingTime = false;

        // The first argument is taken as the name even when it is written as a tag; a room tag in
        // the loop below then replaces it with the tag's value.
        string roomName = data.Data[0];

        Instance.RoomWillBeLoaded = true;

        Color transitionColor = Color.black;
        // Defaults that the color and duration tags can override; black is also the color that
        // ResetColor restores.
        float transitionDuration = FadeController.Instance.InitialFadeDuration;

        bool? showUI = null;

        foreach (var tag in data.Data)
        {
            switch (ParamaterParser.Name(tag))
            {
                case "clearnodes":
                    // clearnodes=true hooks ClearNodes to PreRoomLoaded. ClearNodes disconnects
                    // itself after one run, so the nodes are cleared once, just before the next
                    // room is loaded.
                    if (ParamaterParser.AsBoolTagged(tag) ?? false)
                        EventSystem.Connect(Game.GameSession, "PreRoomLoaded", ClearNodes);
                    break;
                case "color":
                    // The color goes to the fade controller now, before the transition starts, and
                    // ResetColor is hooked to set it back to black after the room has loaded. A
                    // value that cannot be parsed keeps black but still hooks the reset.
                    transitionColor = ParamaterParser.AsColorTagged(tag) ?? transitionColor;
                    Instance.FadeInOut.SetFadeColor(transitionColor);

                    EventSystem.Connect(Game.GameSession, "PostRoomLoaded", ResetColor);
                    break;
                case "duration":
                    // Only the local value changes here. It reaches the fade controller or
                    // ProgressTime at the end of the method, and ResetDuration restores the
                    // default once the room has loaded.
                    transitionDuration = ParamaterParser.AsFloatTagged(tag) ?? transitionDuration;
                    EventSystem.Connect(Game.GameSession, "PostRoomLoaded", ResetDuration);
                    break;
                case "room": roomName = ParamaterParser.AsStringTagged(tag) ?? roomName; break;
                // A missing or unparsable value counts as true, so the bare word passingtime, as
                // appended by passTime, switches to the time-passing transition.
                case "passingtime": passingTime = ParamaterParser.AsBoolTagged(tag) ?? true; break;
                case "waitline":
                    // Holds this command open until the next page, so the dialogue does not move
                    // on during the transition.
                    Instance.OnWaitLineCommand(data);
                    break;
                case "showui":
                    // Kept nullable so that without the tag the UI is left alone; only an explicit
                    // value schedules SetUIVisualsOn or SetUIVisualsOff after the room loads.
                    showUI = ParamaterParser.AsBoolTagged(tag) ?? showUI;
                    break;
                default:
                    WarnName("room", tag);
                    break;
            }
        }

        // An unknown room loads nothing, so the dialogue goes on in the room it is in.
        if (!RoomManager.IsKnownRoom(roomName))
        {
            // Lowering the flag lets later commands apply their changes at once in the current
            // room, instead of waiting for a PreRoomLoaded that will not come.
            Instance.RoomWillBeLoaded = false;
            return;
        }

        if (showUI != null)
        {
            EventRoutine.Create(Game.GameSession, "PostRoomLoaded", () =>
            {
                EventSystem.DispatchEvent(Game.GameSession, showUI.Value ? "SetUIVisualsOn" : "SetUIVisualsOff");
            });
        }

        // The game stays paused from here until PreRoomLoaded, where the routine below lowers both
        // the pause and RoomWillBeLoaded together.
        Game.Paused = true;

        EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () =>
        {
            Instance.RoomWillBeLoaded = false;
            Game.Paused = false;
        });

        // With passingtime the world manager performs the transition and receives the duration.
        // Otherwise the duration goes to the fade controller before RoomManager loads the room.
        if (passingTime)
            WorldManager.Instance.ProgressTime(roomName, transitionDuration);
        else
        {
            Instance.FadeInOut.SetFadeDuration(transitionDuration);
            RoomManager.LoadRoom(roomName);
        }
    }

    #region Fade Controll Helpers
    private void SetDurationFromString(string duration)
    {
        // Accepts a number, which is sent with the event, or the word default, which sends the
        // event with no value. Callers lower-case the text first, so DEFAULT matches as well.
        // Anything else only logs a warning.
        float? ndur = ParamaterParser.AsFloat(duration);
        if (ndur != null)
        {
            EventSystem.DispatchEvent(Game.GameSession, "SetFadeDuration", new FloatEvent(ndur.Value));
        }
        else if (duration.ToLower() == "default")
        {
            EventSystem.DispatchEvent(Game.GameSession, "SetFadeDuration");
        }
        else
        {
            Debug.LogWarning("Invalid float parsed from Yarn: " + duration);
        }
    }

    private static void ClearNodes(EventData data)
    {
        // One-shot PreRoomLoaded handler: it clears all nodes and then disconnects itself, so a
        // later room change clears nothing unless another clearnodes tag hooks it again.
        ClearAllNodes(true, true);
        EventSystem.Disconnect(Game.GameSession, "PreRoomLoaded", ClearNodes);
    }

    private static void ResetColor(EventData data)
    {
        // Sets the fade color back to black after the room loads, then unhooks itself so it fires
        // once per color tag.
        EventSystem.DispatchEvent(Game.GameSession, "SetFadeColor", new EventData<Color>(Color.black));
        EventSystem.Disconnect(Game.GameSession, "PostRoomLoaded", ResetColor);
    }

    private static void ResetDuration(EventData data)
    {
        // Sends the same valueless SetFadeDuration event that the word default produces in
        // SetDurationFromString, then unhooks itself.
        EventSystem.DispatchEvent(Game.GameSession, "SetFadeDuration");
        EventSystem.Disconnect(Game.GameSession, "PostRoomLoaded", ResetDuration);
    }
    #endregion

    private void OnOpenInventory(CommandEventData data)
    {
        // The same delay rule as the Delayable wrapper, written out by hand: the command is queued
        // for one line in normal playback and dispatches OpenInventory on the re-run, or at once
        // during instant completion.
        if (!ShouldInstantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }
        EventSystem.DispatchEvent(Game.GameSession, "OpenInventory");
    }

    private void OnCloseInventory(CommandEventData data)
    {
        // Same hand-written one-line delay as openInventory.
        if (!ShouldInstantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        EventSystem.DispatchEvent(Game.GameSession, "CloseInventory");
    }

    private void OnFadeColorCommand(CommandEventData data)
    {
        bool shouldInstantComplete = ShouldInstantComplete;
        var args = data.Data;
        // Only a second argument of waitline delays this command, and then by two lines; without
        // it the color is set on the first pass even in normal playback. Example: fadeColor
        // #000000 waitline is queued with a count of 2 and runs when the second following line
        // starts.
        if (args.Length >= 2 && args[1].ToLower() == "waitline" && !shouldInstantComplete && !data.WasDelayed)
        {
            DelayCommand(data, 2);
            return;
        }

        string colorString = args[0].ToLower();
        SetColorFromString(colorString);
    }

    /// <summary>
    /// Set fade color from yarn. Yarn does not support passing a struct.
    /// </summary>
    /// <param name="colorString">
    /// color hex string ("RRGGBB" or "RRGGBBAA")
    /// </param>
    private void SetColorFromString(string colorString)
    {
        // Parsed with Unity's HTML color rules, so a #-prefixed hex value or one of Unity's color
        // names such as red is accepted. A failed parse only logs a warning and leaves the fade
        // color unchanged.
        if (ColorUtility.TryParseHtmlString(colorString, out Color c))
        {
            EventSystem.DispatchEvent(Game.GameSession, "SetFadeColor", new EventData<Color>(c));
        }
        else
        {
            Debug.LogWarning("Invalid color parsed from Yarn: " + colorString);
        }
    }

    private void OnFadeDurationCommand(CommandEventData data)
    {
        bool shouldInstantComplete = ShouldInstantComplete;
        var args = data.Data;
        // Same two-line waitline rule as fadeColor. The first argument is lower-cased so that
        // DEFAULT is recognised as the reset word.
        if (args.Length >= 2 && args[1].ToLower() == "waitline" && !shouldInstantComplete && !data.WasDelayed)
        {
            DelayCommand(data, 2);
            return;
        }

        string durationString = args[0].ToLower();
        SetDurationFromString(durationString);
    }

    #endregion

    #region Pose Handling

    /// <summary>
    /// Placement routine shared by place, placePersistent and placeImmediately. A null flipX,
    /// allowMultiple, color or alpha means leave that setting as it is; only a non-null value
    /// changes the character. The placement happens directly, or from PreRoomLoaded when a room
    /// change is pending.
    /// </summary>
    private void PlaceImmediately(string yarnInitials, string node, string pose = null, string id = null, bool swap = false, bool instant = false, bool? flipX = null, bool? allowMultiple = null, bool hidden = false, bool persistent = false, bool skipIfSame = false, bool replace = true, string dialogue = null, List<StartDialogueOnInventoryObjectUse.ObjectEventPair> itemDialogues = null, string conditions = null, Color? color = null, float? alpha = null, NodeTransformation transformation = null)
    {
        if (itemDialogues == null)
            itemDialogues = new List<StartDialogueOnInventoryObjectUse.ObjectEventPair>();

        // Missing settings only log a warning. Placement goes on, and the checks below then treat
        // the character as standing on no node.
        var characterSettings = Settings.GetCharacterSettings(yarnInitials);
        if (characterSettings == null)
        {
            Debug.LogWarningFormat("No character settings for initials: {0}", yarnInitials);
        }

        // Without an explicit allowmultiple tag, the character's own setting decides, and false is
        // used when there are no settings. From here on the value is never null, which the .Value
        // calls below rely on.
        allowMultiple = allowMultiple ?? (characterSettings ? characterSettings.AllowMultiplePoses : false);

        // A request to keep the current node is honoured only when the character already stands on
        // that node. Example: replace=false node=Left for a character on Left changes just the
        // pose. With node=Right, or with no active node, replace becomes true and the character is
        // placed afresh.
        replace = replace || !characterSettings || characterSettings.ActiveNode == null || characterSettings.ActiveNode.NodeName != node;

        // For ordinary placement the dialogue node is stored in a variable named after the
        // initials, for example MK.TalkNode. A persistent placement passes the dialogue to
        // AddPersistentPose instead.
        if (!persistent && dialogue != null)
            VariableStorage.SetVariable(yarnInitials + ".TalkNode", new Yarn.Value(dialogue));

        Debug.LogFormat("= Placing =\nyarnInitials: {3}\nnode: {4}\nhidden: {0}\npersistent: {1}\nreplace: {2}",
            hidden, persistent, replace, yarnInitials, node);

        // Hidden placement only records the initials and pose on the node's info and shows
        // nothing. When the node cannot be found, nothing happens.
        if (hidden)
        {

            if (TryGetCharacterNode(node, out NodeInfo info))
            {
                info.Node.SetNodeInfo(yarnInitials, pose);
                return;
            }
        }
        else
        {
            // Built as a closure so the same work can run now or after PreRoomLoaded. Persistent
            // placement takes priority over replace, and replace takes priority over a plain pose
            // change.
            Action placeAction = () =>
                {
                    if (persistent)
                    {
                        // The settings are fetched again here because this may run after the room
                        // has loaded; the null-conditional skips characters that have no settings.
                        Settings.GetCharacterSettings(yarnInitials)?.AddPersistentPose(node, pose, dialogue, swap, instant, allowMultiple.Value, transformation, conditions, id, itemDialogues, true);
                    }
                    else if (replace)
                    {
                        SetCharacterAtNode(yarnInitials, node, swap, pose, instant, allowMultiple.Value, true, transformation, null);
                    }
                    else
                    {
                        SetCharacterPose(yarnInitials, pose, instant, skipIfSame);
                    }

                    if (color != null)
                    {
                        SetCharacterColor(yarnInitials, color.Value, 0);
                    }

                    if (alpha != null)
                    {
                        SetCharacterAlpha(yarnInitials, alpha.Value, 0);
                    }

                    if (flipX != null)
                    {
                        SetCharacterFlipX(yarnInitials, flipX.Value);
                    }
                };

            // While a room change is pending, placing now would put the character into the
            // outgoing room, so the action waits for PreRoomLoaded.
            if (Instance.RoomWillBeLoaded)
            {
                EventRoutine.Create(Game.GameSession, "PreRoomLoaded", placeAction);
            }
            else
            {
                placeAction();
            }

            if (color != null)
            {
                SetCharacterColor(yarnInitials, color.Value, 0);
            }

            if (alpha != null)
            {
                SetCharacterAlpha(yarnInitials, alpha.Value, 0);
            }

            if (flipX != null)
            {
                SetCharacterFlipX(yarnInitials, flipX.Value);
            }
        }
    }

    /// <summary>
    /// place is the delayed form. In normal playback the data is queued, and the placeImmediately
    /// parser runs when the data comes back on the next line.
    /// </summary>
    private void OnPlaceCharacterCommand(CommandEventData data) => Delayable(new Command((data) =>
    {
        Instance.OnPlaceImmediatelyCommand(data);
    }))(data);

    /// <summary>
    /// placeImmediately skips the delay wrapper and places on the first pass. Only the initials are
    /// required.
    /// </summary>
    private void OnPlaceImmediatelyCommand(CommandEventData data) => MinParamaters("placeImmediately", 1, "place command is missing character initials.", (data) =>
    {
        string[] args = data.Data;
        string yarnInitials = args[0];
        // Without a node tag the character goes to Center.
        string node = "Center";
        string pose = null;
        string id = null;
        bool swap = false;
        bool instant = false;
        bool? flipX = null;
        bool? allowMultiple = null;
        bool hidden = false;
        bool persistent = false;
        bool skipIfSame = false;
        bool replace = true;
        string dialogue = null;
        List<StartDialogueOnInventoryObjectUse.ObjectEventPair> itemDialogues = new List<StartDialogueOnInventoryObjectUse.ObjectEventPair>();
        string conditions = null;
        Color? color = null;
        float? alpha = null;
        NodeTransformation transformation = null;

        // Tags start after the initials. Nullable and boolean targets keep their previous value
        // when a tag's value does not parse, while string tags take the parsed value directly.
        foreach (var tag in args.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "instant":
                    instant = ParamaterParser.AsBoolTagged(tag) ?? instant;
                    break;
                case "flipx":
                    flipX = ParamaterParser.AsBoolTagged(tag) ?? flipX;
                    break;
                case "node":
                    node = ParamaterParser.AsStringTagged(tag);
                    break;
                case "pose":
                    pose = ParamaterParser.AsStringTagged(tag);
                    break;
                case "swap":
                    swap = ParamaterParser.AsBoolTagged(tag) ?? swap;
                    break;
                case "color":
                    color = ParamaterParser.AsColorTagged(tag) ?? color;
                    break;
                case "alpha":
                    alpha = ParamaterParser.AsFloatTagged(tag) ?? alpha;
                    break;
                case "dialogue":
                    dialogue = ParamaterParser.AsStringTagged(tag);
                    break;
                case "hidden":
                    hidden = ParamaterParser.AsBoolTagged(tag) ?? hidden;
                    break;
                case "persistent":
                    persistent = ParamaterParser.AsBoolTagged(tag) ?? persistent;
                    break;
                case "allowmultiple":
                    allowMultiple = ParamaterParser.AsBoolTagged(tag) ?? allowMultiple;
                    break;
                case "conditions":
                    conditions = ParamaterParser.AsStringTagged(tag);
                    break;
                case "skipifsame":
                    skipIfSame = ParamaterParser.AsBoolTagged(tag) ?? skipIfSame;
                    break;
                case "replace":
                    replace = ParamaterParser.AsBoolTagged(tag) ?? replace;
                    break;
                case "id":
                    id = ParamaterParser.AsStringTagged(tag);
                    break;
                case "item":
                    // An item tag is written object|node. Without a bar, the node falls back to
                    // the dialogue tag parsed so far, so dialogue= must come earlier in the line.
                    // Example: item=Key|KeyTalk gives Key and KeyTalk; item=Key after
                    // dialogue=Talk gives Key and Talk, and before it gives a null node.
                    var split = ParamaterParser.AsStringTagged(tag).Split('|');
                    var sPair = new StartDialogueOnInventoryObjectUse.ObjectEventPair();
                    sPair.ObjectName = split[0];
                    if (split.Length == 1)
                    {
                        sPair.NodeName = dialogue;
                    }
                    else
                    {
                        sPair.NodeName = split[1];
                    }
                    itemDialogues.Add(sPair);
                    break;
                default:
                    // Names that the transformation parser knows are gathered into one
                    // NodeTransformation, created on first use. It stays null when the command
                    // carries none of them, so null means no transformation was given.
                    if (NodeTransformation.IsTransformationArgName(ParamaterParser.Name(tag)))
                    {
                        if (transformation == null)
                        {
                            transformation = new NodeTransformation();
                        }
                        transformation.ParseTransformationArg(ParamaterParser.Name(tag), ParamaterParser.AsStringTagged(tag));
                        break;
                    }
                    WarnName("placeImmediately", tag);
                    break;
            }
        }

        Instance.PlaceImmediately(yarnInitials, node, pose, id, swap, instant, flipX, allowMultiple, hidden, persistent, skipIfSame, replace, dialogue, itemDialogues, conditions, color, alpha, transformation);
    })(data);

    private void OnPlacePersistentCommand(CommandEventData data)
    {
        // Adds the persistent tag to the text and re-parses it so Data includes the tag, then runs
        // the delayed place path, which ends in AddPersistentPose.
        data.CommandText += " persistent=true";
        data.GetCommandAndData();
        OnPlaceCharacterCommand(data);
    }

    /// <summary>
    /// Delayed, and needs initials and a pose. With posenode=true the first argument is read as a
    /// node name, and SetNodePose is used instead of SetCharacterPose.
    /// </summary>
    private void OnPoseCommand(CommandEventData data) => Delayable(MinParamaters("pose", 2, "pose command is missing character initials/node name and pose.", (data) =>
    {
        string yarnInitials = data.Data[0];
        string pose = data.Data[1];
        bool placeNode = false;
        // Unless an instant tag says otherwise, the global default decides whether the pose
        // changes without a transition.
        bool instant = GameGlobals.Instance.DefaultInstantPoseChange;
        bool skipIfSame = false;
        bool? flipX = null;
        foreach (var tag in data.Data.Skip(2))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "instant":
                    instant = ParamaterParser.AsBoolTagged(tag) ?? instant;
                    break;
                case "flipx":
                    flipX = ParamaterParser.AsBoolTagged(tag) ?? flipX;
                    break;
                case "skipifsame":
                    skipIfSame = ParamaterParser.AsBoolTagged(tag) ?? skipIfSame;
                    break;
                case "posenode":
                    placeNode = ParamaterParser.AsBoolTagged(tag) ?? placeNode;
                    break;
                default:
                    WarnName("pose", tag);
                    break;
            }
        }

        Action poseAction = () =>
        {
            if (!placeNode)
            {
                SetCharacterPose(yarnInitials, pose, instant, skipIfSame);
            }
            else
            {
                SetNodePose(yarnInitials, pose, instant, skipIfSame);
            }

            if (flipX != null)
            {
                SetCharacterFlipX(yarnInitials, flipX.Value);
            }
        };

        // Deferred while a room change is pending, like placement, so the pose lands on the
        // character in the new room.
        if (Instance.RoomWillBeLoaded)
        {
            EventRoutine.Create(Game.GameSession, "PreRoomLoaded", poseAction);
        }
        else
        {
            poseAction();
        }
    }))(data);

    private void OnPoseNodeCommand(CommandEventData data)
    {
        // Adds poseNode=true and re-parses, then hands the data to the pose handler, which then
        // uses SetNodePose.
        data.CommandText += " poseNode=true";
        data.GetCommandAndData();
        OnPoseCommand(data);
    }

    private void OnSetObjectPose(CommandEventData data)
    {
        bool instantComplete = ShouldInstantComplete;
        string[] args = data.Data;
        if (args.Length >= 3)
        {
            // A third argument other than instant turns instant completion off for this command,
            // so it is queued. With two arguments, or with a third of instant, the usual rule
            // applies.
            instantComplete = instantComplete && args[2] == "instant";
        }

        if (!instantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        // The count check comes after the delay, so a command that is too short is queued first
        // and only reports the error when it comes back.
        if (args.Length < 2)
        {
            Debug.LogError("pose command is missing tag and pose.");
            return;
        }

        string tag = args[0];
        string pose = args[1];
        // camera is shorthand for Unity's MainCamera tag.
        if (tag.ToLower() == "camera")
        {
            tag = "MainCamera";
        }

        Action setPose = () =>
        {
            // Each active object carrying the tag is visited, and each Animator returned by
            // GetComponentsInChildren gets the trigger and sends PoseChanged from its own object.
            // Inactive objects are skipped.
            foreach (GameObject obj in GameObject.FindGameObjectsWithTag(tag))
            {
                if (!obj.activeInHierarchy)
                    continue;

                foreach (Animator animator in obj.GetComponentsInChildren<Animator>())
                {
                    animator.SetTrigger(pose);
                    EventSystem.DispatchEvent(animator.gameObject, "PoseChanged", new StringEvent(pose));
                }
            }
        };

        if (Instance.RoomWillBeLoaded)
        {
            EventRoutine.Create(Game.GameSession, "PreRoomLoaded", setPose);
        }
        else
        {
            setPose();
        }
    }

    private void OnSetCharacterPose(CommandEventData data)
    {
        bool instantComplete = ShouldInstantComplete;
        string[] args = data.Data;
        if (args.Length >= 3)
        {
            instantComplete = instantComplete && args[2] == "instant";
        }

        if (!instantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        if (args.Length < 2)
        {
            Debug.LogError("pose command is missing initials and pose.");
            return;
        }

        string yarnInitials = args[0];
        string pose = args[1];
        // Acts only when the character has an active node. If the node's instance exists, the
        // trigger fires now; if it is still loading, the trigger is attached to
        // OnAfterCharacterLoadedReset; otherwise the command does nothing.
        CharacterSettings character = Settings.GetCharacterSettings(yarnInitials);
        if (character && character.ActiveNode != null)
        {
            Action<NodeInfo> setPose = (info) =>
            {
                // The closure reads ActiveNode again when it runs instead of using its argument,
                // so a deferred call uses whatever node the character occupies by then.
                Animator animator = character.ActiveNode.CharacterInstance.GetComponentInChildren<Animator>();
                animator.SetTrigger(pose);
                EventSystem.DispatchEvent(animator.gameObject, "PoseChanged", new StringEvent(pose));
            };

            if (character.ActiveNode.CharacterInstance)
            {
                setPose(character.ActiveNode);
            }
            else if (character.ActiveNode.IsCharacterLoading)
            {
                character.ActiveNode.OnAfterCharacterLoadedReset += setPose;
            }
        }
    }

    private void OnSetNodePose(CommandEventData data)
    {
        bool instantComplete = ShouldInstantComplete;
        string[] args = data.Data;
        if (args.Length >= 3)
        {
            instantComplete = instantComplete && args[2] == "instant";
        }

        if (!instantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        if (args.Length < 2)
        {
            Debug.LogError("pose command is missing initials and pose.");
            return;
        }

        string nodeName = args[0];
        string pose = args[1];
        // The boolean result is ignored; only the out value is checked below.
        TryGetCharacterNode(nodeName, out NodeInfo node);
        if (node != null && node.Character != null)
        {
            Action<NodeInfo> setPose = (info) =>
            {
                Animator animator = info.CharacterInstance.GetComponentInChildren<Animator>();
                animator.SetTrigger(pose);
                EventSystem.DispatchEvent(animator.gameObject, "PoseChanged", new StringEvent(pose));
            };

            if (node.CharacterInstance)
            {
                setPose(node);
            }
            else if (node.IsCharacterLoading)
            {
                node.OnAfterCharacterLoadedReset += setPose;
            }
        }
        else if (node != null)
        {
            // A node with no character gets the trigger on an Animator found on the node itself,
            // if there is one, and no PoseChanged event is sent.
            Animator animator = node.Node.GetComponentInChildren<Animator>();
            if (animator)
            {
                animator.SetTrigger(pose);
            }
        }
    }

    private void OnClearNodeCommand(CommandEventData data) => Delayable(new Command((data) =>
    {
        string[] args = data.Data;
        // The first argument is a comma list of node names; with no arguments, Center is cleared.
        // Example: clear Left,Right instant clears both nodes with instant set.
        string[] nodes = args.Length < 1 ? new string[] { "Center" } : args[0].Split(',');

        bool instant = false;
        bool clearByType = false;
        bool clearStoredInfo = true;
        CharacterNode.NodeType type = CharacterNode.NodeType.DialogueNode;

        for (int i = 1; i < args.Length; i++)
        {
            // A bare instant counts as true. Every other argument needs the name=value form, and
            // anything else is skipped.
            if (args[i] == "instant")
            {
                instant = true;
                continue;
            }

            string[] split = args[i].Split('=');
            if (split.Length != 2)
                continue;

            string param = split[1].Trim();
            string name = split[0].Trim().ToLower();
            if (name == "instant")
            {
                // TryParse writes false when the text is not a boolean, so instant=maybe turns
                // instant off.
                Boolean.TryParse(param.ToLower(), out instant);
            }
            else if (name == "type")
            {
                clearByType = true;
                // Enum.Parse here is case-sensitive and throws for an unknown name, so a misspelt
                // type stops the command before anything is cleared.
                type = (CharacterNode.NodeType)Enum.Parse(typeof(CharacterNode.NodeType), param);
            }
            else if (name == "clearstoredinfo")
            {
                Boolean.TryParse(param.ToLower(), out clearStoredInfo);
            }
        }

        Action clear = null;
        // The word all clears all nodes, or all nodes of the given type when a type tag was read.
        if (nodes[0].ToLower() == "all")
        {
            if (clearByType)
            {
                clear = () => ClearAllNodesOfType(type, instant, true, true);
            }
            else
            {
                clear = () => ClearAllNodes(instant, true);
            }
        }
        else
        {
            foreach (var node in nodes)
            {
                // Each pass adds another delegate to the multicast Action. The foreach variable is
                // fresh on each iteration, so each delegate clears its own node.
                clear += () => ClearNode(node, instant, true, clearStoredInfo);
            }
        }

        if (Instance.RoomWillBeLoaded)
        {
            EventRoutine.Create(Game.GameSession, "PreRoomLoaded", clear);
        }
        else
        {
            clear();
        }
    }))(data);

    private void OnSetAlphaCommand(CommandEventData data) => Delayable(MinParamaters("setAlpha", 2, "setAlpha command is missing character initials and alpha value.", (data) =>
    {
        string yarnInitials = data.Data[0];
        // An alpha that cannot be parsed becomes 1. The fade takes half a second unless a duration
        // is given; instant=true forces 0, and instant=false keeps the duration.
        float alpha = ParamaterParser.AsFloat(data.Data[1]) ?? 1;
        float duration = .5f;
        foreach (var tag in data.Data.Skip(2))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "duration":
                    duration = ParamaterParser.AsFloatTagged(tag) ?? duration;
                    break;
                case "instant":
                    duration = (ParamaterParser.AsBoolTagged(tag) ?? false) ? 0 : duration;
                    break;
                default:
                    WarnName("setAlpha", tag);
                    break;
            }
        }
        SetCharacterAlpha(yarnInitials, alpha, duration);
    }))(data);

    private void OnSetColorCommand(CommandEventData data) => Delayable(MinParamaters("setColor", 2, "setColor command is missing character initials and color value.", (data) =>
    {
        string yarnInitials = data.Data[0];
        // Parsed with Unity's HTML color rules, so a #-prefixed hex value or a Unity color name is
        // expected.
        ColorUtility.TryParseHtmlString(data.Data[1], out Color color);
        float duration = .5f;
        foreach (var tag in data.Data.Skip(2))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "duration":
                    duration = ParamaterParser.AsFloatTagged(tag) ?? duration;
                    break;
                case "instant":
                    duration = (ParamaterParser.AsBoolTagged(tag) ?? false) ? 0 : duration;
                    break;
                default:
                    WarnName("setColor", tag);
                    break;
            }
        }
        SetCharacterColor(yarnInitials, color, duration);
    }))(data);

    private void OnSetLightingColor(CommandEventData data) => Delayable(MinParamaters("setLightingColor", 1, (data) =>
    {
        var args = data.Data;
        // default picks the current room's own lighting color when the room overrides it, and the
        // global current color otherwise. Any other text is parsed as a color, and a failed parse
        // gives white.
        Color color = args[0].ToLower() == "default" ? (RoomLoader.CurrentRoom.OverrideLightingColor ? RoomLoader.CurrentRoom.LightingColor : GameGlobals.Instance.CurrentLightingColor) : (ParamaterParser.AsColor(args[0]) ?? Color.white);
        float duration = .5f;
        foreach (var tag in args.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "instant":
                    duration = (ParamaterParser.AsBoolTagged(tag) ?? false) ? 0 : duration;
                    break;
                case "duration":
                    duration = ParamaterParser.AsFloatTagged(tag) ?? duration;
                    break;
                default:
                    WarnName("setLightingColor", tag);
                    break;
            }
        }
        // The main camera's OutlinePostProcess blends to the color over the duration.
        Camera.main.GetComponent<OutlinePostProcess>().LerpLightingColor(color, duration);
    }))(data);

    private void OnSetPlayerPref(CommandEventData data) => Delayable(MinParamaters("setPlayerPref", 2, (data) =>
    {
        // Stores the second argument as a string Yarn value under the key named by the first.
        PlayerPrefsManager.Set(data.Data[0], new Yarn.Value(data.Data[1]));
    }))(data);

    /// <summary>
    /// Play a new loop
    ///
    /// If the LoopController is currently restarting, it will abort the restarting loop.
    /// If the LoopController is in the process of transition, the loop switch will still happen after the transition.
    /// </summary>
    private void OnPlayLoop(CommandEventData data)
    {
        Debug.Log("Playloop");

        // Found by the name Unity gives an instantiated copy of the YarnGameUI prefab. Without
        // that object the command only warns and finishes as usual.
        var yarngameui = GameObject.Find("YarnGameUI(Clone)");
        if (yarngameui != null)
        {
            // Keeps the command open; it is finished only from onLoopFinished, after the loop
            // controller reports that it has played.
            data.FinishImmediately = false;
            string next = null, transition = null;
            foreach (string tag in data.Data)
            {
                switch (ParamaterParser.Name(tag))
                {
                    case "next":
                        next = ParamaterParser.AsStringTagged(tag);
                        break;
                    case "transition":
                        transition = ParamaterParser.AsStringTagged(tag);
                        break;
                    default:
                        WarnName("playLoop", tag);
                        break;
                }
            }

            // When the loop/transition has finish playing.
            Action onLoopFinished = () =>
            {
                // Finishes the command, lifts the wait and sends LineStarted, which also ticks
                // this component's delayed queue, before asking for the next page.
                EventSystem.DispatchEvent(Game.GameSession, "CommandFinished", data);

                EventSystem.DispatchEvent(Game.GameSession, "WaitForCommand", new BoolEvent(false));
                EventSystem.DispatchEvent(Game.GameSession, "LineStarted");

                EventSystem.DispatchEvent(Game.GameSession, "TriggerNextPage");
                EventSystem.DispatchEvent(Game.GameSession, "TriggerNextPage");
            };

            // The dialogue waits until onLoopFinished lifts this again.
            EventSystem.DispatchEvent(Game.GameSession, "WaitForCommand", new BoolEvent(true));

            // Filled in by the asynchronous load callbacks; the loop starts only once each
            // requested cue has arrived.
            MusicCue nextLoaded = null, transitionLoaded = null;

            // All actions in this function we want to run exactly once at the start.
            Action loadAndPlay = () =>
            {
                if (next != null)
                {
                    AsyncOperationHandle<MusicCue> nextHandle =
                    AssetManager.Instance.MusicCues.LoadAsset(next, (o) =>
                    {
                        nextLoaded = o.Result;
                        // A callback starts the loop only if the other cue was not requested or
                        // has already arrived, so whichever load finishes last starts it, once.
                        // Example: with next and transition both given and next arriving first,
                        // transitionLoaded is still null, so it waits; the transition callback
                        // then sees nextLoaded and plays both.
                        if (transition == null || transitionLoaded != null)
                            yarngameui.GetComponent<LoopController>().PlayLoop(nextLoaded, onLoopFinished, transitionLoaded);
                    });
                    // An invalid handle means there is no cue of that name; setting next to null
                    // lets the transition callback stop waiting for it.
                    if (!nextHandle.IsValid())
                    {
                        Debug.LogWarning("No music cue of name: " + next);
                        next = null;
                    }
                }

                if (transition != null)
                    if (!AssetManager.Instance.MusicCues.LoadAsset(transition, (o) =>
                    {
                        transitionLoaded = o.Result;
                        if (next == null || nextLoaded != null)
                            yarngameui.GetComponent<LoopController>().PlayLoop(nextLoaded, onLoopFinished, transitionLoaded);
                    }).IsValid())
                    {
                        // Same handling for an unknown transition cue, so the next cue's callback
                        // plays without it.
                        Debug.LogWarning("No music cue of name: " + transition);
                        transition = null;
                    }

                // If we aren't loading anything, just go to the next bit.
                if (next == null && transition == null)
                    yarngameui.GetComponent<LoopController>().PlayLoop(null, onLoopFinished, null);
            };

            // Loading and playing wait for the next page event, so the current page is shown
            // first.
            EventRoutine.Create(Game.GameSession, "NextPage", loadAndPlay, false, true);
        }
        else
            Debug.LogWarning("Attempted run command 'playLoop' without YarnGameUI.");
    }

    private void OnSetVolume(CommandEventData data) => Delayable(new Command((data) =>
    {
        var args = data.Data;
        // Missing or unparsable volumes become 0.5. Example: setVolume 0.8 gives music 0.8 and
        // loop 0.5.
        float gainMusic = args.Length < 1 ? 0.5f : ParamaterParser.AsFloat(args[0]) ?? .5f;
        float gainLoop = args.Length < 2 ? 0.5f : ParamaterParser.AsFloat(args[1]) ?? .5f;

        // Extra arguments are reported, but the first two are still applied.
        if (args.Length > 2)
            Debug.LogWarning("Too many paramaters passed to 'setVolume'");

        if (MusicController.Instance != null)
            MusicController.Instance.FadeVolume(gainMusic, MusicController.Instance.FadeDuration);
        else
            Debug.LogWarning("Attempted to setVolume when no MusicController instance exists.");
        var yarngameui = GameObject.Find("YarnGameUI(Clone)");
        if (yarngameui)
            yarngameui.GetComponent<LoopController>().Volume = gainLoop;
    }))(data);

    private void OnResetName(CommandEventData data) => Delayable(MinParamaters("resetName", 1, (data) =>
    {
        var args = data.Data;
        var character = Settings.GetCharacterSettings(args[0]);
        if (character != null)
        {
            // Restores the names of the character given by initials; unknown initials only log a
            // warning.
            character.ResetNamesToDefault();
        }
        else
        {
            Debug.LogWarningFormat("Could not find character with yarn initials '{0}'", args[0]);
        }
    }))(data);

    private void OnConfetti(CommandEventData data) => Delayable(new Command((data) =>
    {
        float angle = -45;
        float force = 80;
        Vector3 Position = new Vector3(18.42f, -6.11f, 0f);
        // Without a position tag the confetti uses the fixed default point. position= names a
        // character node whose world position is used instead, and an unknown node keeps the
        // default.
        foreach (var tag in data.Data)
        {
            switch (ParamaterParser.Name(tag))
            {
                case "position":
                    string nodeString = ParamaterParser.AsStringTagged(tag);
                    if (TryGetCharacterNode(nodeString, out var node))
                    {
                        Position = node.NodePos.position;
                    }
                    else
                    {
                        Debug.LogWarningFormat("Could not find character node of name '{0}'.", nodeString);
                    }
                    break;
                case "angle":
                    angle = ParamaterParser.AsFloatTagged(tag) ?? angle;
                    break;
                case "force":
                    force = ParamaterParser.AsFloatTagged(tag) ?? force;
                    break;
                default:
                    WarnName("confetti", tag);
                    break;
            }
        }
        ConfettiEmitterController.Confetti(angle, force, Position);
    }))(data);

    private void OnMove(CommandEventData data) => Delayable(MinParamaters("move", 2, (data) =>
    {
        var yarn_initials = data.Data[0];
        var target_node = data.Data[1];
        string pose = null;
        bool? flip_x = null;
        foreach (var tag in data.Data.Skip(2))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "pose":
                    pose = ParamaterParser.AsStringTagged(tag);
                    break;
                case "flipx":
                    flip_x = ParamaterParser.AsBoolTagged(tag) ?? flip_x;
                    break;
                default:
                    WarnName("move", tag);
                    break;
            }
        }
        // Move character until after their room will be loaded
        if (Instance.RoomWillBeLoaded)
        {
            EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () => { MoveCharacter(yarn_initials, target_node, flip_x, pose); });
        }
        else
        {
            MoveCharacter(yarn_initials, target_node, flip_x, pose);
        }
    }))(data);

    private void OnSetOnClick(CommandEventData data) => Delayable(MinParamaters("setOnClick", 3, (data) =>
    {
        // Needs three raw elements. The first names the variable, and the third is evaluated by
        // the dialogue manager at command time, with the result stored. The second raw element is
        // not read.
        string variableName = data.DataRaw.ElementAt(0);
        // Set the variable with the name of the first variable to the result of the second variable at statement execution time
        var value = DialogueManager.Instance.ExecuteStatement(data.DataRaw.ElementAt(2));

        VariableStorage.SetVariable(variableName, value);
        Debug.Log($"Set variable '{variableName}' to {value.ToStringDebug()}");
    }))(data);

    private void OnSetPortrait(CommandEventData data) => Delayable(MinParamaters("setPortrait", 1, (data) =>
    {
        // Shows the portrait face named by the first argument; clearPortrait below removes it.
        PortraitLogic.Instance.SetFace(data.Data[0]);
    }))(data);

    private void OnClearPortrait(CommandEventData data) => Delayable(new Command((data) =>
    {
        PortraitLogic.Instance.ClearFace();
    }))(data);

    private void OnFlipxOn(CommandEventData data) => Delayable(MinParamaters("flipxOn", 1, (data) =>
    {
        // flipxOn and flipxOff set the flip of the character given by initials to a fixed value.
        SetCharacterFlipX(data.Data[0], true);
    }))(data);

    private void OnFlipxOff(CommandEventData data) => Delayable(MinParamaters("flipxOff", 1, (data) =>
    {
        SetCharacterFlipX(data.Data[0], false);
    }))(data);

    private void OnUpdatePersistentCommand(CommandEventData data) => Delayable(MinParamaters("updatePersistent", 1, (data) =>
    {
        string yarnInitials = data.Data[0];
        string node = null;
        bool instant = false;
        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "instant":
                    instant = ParamaterParser.AsBoolTagged(tag) ?? instant;
                    break;
                case "node":
                    node = ParamaterParser.AsStringTagged(tag);
                    break;
                default:
                    WarnName("updatePersistent", tag);
                    break;
            }
        }
        CharacterSettings settings = Settings.GetCharacterSettings(yarnInitials);
        if (settings)
        {
            // Without a node tag, all of the character's persistent poses are set up again; with
            // one, only the poses at that node.
            if (string.IsNullOrEmpty(node))
            {
                settings.SetupPoses(instant);
            }
            else
            {
                settings.SetupPosesAtNode(node, instant);
            }
        }
    }))(data);

    private void OnOpenShop(CommandEventData data) => Delayable(MinParamaters("openShop", 1, (data) =>
    {
        ShopUI.OpenShop(data.Data[0]);
    }))(data);

    private void OnAddItem(CommandEventData data) => Delayable(MinParamaters("addItem", 1, (data) =>
    {
        Instance.AddOrRemoveItem(data, true);
    }))(data);

    private void OnRemoveItem(CommandEventData data) => Delayable(MinParamaters("removeItem", 1, (data) =>
    {
        Instance.AddOrRemoveItem(data, false);
    }))(data);

    private void AddOrRemoveItem(CommandEventData data, bool adding)
    {
        List<string> objectNames = new List<string>();
        int count = 1;
        var label = "Player";
        // The loop runs over every argument, the first one included. label defaults to Player and
        // count to 1.
        foreach (var tag in data.Data)
        {
            switch (ParamaterParser.Name(tag))
            {
                case "label":
                    label = ParamaterParser.AsStringTagged(tag);
                    break;
                case "count":
                    count = ParamaterParser.AsIntTagged(tag) ?? count;
                    break;
                case "array":
                    // array names a Yarn array whose entries become the object list; an array that
                    // cannot be found is skipped.
                    var nameArray = YarnArrayStorage.GetYarnArrayFromName(ParamaterParser.AsStringTagged(tag));

                    if (nameArray == null)
                        break;

                    nameArray.ForEach(o => objectNames.Add(o.AsString));
                    break;
                default:
                    WarnName("addItem/removeItem", tag);
                    break;
            }
        }

        // The first argument is the object only when no array supplied names. Example: addItem
        // Apple count=3 adds three Apple to Player. With array=Loot and Loot holding entries,
        // Apple is ignored and each listed name gets a count of 3.
        if (objectNames.Count == 0)
        {
            objectNames = new List<string>() { data.Data[0] };
        }

        foreach (var item in objectNames)
        {
            if (adding)
            {
                InventoryManager.AddItem(item, count, label);
            }
            else
            {
                InventoryManager.RemoveItem(item, count, label);
            }
        }

    }

    private void OnQueueDialogue(CommandEventData data) => Delayable(MinParamaters("queueDialogue", 1, (data) =>
    {
        // A comma list of nodes, each handed to StartDialogue in list order with both flags set to
        // true.
        foreach (var node in data.Data[0].Split(','))
        {
            DialogueManager.Instance.StartDialogue(node, true, true);
        }
    }))(data);

    private void OnEndDate(CommandEventData data)
    {
        // Adds endDates and then, through clearDate, clearDates to the same data, so the pickDate
        // handler ends and clears the dates; the same data then goes to passTime.
        data.CommandText += " endDates=true";
        data.GetCommandAndData();
        OnClearDate(data);
        OnPassTimeCommand(data);
    }

    private void OnClearDate(CommandEventData data)
    {
        // Adds clearDates so pickDate drops the dates instead of picking.
        data.CommandText += " clearDates=true";
        data.GetCommandAndData();
        OnPickDate(data);
    }

    private void OnPickDate(CommandEventData data) => Delayable(MinParamaters("pickDate", 1, (data) =>
    {
        // The first argument is a comma list of initials. For each character, cleardates takes
        // priority, then a named date, then a fresh pick.
        string[] characters = data.Data[0].Split(',');
        bool endDates = false;
        bool clearDates = false;
        bool overrideExisting = true;
        string date = null;
        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "override":
                    overrideExisting = ParamaterParser.AsBoolTagged(tag) ?? overrideExisting;
                    break;
                case "cleardates":
                    clearDates = ParamaterParser.AsBoolTagged(tag) ?? clearDates;
                    break;
                case "enddates":
                    endDates = ParamaterParser.AsBoolTagged(tag) ?? endDates;
                    break;
                case "date":
                    date = ParamaterParser.AsStringTagged(tag);
                    break;
                default:
                    WarnName("pickDate", tag);
                    break;
            }
        }

        foreach (var yarnInitials in characters)
        {
            if (clearDates)
            {
                Instance.ClearDateOnCharacter(yarnInitials, endDates);
            }
            else if (!string.IsNullOrEmpty(date))
            {
                CharacterSettings character = Settings.GetCharacterSettings(yarnInitials);
                if (character)
                {
                    character.PickDateByName(date);
                }
            }
            else
            {
                Instance.PickDateOnCharacter(yarnInitials, overrideExisting);
            }
        }
    }))(data);

    private void StartDateOnCharacter(string yarnInitials)
    {
        CharacterSettings character = Settings.GetCharacterSettings(yarnInitials);
        // Starts the current date only when the character has one.
        if (character && character.CurrentDate)
        {
            character.CurrentDate.Start();
        }
    }

    private void PickDateOnCharacter(string yarnInitials, bool overrideExisting = true)
    {
        CharacterSettings character = Settings.GetCharacterSettings(yarnInitials);
        if (character)
        {
            // A new date is picked when there is none, or when overriding. Example: override=false
            // keeps a date the character already has.
            if (!character.CurrentDate || character.CurrentDate && overrideExisting)
            {
                character.PickNewDate();
            }
        }
    }

    private void ClearDateOnCharacter(string yarnInitials, bool endDates = false)
    {
        CharacterSettings character = Settings.GetCharacterSettings(yarnInitials);
        if (character && character.CurrentDate)
        {
            // End runs only for endDates; in both cases the date reference is dropped.
            if (endDates)
                character.CurrentDate.End();
            character.CurrentDate = null;
        }
    }

    private void OnStartDate(CommandEventData data) => Delayable(MinParamaters("startDate", 1, "startDate command is missing yarn initials.", (data) =>
    {
        string yarnInitials = data.Data[0];
        Instance.StartDateOnCharacter(yarnInitials);
    }))(data);

    private void OnPickDates(CommandEventData data) => Delayable(new Command((data) =>
    {
        // All characters get a new date, with no override check.
        foreach (CharacterSettings character in CharacterSettings.AllCharacters)
        {
            character.PickNewDate();
        }
    }))(data);

    private void OnPreGameLoaded(EventData obj)
    {
        // Triggers from the session being left are disconnected before a saved game is loaded;
        // OnGameLoaded later restores the saved ones.
        ClearYarnTriggers();
    }

    private void SetBlur(CommandEventData data, bool setBlurOn)
    {
        bool endWithDialogue = false;
        bool instant = false;
        foreach (var tag in data.Data)
        {
            switch (ParamaterParser.Name(tag))
            {
                case "instant":
                    instant = ParamaterParser.AsBoolTagged(tag) ?? instant;
                    break;
                case "endwithdialogue":
                    endWithDialogue = ParamaterParser.AsBoolTagged(tag) ?? endWithDialogue;
                    break;
                default:
                    WarnName("setBlurOn/setBlurOff", tag);
                    break;
            }
        }
        WorldManager.Instance.SetBlur(setBlurOn, instant);
        if (endWithDialogue)
        {
            // A routine on DialogueClosed turns the blur off, without the instant flag, when the
            // dialogue closes.
            EventRoutine.Create(Game.GameSession, "DialogueClosed", () => WorldManager.Instance.SetBlur(false, false), false);
        }
    }

    private void SetDesaturation(CommandEventData data, bool setDesaturationOn)
    {
        // Drives the Desaturation bool on the main camera's Animator; the command's arguments are
        // not read.
        Camera.main.GetComponent<Animator>().SetBool("Desaturation", setDesaturationOn);
    }

    private void OnSetBlurOn(CommandEventData data) => Delayable(new Command((data) =>
    {
        SetBlur(data, true);
    }))(data);

    private void OnSetBlurOff(CommandEventData data) => Delayable(new Command((data) =>
    {
        SetBlur(data, false);
    }))(data);

    private void OnSetDesaturationOn(CommandEventData data) => Delayable(new Command((data) =>
    {
        SetDesaturation(data, true);
    }))(data);

    private void OnSetDesaturationOff(CommandEventData data) => Delayable(new Command((data) =>
    {
        SetDesaturation(data, false);
    }))(data);

    private void OnPassTimeCommand(CommandEventData data) =>
        DelayableCallback(new Command((data) =>
        {
            // The callback pass raised TimeWillPass while the command waited; the body lowers it
            // before doing anything else.
            Instance.TimeWillPass = false;

            string room = null;
            float duration = 0.75f;
            bool hideUI = false;

            foreach (var tag in data.Data)
            {
                switch (ParamaterParser.Name(tag))
                {
                    case "room":
                        string nextRoom = ParamaterParser.AsStringTagged(tag);
                        // A room of 0 or an empty value is ignored. Any other room turns the
                        // command into a time-passing room change: passingtime is appended and the
                        // same data goes to the room handler, which performs the whole transition.
                        if (nextRoom == "0" || String.IsNullOrEmpty(nextRoom))
                            break;
                        data.CommandText += " passingtime";
                        data.GetCommandAndData();
                        OnRoomChangeCommand(data);
                        // Returning here skips the plain time progression below, so time passes
                        // only through the room change.
                        return;
                    case "duration":
                        duration = ParamaterParser.AsFloatTagged(tag) ?? duration;
                        break;
                    case "hideui":
                        hideUI = ParamaterParser.AsBoolTagged(tag) ?? hideUI;
                        break;
                    default:
                        WarnName("passTime", tag);
                        break;
                }
            }
            if (string.IsNullOrEmpty(room))
            {
                // ProgressTime is called with no room and the parsed duration, which is 0.75 by
                // default.
                WorldManager.Instance.ProgressTime(room, duration);
            }
        }),
        new Command((info) =>
        {
            Instance.TimeWillPass = true;
        }))(data);

    /// <summary>
    /// Not delayed, so the variables are removed on the first pass. The first argument is a comma
    /// list, and double quotes are trimmed from both ends of each name. Example: remove "$a",$b
    /// removes $a and $b.
    /// </summary>
    private void OnRemoveVariableCommand(CommandEventData data) => MinParamaters("remove", 1, "No variables to remove",
        (data) =>
        {
            string[] variables = data.Data[0].Split(',');
            foreach (var variable in variables)
            {
                VariableStorage.RemoveVariable(variable.Trim(new char[] { '"' }));
            }
        })(data);

    private void OnSetTimeCommand(CommandEventData data) => Delayable(MinParamaters("setTime", 1, "onSetTimeCommand missing time.", (data) =>
    {
        if (Instance.RoomWillBeLoaded)
        {
            // The name is matched to WorldTime without regard to case. An unknown name throws, and
            // when the change is deferred, that happens inside the PreRoomLoaded routine.
            EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () => { WorldManager.Instance.CurrentTime = (WorldManager.WorldTime)Enum.Parse(typeof(WorldManager.WorldTime), data.Data[0], true); });
        }
        else
        {
            WorldManager.Instance.CurrentTime = (WorldManager.WorldTime)Enum.Parse(typeof(WorldManager.WorldTime), data.Data[0], true);
        }

    }))(data);

    private void OnEditPersistentCommand(CommandEventData data) => Delayable(MinParamaters("editPersistent", 2, "editPersistent command is missing yarn initials or node name.", (data) =>
    {
        string yarnInitials = data.Data[0];
        string nodeName = data.Data[1];
        // The node may be written raw or as node=...; here the prefix is stripped. The loop below
        // starts at this same argument, so a node= form is read again by its node case.
        if (nodeName.StartsWith("node="))
        {
            nodeName = nodeName.Remove(0, "node=".Length);
        }
        bool setPose = true;
        bool instant = false;
        bool addIfNotFound = false;
        CharacterSettings character = Settings.GetCharacterSettings(yarnInitials);
        // allowMultiple starts from the character's own setting, and from false when there are no
        // settings.
        bool allowMultiple = character ? character.AllowMultiplePoses : false;
        List<StartDialogueOnInventoryObjectUse.ObjectEventPair> itemDialogues = new List<StartDialogueOnInventoryObjectUse.ObjectEventPair>();
        string pose = null;
        string dialogue = null;
        string conditions = null;
        string id = null;
        NodeTransformation transformation = null;


        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "node":
                    nodeName = ParamaterParser.AsStringTagged(tag);
                    break;
                case "pose":
                    pose = ParamaterParser.AsStringTagged(tag);
                    break;
                case "dialogue":
                    dialogue = ParamaterParser.AsStringTagged(tag);
                    break;
                case "addifnotfound":
                    addIfNotFound = ParamaterParser.AsBoolTagged(tag) ?? addIfNotFound;
                    break;
                case "allowmultiple":
                    allowMultiple = ParamaterParser.AsBoolTagged(tag) ?? allowMultiple;
                    break;
                case "conditions":
                    conditions = ParamaterParser.AsStringTagged(tag);
                    break;
                case "setpose":
                    setPose = ParamaterParser.AsBoolTagged(tag) ?? setPose;
                    break;
                case "instant":
                    instant = ParamaterParser.AsBoolTagged(tag) ?? instant;
                    break;
                case "id":
                    id = ParamaterParser.AsStringTagged(tag);
                    break;
                case "item":
                    var split = ParamaterParser.AsStringTagged(tag).Split('|');
                    var sPair = new StartDialogueOnInventoryObjectUse.ObjectEventPair();
                    sPair.ObjectName = split[0];
                    if (split.Length == 1)
                    {
                        sPair.NodeName = dialogue;
                    }
                    else
                    {
                        sPair.NodeName = split[1];
                    }
                    itemDialogues.Add(sPair);
                    break;
                default:
                    if (NodeTransformation.IsTransformationArgName(ParamaterParser.Name(tag)))
                    {
                        if (transformation == null)
                        {
                            transformation = new NodeTransformation();
                        }
                        transformation.ParseTransformationArg(ParamaterParser.Name(tag), ParamaterParser.AsStringTagged(tag));
                        break;
                    }
                    WarnName("editPersistent", tag);
                    break;
            }
        }

        // The edit is applied only when the character has settings; otherwise the parsed values
        // are dropped without a warning.
        CharacterSettings settings = Settings.GetCharacterSettings(yarnInitials);
        if (settings)
        {
            settings.EditPersistentPose(nodeName, pose, dialogue,
                addIfNotFound, transformation, conditions, setPose, instant, allowMultiple, id, itemDialogues);
        }
    }))(data);

    private void OnEditAddPersistentCommand(CommandEventData data)
    {
        // Forces addIfNotFound to true before running editPersistent on the same data.
        data.CommandText += " addifnotfound=true";
        data.GetCommandAndData();
        OnEditPersistentCommand(data);
    }

    private void OnClearCharacterCommand(CommandEventData data) => Delayable(MinParamaters("clearCharacter", 1, "clearCharacter command is missing yarn initials.", (data) =>
    {
        string yarnInitials = data.Data[0];
        bool instant = false;
        bool clearVariables = true;
        bool clearStoredInfo = true;
        bool resetTransform = true;
        PoseManager.FadeDirection direction = FadeDirection.None;
        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "instant":
                    instant = ParamaterParser.AsBoolTagged(tag) ?? instant;
                    break;
                case "clearvariables":
                    clearVariables = ParamaterParser.AsBoolTagged(tag) ?? clearVariables;
                    break;
                case "clearstoredinfo":
                    clearStoredInfo = ParamaterParser.AsBoolTagged(tag) ?? clearStoredInfo;
                    break;
                case "reset":
                    resetTransform = ParamaterParser.AsBoolTagged(tag) ?? resetTransform;
                    break;
                case "direction":
                    // The direction is parsed without regard to case. An unknown name is skipped,
                    // and the default None stays.
                    if (!Enum.TryParse(ParamaterParser.AsStringTagged(tag), true, out FadeDirection parsedDirection))
                        continue;
                    direction = parsedDirection;
                    break;
                default:
                    WarnName("clearCharacter", tag);
                    break;
            }
        }
        var settings = Settings.GetCharacterSettings(yarnInitials);

        // Clearing happens only for a character that currently stands on a node, and the flip is
        // reset along with it.
        if (settings && settings.ActiveNode != null)
        {
            Action clear = () =>
            {
                settings.ActiveNode.ClearNode(instant, clearVariables, clearStoredInfo, resetTransform, direction);
                SetCharacterFlipX(yarnInitials, false);
            };

            if (Instance.RoomWillBeLoaded)
            {
                EventRoutine.Create(Game.GameSession, "PreRoomLoaded", clear);
            }
            else
            {
                clear();
            }
        }
    }))(data);

    private void OnClearPersistentCommand(CommandEventData data) => Delayable(MinParamaters("clearPersistent", 1, "clearPersistent command is missing yarn initials.", (data) =>
    {
        string yarnInitials = data.Data[0];
        bool all = false;
        bool clearCurrent = false;
        bool instant = false;

        string[] nodes = new string[] { };
        string[] ids = new string[] { };
        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "all":
                    all = ParamaterParser.AsBoolTagged(tag) ?? all;
                    break;
                case "instant":
                    instant = ParamaterParser.AsBoolTagged(tag) ?? instant;
                    break;
                case "nodes":
                case "node":
                    if (ParamaterParser.AsStringTagged(tag) == "all")
                        all = true;
                    else
                        nodes = ParamaterParser.AsStringTagged(tag).Split(',');
                    break;
                case "clearcurrent":
                    clearCurrent = ParamaterParser.AsBoolTagged(tag) ?? clearCurrent;
                    break;
                case "ids":
                    ids = ParamaterParser.AsStringTagged(tag).Split(',');
                    break;
                default:
                    // An argument that is not a known tag is taken as a comma list of node names;
                    // a later one replaces an earlier one.
                    nodes = tag.Split(',');
                    break;
            }
        }
        // With no node names at all, all of the character's persistent poses are cleared. Example:
        // clearPersistent MK clears them all, while clearPersistent MK Left,Right removes only the
        // poses at those two nodes.
        if (nodes.Length == 0)
        {
            all = true;
        }
        CharacterSettings settings = Settings.GetCharacterSettings(yarnInitials);
        if (settings)
        {
            if (all)
            {
                settings.ClearPersistentPoses();
            }
            else
            {
                settings.RemovePersistentPoses(nodes, clearCurrent);
                settings.RemovePersistentPosesById(ids, clearCurrent);
            }
        }
    }))(data);

    private void OnTriggerCommand(CommandEventData data) => Delayable(MinParamaters("trigger", 1, (data) =>
    {
        // Fires the named trigger directly, whatever events it listens for; a trigger with
        // RemoveOnTrigger set then asks to be removed.
        if (TriggerMap.TryGetValue(data.Data[0], out YarnTrigger t))
        {
            t.Trigger();
        }
        else
        {
            Debug.LogWarning("No trigger of name: " + data.Data[0]);
        }
    }))(data);

    /// <summary>
    /// Takes the raw arguments '<name>, <triggerData>', followed by optional tags.
    /// </summary>
    private void OnYarnTriggerCommand(CommandEventData data) => Delayable(MinParamaters("yarnTrigger", 2, (data) =>
    {
        // Example: yarnTrigger after_talk TalkNode triggerevents=DialogueClosed creates a YarnNode
        // trigger that starts TalkNode on the next DialogueClosed and then removes itself.
        string[] dat = data.Data;
        string name = dat[0];
        string trigger = dat[1];
        TriggerType type = TriggerType.YarnNode;
        bool removeOnTrigger = true;
        string[] removeEvents = null;
        string[] triggerEvents = null;

        foreach (var tag in dat.Skip(2))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "triggerevents":
                    triggerEvents = ParamaterParser.AsStringTagged(tag).Split(',');
                    break;
                case "removeevents":
                    removeEvents = ParamaterParser.AsStringTagged(tag).Split(',');
                    break;
                case "type":
                    // Type names are matched without regard to case. An unknown one throws, and no
                    // trigger is created.
                    type = (TriggerType)Enum.Parse(typeof(TriggerType), ParamaterParser.AsStringTagged(tag), true);
                    break;
                case "removeontrigger":
                    removeOnTrigger = ParamaterParser.AsBoolTagged(tag) ?? removeOnTrigger;
                    break;
                default:
                    WarnName("yarnTrigger", tag);
                    break;
            }
        }

        var t = new YarnTrigger(name, trigger, type, removeOnTrigger, triggerEvents, removeEvents);

        // This is the mechanism that calls the 't.Connect' functions
        Instance.AddYarnTrigger(t);
    }))(data);

    public void AddYarnTrigger(YarnTrigger trigger)
    {
        // A trigger with the same name is disconnected first, so the replaced one stops listening;
        // the new one is connected and then stored under the name.
        if (TriggerMap.TryGetValue(trigger.Name, out YarnTrigger value))
        {
            value.Disconnect();
        }
        trigger.Connect();
        TriggerMap[trigger.Name] = trigger;
    }


    private void OnRemoveYarnTriggerCommand(CommandEventData data) => Delayable(MinParamaters("removeYarnTrigger", 1, (data) =>
    {
        RemoveYarnTrigger(data.Data[0]);
    }))(data);

    public static void RemoveYarnTrigger(string triggerName)
    {
        // This is the mechanism that calls the 't.Disconnect' functions
        if (TriggerMap.TryGetValue(triggerName, out YarnTrigger t))
        {
            // Disconnects before removing so the trigger's event handlers stop; an unknown name
            // does nothing.
            t.Disconnect();
            TriggerMap.Remove(triggerName);
        }
    }

    private void OnClearYarnTriggersCommand(CommandEventData data) => Delayable(new Command((data) =>
    {
        Instance.ClearYarnTriggers();
    }))(data);

    private void ClearYarnTriggers()
    {
        // All triggers are disconnected before the map is emptied, so none of their event
        // connections outlive their entries.
        foreach (var t in TriggerMap.Values)
            t.Disconnect();
        TriggerMap.Clear();
    }

    private void OnRemoveYarnTrigger(EventData obj)
    {
        // Receives the payload sent by YarnTrigger.RemoveTrigger, so removal from the map always
        // goes through this handler.
        YarnTrigger t = obj as EventData<YarnTrigger>;
        t.Disconnect();
        TriggerMap.Remove(t.Name);
    }

    public static bool TryGetYarnTrigger(string triggerName, out YarnTrigger trigger)
    {
        return TriggerMap.TryGetValue(triggerName, out trigger);
    }

    private void OnStopMusicCommand(CommandEventData data)
    {
        bool instantComplete = ShouldInstantComplete;

        float fadeDuration = 1;

        string[] args = data.Data;
        if (args.Length >= 1)
        {
            // Each argument is checked. The word instant runs the stop on the first pass, and each
            // number becomes the fade duration, with the last one winning; non-numbers are skipped
            // by catching FormatException. Example: stopMusic 2 instant fades out over 2 seconds
            // straight away.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == "instant" && !instantComplete && !data.WasDelayed)
                {
                    instantComplete = true;
                }
                try
                {
                    fadeDuration = float.Parse(args[i]);
                }
                catch (System.FormatException)
                {
                }
            }
        }

        if (!instantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        MusicController.Instance.FadeDuration = fadeDuration;
        // A SetMusic event with a null cue is sent, using the fade duration set just above.
        EventSystem.DispatchEvent(Game.GameSession, "SetMusic", new EventData<MusicCue>(null));
    }

    private void OnSetMusicCommand(CommandEventData data)
    {
        bool instantComplete = ShouldInstantComplete;

        float fadeDuration = 1;

        string[] args = data.Data;
        // With no arguments the command returns without changing anything. The first argument is
        // the cue name, and the words and numbers after it follow the stopMusic rules.
        if (args.Length == 0)
        {
            return;
        }
        if (args.Length >= 2)
        {
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].ToLower() == "instant" && !instantComplete && !data.WasDelayed)
                {
                    instantComplete = true;
                }
                try
                {
                    fadeDuration = float.Parse(args[i]);
                }
                catch (System.FormatException)
                {
                }
            }
        }

        if (!instantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        var fileName = args[0];

        MusicController.Instance.FadeDuration = fadeDuration;
        // The cue is sent from the load callback once it arrives. An invalid handle means there is
        // no cue of that name, and a null cue is sent instead.
        var result = AssetManager.Instance.MusicCues.LoadAsset(fileName,
            (o) => { EventSystem.DispatchEvent(Game.GameSession, "SetMusic", new EventData<MusicCue>(o.Result)); });
        // Delegate does not run AND result.Result == null because someone's been bad and not used the callback method properly.
        if (!result.IsValid())
        {
            Debug.LogWarning("No music cue of name: " + fileName);
            EventSystem.DispatchEvent(Game.GameSession, "SetMusic", new EventData<MusicCue>(null));
        }
    }

    private void OnPlaySoundCommand(CommandEventData data) => Delayable(MinParamaters("playSound", 1, (data) =>
    {
        string fileName = data.Data[0];

        float delay = 0;
        bool endOnNextLine = false;
        int repeat = 1;
        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "delay":
                    delay = ParamaterParser.AsFloatTagged(tag) ?? delay;
                    break;
                case "endonnextline":
                    endOnNextLine = ParamaterParser.AsBoolTagged(tag) ?? endOnNextLine;
                    break;
                case "repeat":
                    repeat = ParamaterParser.AsIntTagged(tag) ?? repeat;
                    break;
                default:
                    WarnName("playSound", tag);
                    break;
            }
        }

        // The cue plays from the load callback with the parsed delay, endonnextline flag and
        // repeat count, which default to 0, false and 1.
        var result = AssetManager.Instance.SoundCues.LoadAsset(fileName, o => o.Result.Play(delay, endOnNextLine, repeat));
        // Delegate does not run AND result.Result == null because someone's been bad and not used the callback method properly.
        if (!result.IsValid())
        {
            Debug.LogWarning("No sound cue of name: " + fileName);
        }
    }))(data);

    private void OnSetNodeFade(CommandEventData data) => Delayable(MinParamaters("setNodeFade", 1, (data) =>
    {
        Debug.Log("Setting node fade");
        string charInitials = data.Data[0];
        NodeInfo info;
        CharacterSettings character = Settings.GetCharacterSettings(charInitials);
        // The first argument is tried as character initials first, using that character's active
        // node; if no character has those initials, it is looked up as a node name. A character
        // whose settings exist but who has no active node stops here with a warning.
        if (character)
        {
            // A character with no active node has no node to set.
            info = character.ActiveNode;
            if (info == null)
            {
                Debug.LogWarning("Could not find node with name: " + charInitials);
                return;
            }
        }
        // If we can't find by initials (it's not a person), then we treat it as a node
        else
        {
            if (!TryGetCharacterNode(charInitials, out info) || info == null)
            {
                Debug.LogWarning("Could not find node with name: " + charInitials);
                return;
            }
        }

        bool resetFadeDirOnEnd = false;
        // Set args to default values from node
        FadeDirection fadeInDir = info.FadeInDirection;
        FadeDirection fadeOutDir = info.FadeOutDirection;
        Type t = typeof(PoseManager.FadeDirection);
        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "in":
                    fadeInDir = (FadeDirection)Enum.Parse(t, ParamaterParser.AsStringTagged(tag), true);
                    break;
                case "out":
                    fadeOutDir = (FadeDirection)Enum.Parse(t, ParamaterParser.AsStringTagged(tag), true);
                    break;
                case "reset":
                    resetFadeDirOnEnd = ParamaterParser.AsBoolTagged(tag) ?? resetFadeDirOnEnd;
                    break;
            }
        }

        Debug.Log("resetFadeDirOnEnd: " + resetFadeDirOnEnd);
        if (resetFadeDirOnEnd)
        {
            // Add a Yarn trigger to reset the fade directions on DialogueClosed
            Debug.Log("Reset for node: Reset_" + info.NodeName);
            // The reset trigger captures the directions before they are overwritten below, which
            // is what lets it restore them. Example: for a node named Left, reset=true adds a
            // Command trigger called Reset_Left; on DialogueClosed it runs setNodeFade Left with
            // the old in and out directions and then removes itself.
            FadeDirection defaultIn = info.FadeInDirection;
            FadeDirection defaultOut = info.FadeOutDirection;
            Debug.Log("Reset Command: " + $"setNodeFade {info.NodeName} in={defaultIn.ToString()} out={defaultOut.ToString()}");
            Instance.AddYarnTrigger(new YarnTrigger("Reset_" + info.NodeName, $"setNodeFade {info.NodeName} in={defaultIn.ToString()} out={defaultOut.ToString()}", TriggerType.Command, true, new string[] { "DialogueClosed" }));
        }

        // Update node direction
        info.FadeInDirection = fadeInDir;
        info.FadeOutDirection = fadeOutDir;
    }))(data);

    private void OnTransformNode(CommandEventData data) => Delayable(MinParamaters("transformNode", 1, (data) =>
    {
        string nodeName = data.Data[0];
        if (!PoseManager.TryGetCharacterNode(nodeName, out var nodeInfo))
        {
            Debug.LogWarning("Could not find node with name: " + nodeName);
            return;
        }
        // The node's transform is the one that moves; a transformation is applied relative to the
        // node's initial transform data.
        Transform nodeTransform = nodeInfo.NodePos;

        bool lerping = false;
        bool reset = true;
        float speed = 1;

        string onFinished = null;

        // Save character position (that means characters will not be translated)
        var oldCharPosition = nodeInfo.IsOccupied ? nodeInfo.CharacterInstance.transform.position : Vector3.zero;

        NodeTransformation transformation = null;

        foreach (var tag in data.Data.Skip(1))
        {
            switch (ParamaterParser.Name(tag))
            {
                case "lerp":
                    lerping = ParamaterParser.AsBoolTagged(tag) ?? lerping;
                    break;
                case "speed":
                    speed = ParamaterParser.AsFloatTagged(tag) ?? speed;
                    break;
                case "reset":
                    reset = ParamaterParser.AsBoolTagged(tag) ?? reset;
                    break;
                case "onfinished":
                    onFinished = ParamaterParser.AsStringTagged(tag) ?? onFinished;
                    break;
                default:
                    if (NodeTransformation.IsTransformationArgName(ParamaterParser.Name(tag)))
                    {
                        if (transformation == null)
                        {
                            transformation = new NodeTransformation();
                        }
                        transformation.ParseTransformationArg(ParamaterParser.Name(tag), ParamaterParser.AsStringTagged(tag));
                        break;
                    }
                    WarnName("transformNode", tag);
                    break;
            }
        }

        // Without any transformation tag the node stays where it is, and only the lerp, speed and
        // finish settings change.
        if (transformation != null)
            transformation.ApplyTransformation(nodeTransform.transform, nodeInfo.Node.InitialTransformData);

        // Move character back to initial position
        if (nodeInfo.IsOccupied)
        {
            // Only an occupied node has a saved character position; for an empty node the zero
            // vector is never used.
            nodeInfo.CharacterInstance.transform.position = oldCharPosition;
        }

        Action onFinishedCall = () =>
        {
            // The onfinished text is run as a dialogue line with its surrounding double quotes
            // trimmed. When the tag is missing, null is passed to UpdatePoseSettings instead of
            // this callback.
            DialogueManager.Instance.ExecuteLine(onFinished.Trim(new char[] { '"' }));
        };

        nodeInfo.UpdatePoseSettings(lerping, speed, string.IsNullOrEmpty(onFinished) ? null : onFinishedCall);
    }))(data);
    #endregion

    private void OnDispatchEventOnClick(CommandEventData data) =>
    Delayable(new Command((data) =>
        {
            // The click variant is the delayed form; dispatchEvent itself sends its event on the
            // first pass.
            Instance.OnDispatchEvent(data);
        }))(data);

    private void OnDispatchEvent(CommandEventData data) => MinParamaters("dispatchEvent", 1, "No event specified to be dispatched.", (data) =>
    {
        var dat = data.Data;

        // waitRoomLoad is honoured only as the exact second argument of a two-argument command;
        // any other shape sends the event at once.
        if (dat.Length == 2 && dat[1] == "waitRoomLoad")
        {
            Debug.Log("Waiting for room to load");
            if (Instance.RoomWillBeLoaded)
            {
                EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () => { EventSystem.DispatchEvent(Game.GameSession, dat[0]); });
            }
            else
            {
                EventSystem.DispatchEvent(Game.GameSession, dat[0]);
            }
        }
        else
        {
            EventSystem.DispatchEvent(Game.GameSession, dat[0]);
        }
    })(data);

    /// <summary>
    /// Dispatch a ScreenShake event.
    /// Parameters for the ShakeEvent are:
    /// intensity (float) : the amount of shake.
    /// duration (float) : the amount of time the screen shake will last.
    /// horizontal (bool) : whether to shake horizontally.
    /// vertical (bool) : whether to shake vertically.
    /// Intensity and duration are optional.
    /// If horizontal nor vertical is specified, then it will default to shaking in both directions.
    /// If either horizontal or vertical is specified, only that direction will shake.
    /// </summary>
    private void OnScreenShakeCommand(CommandEventData data) => Delayable(new Command((data) =>
    {
        float duration = 0.66f;
        float intensity = 0.8f;
        string dir = "both";

        foreach (var tag in data.Data)
        {
            switch (ParamaterParser.Name(tag))
            {
                case "intensity":
                    intensity = ParamaterParser.AsFloatTagged(tag) ?? intensity;
                    break;
                case "duration":
                    // A number sets the duration, and the word infinite gives an endless shake;
                    // anything else keeps 0.66 seconds.
                    duration = ParamaterParser.AsFloatTagged(tag) ?? (ParamaterParser.AsStringTagged(tag) == "infinite" ? Mathf.Infinity : duration);
                    break;
                case "horizontal":
                    // ?? binds tighter than ?:, so a missing or false value keeps the current
                    // direction, and when both flags are true the later tag wins. Example:
                    // horizontal=true vertical=true shakes vertically only.
                    dir = ParamaterParser.AsBoolTagged(tag) ?? false ? "horizontal" : dir;
                    break;
                case "vertical":
                    dir = ParamaterParser.AsBoolTagged(tag) ?? false ? "vertical" : dir;
                    break;
                default:
                    WarnName("screenShake", tag);
                    break;
            }
        }

        EventSystem.DispatchEvent(Game.GameSession, "ScreenShake", new ShakeOnEvent.ShakeEvent(duration, intensity, dir));
    }))(data);

    private void OnFlash(CommandEventData data) => Delayable(new Command((data) =>
    {
        Debug.Log("Dispatching TriggerFlash.");
        EventSystem.DispatchEvent(Game.GameSession, "TriggerFlash");
    }))(data);

    private void OnSpeakingCommand(CommandEventData data) => Delayable(new Command((data) =>
    {
        string yarnInitials = data.Data[0]; // first thing should be yarn initials.
        string[] args = data.Data;

        // Optional parameters;
        string rename = null;
        Color? color = null;

        string pose = null;
        bool instant = GameGlobals.Instance.DefaultInstantPoseChange;
        bool skipIfSame = false;

        // Parsing is hand-written here. A bare instant turns instant on, and other words without =
        // are skipped.
        for (int i = 1; i < args.Length; i++)
        {
            string s = args[i];
            int index = args[i].IndexOf('=');
            // Can't possibly specify a parameter
            if (index == -1)
            {
                if (s == "instant")
                    instant = true;
                continue;
            }

            string[] split = new string[] { s.Substring(0, index), "" };

            index++; // skip '='
            // The split is at the first = only, so a value may itself contain =. Example:
            // rename=A=B gives the name rename and the value A=B, and color= with nothing after it
            // gives an empty value.
            if (index < s.Length) split[1] = s.Substring(index, s.Length - index);

            // Can't possibly specify a parameter (we want a name and value)
            string param = split[1].Trim();
            if (split.Length != 2)
                continue;

            string name = split[0].Trim().ToLower();
            // Decode parameter into argument with some very simple string parsing
            if (name == "instant")
            {
                Boolean.TryParse(param.ToLower(), out instant);
            }
            else if (name == "pose")
            {
                pose = param;
            }
            else if (name == "skipifsame")
            {
                Boolean.TryParse(param.ToLower(), out skipIfSame);
            }
            else if (name == "rename")
            {
                rename = param;
            }
            else if (name == "color")
            {
                color = ParamaterParser.AsColor(param) ?? color;
            }
        }

        if (!string.IsNullOrEmpty(pose))
        {
            // The pose changes straight away, even while a room change is pending; only the name
            // color, the rename and the speaker choice are deferred.
            SetCharacterPose(yarnInitials, pose, instant, skipIfSame);
        }

        // For the next function, we want to always perform it after the room loads... to be safe...
        Action speakingAction = () =>
        {
            // The settings are looked up when the action runs, so a deferred run sees them as they
            // are after the room has loaded.
            var character = Settings.GetCharacterSettings(yarnInitials);

            if (color.HasValue)
            {
                character.NameColor = color.Value;
            }

            if (rename != null)
            {
                character.Rename(rename);
            }

            SetSpeakingCharacter(character);
        };

        if (Instance.RoomWillBeLoaded)
        {
            EventRoutine.Create(Game.GameSession, "PreRoomLoaded", speakingAction);
        }
        else
        {
            speakingAction();
        }
    }))(data);

    /// <summary>
    /// Set the "???" character yarn initials to the given character yarn initials,
    /// effectively setting the voice to the given character voice.
    /// </summary>
    /// <param name="data"></param>
    private void OnSetMysteryCharacterCommand(CommandEventData data) => Delayable(MinParamaters("setMysteryCharacter", 1, "setMysteryCharacter command is missing character initials.", (data) =>
    {
        var mysteryCharacter = Settings.GetCharacterSettings("???");
        var character = Settings.GetCharacterSettings(data.Data[0]);
        if (character)
        {
            // Only the voice is copied to the ??? settings; when the named character has no
            // settings, nothing changes.
            mysteryCharacter.Voice = character.Voice;
        }
    }))(data);

    /// <summary>
    /// This is somehow dumb. But also necessary because the ???'s speaking style requires a lot more steps
    /// than all the other characters. There's 3 initials at play during the dialogue, so we need to swap out the
    /// yarn initials that we would normally use, and replace it with the ??? variety, while keeping the voice of the
    /// character whose lines are actually being spoken.
    /// </summary>
    /// <param name="data"></param>
    private void OnMysterySpeakingCommand(CommandEventData data)
    {
        OnSetMysteryCharacterCommand(data);
        // A separate speaking ??? command is built so that ??? is shown as the speaker, while the
        // voice copied just before belongs to the real character. Each command goes through its
        // own delay wrapper.
        CommandEventData speakingData = new CommandEventData("speaking ???");
        Instance.OnSpeakingCommand(speakingData);
    }

    private void OnAutosave(CommandEventData data)
    {
        // Don't save while setting instantly
        if (data.Data.Length >= 1 && data.Data[0].ToLower() == "delayed" && !ShouldInstantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }
        // While a room is loading, or about to load, the save waits for RoomLoaded so it is made
        // after the room is in place.
        if (RoomManager.IsRoomBeingLoaded || RoomWillBeLoaded)
        {
            EventRoutine.Create(Game.GameSession, "RoomLoaded", () => SaveGameManager.Autosave(), false);
        }
        else
        {
            SaveGameManager.Autosave();
        }
    }

    private void OnResetState(EventData data)
    {
        // A reset drops both the queued commands and all triggers, so nothing from the old state
        // fires later.
        DelayedCommands.Clear();
        ClearYarnTriggers();
    }

    private void OnUIOn(CommandEventData data)
    {
        bool instantComplete = ShouldInstantComplete;

        // The word instant as the first argument runs the command on the first pass; without it,
        // in normal playback the change waits for the next line.
        if (data.Data.Length >= 1 && data.Data[0].ToLower() == "instant" && !instantComplete && !data.WasDelayed)
        {
            instantComplete = true;
        }

        if (!instantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        EventSystem.DispatchEvent(Game.GameSession, "SetUIVisualsOn");
    }

    private void OnUIOff(CommandEventData data)
    {
        bool instantComplete = ShouldInstantComplete;

        // Same instant rule as uiOn.
        if (data.Data.Length >= 1 && data.Data[0].ToLower() == "instant" && !instantComplete && !data.WasDelayed)
        {
            instantComplete = true;
        }

        if (!instantComplete && !data.WasDelayed)
        {
            DelayCommand(data);
            return;
        }

        EventSystem.DispatchEvent(Game.GameSession, "SetUIVisualsOff");
    }

    private void OnFadeInCommand(CommandEventData data)
    {
        Fade(data, FadeInOut, true);
    }

    private void OnFadeOutCommand(CommandEventData data)
    {
        Fade(data, FadeInOut, false);
    }

    private void OnFadeOutInCommand(CommandEventData data)
    {
        // The fade-in reuses the same data, so color and duration tags apply to both halves.
        void ThenFadeIn()
        { OnFadeInCommand(data); };
        Fade(data, FadeInOut, false, ThenFadeIn);
    }

    private void OnFadeInBelowUICommand(CommandEventData data)
    {
        Fade(data, FadeInOutBelowUI, true);
    }

    private void OnFadeOutBelowUICommand(CommandEventData data)
    {
        Fade(data, FadeInOutBelowUI, false);
    }

    private void OnFadeOutInBelowUICommand(CommandEventData data)
    {
        void ThenFadeIn() { OnFadeInBelowUICommand(data); };
        Fade(data, FadeInOutBelowUI, false, ThenFadeIn);
    }

    private void Fade(CommandEventData data, FadeController controller, bool fadingIn, Action onFadeFinished = null)
    {
        string[] args = data.Data;

        bool instantComplete = ShouldInstantComplete;
        bool wasDelayed = data.WasDelayed;

        // instant as the first argument skips the delay; otherwise the usual one-line delay
        // applies.
        if (args.Length < 1 || args[0].ToLower() != "instant")
        {
            if (!instantComplete && !wasDelayed)
            {
                DelayCommand(data);
                return;
            }
        }

        // Tags are read from all arguments. The initial fade duration and black are the defaults,
        // and both are set on the chosen controller before each fade.
        float duration = FadeController.Instance.InitialFadeDuration;
        Color color = Color.black;
        foreach (var tag in args)
        {
            switch (ParamaterParser.Name(tag))
            {
                case "color":
                    color = ParamaterParser.AsColorTagged(tag) ?? color;
                    break;
                case "duration":
                    duration = ParamaterParser.AsFloatTagged(tag) ?? duration;
                    break;
                default:
                    WarnName("fade", tag);
                    break;
            }
        }

        controller.SetFadeColor(color);
        controller.SetFadeDuration(duration);

        if (fadingIn)
        {
            controller.FadeIn(onFadeFinished);
        }
        else
        {
            controller.FadeOut(onFadeFinished, true);
        }
    }

    private void OnGameLoaded(EventData obj)
    {
        SaveGameManager.SaveFileInfo data = obj as EventData<SaveGameManager.SaveFileInfo>;
        DelayedCommands.Clear();
        RoomWillBeLoaded = false;
        TimeWillPass = false;

        // The saved JSON is applied only after PreRoomLoaded. There, the current triggers are
        // disconnected first, because FromJsonOverwrite calls OnAfterDeserialize, which empties
        // the map without disconnecting and connects the saved triggers. Any other serialized
        // field present in the JSON is overwritten too.
        var jsonString = data.CommandHandlerJSON;

        // Will always happen after PreGameLoaded, so we just have to wait for all scripts to finish loading
        // and for the 'Starting' room to finish loading (PreRoomLoaded)
        EventRoutine.Create(Game.GameSession, "PreRoomLoaded", () =>
        {
            // Disconnect all triggers to remove their old event connections
            foreach (var t in TriggerMap.Values)
                t.Disconnect();

            // Connect to new events
            JsonUtility.FromJsonOverwrite(jsonString, this);
        });
    }

    private void OnLineStarted(EventData obj)
    {
        // Lines that start while dialogue is loading do not count down the queue.
        if (DialogueManager.IsDialogueLoading)
        {
            return;
        }
        for (int i = 0; i < DelayedCommands.Count; i++)
        {
            var info = DelayedCommands[i];
            // Example: an entry queued with a count of 2 by fadeColor's waitline has 1 left after
            // the first LineStarted and runs on the second. FinishImmediately is cleared so
            // OnCommandResult does not finish the re-run, and the index steps back after removal
            // so the next entry is not skipped.
            info.DelayCount--;
            if (info.DelayCount == 0)
            {
                info.FinishImmediately = false;
                OnCommandResult(info);
                DelayedCommands.RemoveAt(i);
                i--;
            }
        }
    }

    private void OnCommandResult(EventData data)
    {
        var commandData = data as CommandEventData;
        // The lookup is exact. A command word that is not registered but matches a character's
        // initials becomes a speaking command built from the whole text. Example: MK pose=happy is
        // run as speaking MK pose=happy.
        if (CommandMap.TryGetValue(commandData.Command, out Command handler))
        {
            handler(commandData);
        }
        // If the command is a character name, send me a speaking data
        else if (Settings.GetCharacterSettings(commandData.Command))
        {
            OnSpeakingCommand(new CommandEventData("speaking " + commandData.CommandText));
        }
        // A command found nowhere is still finished. Handlers that hold the dialogue set
        // FinishImmediately to false and call Finish themselves later.
        if (commandData.FinishImmediately)
        {
            commandData.Finish();
        }
    }

    /// <summary>
    /// Prints values of variables (for debug)
    /// Why is this in CommandHandler?
    /// Because it never instantly completes. :D
    /// </summary>
    /// <param name="data"></param>
    private static void OnPrintCommand(CommandEventData data)
    {
        string[] dat = data.Data;

        Debug.Log("----------- Yarn Print -----------");
        foreach (var s in dat)
        {
            // Arguments that start with $ are printed together with the variable's value; the
            // others are printed as written.
            if (s[0] == '$')
                Debug.Log($"<b>{s}</b>: {VariableStorage.GetVariable(s)?.ToString()}");
            else
                Debug.Log(s);
        }
        Debug.Log("----------------------------------");
    }

    /// <summary>
    /// Set the character that is currently speaking. Used to colour the name of the character.
    /// </summary>
    /// <param name="character">the character.</param>
    private void SetSpeakingCharacter(CharacterSettings character, bool setImmediately = false)
    {
        // A null character is ignored, and the current speaker stays.
        if (character != null)
        {
            DialogueManager.CharacterSpeaking = character;
        }
    }

    private void OnWaitLineCommand(CommandEventData data)
    {
        // Holds the command, and with it the dialogue, until the next page. Then it finishes,
        // lifts the wait and sends LineStarted, which also ticks the delayed queue.
        data.FinishImmediately = false;
        EventSystem.DispatchEvent(Game.GameSession, "WaitForCommand", new BoolEvent(true));
        EventRoutine.Create(Game.GameSession, "NextPage", () =>
        {
            data.Finish();
            EventSystem.DispatchEvent(Game.GameSession, "WaitForCommand", new BoolEvent(false));
            EventSystem.DispatchEvent(Game.GameSession, "LineStarted");
        }, false, true);
    }

    private void OnDelayCommand(CommandEventData data) => MinParamaters("delay", 1, (data) =>
    {
        // A missing, unparsable, zero or negative delay returns at once, and the command finishes
        // as usual. Example: delay 1.5 hidetext=true hides the UI, waits 1.5 seconds on the
        // dialogue manager's action list, shows the UI again and finishes.
        float delay = ParamaterParser.AsFloat(data.Data[0]) ?? 0;
        if (delay <= 0)
            return;

        data.FinishImmediately = false;

        bool hideText = false;
        foreach (var tag in data.Data.Skip(1))
        {
            if (ParamaterParser.Name(tag) == "hidetext")
            {
                hideText = ParamaterParser.AsBoolTagged(tag) ?? hideText;
            }
            else
            {
                WarnName("delay", tag);
            }
        }

        EventSystem.DispatchEvent(Game.GameSession, "WaitForCommand", new BoolEvent(true));

        // The wait runs on the dialogue manager's action sequence, and the callback at its end
        // releases the wait this handler set up.
        var sequence = ActionSystem.Action.Sequence(DialogueManager.Instance.GetActions(), false);
        ActionSystem.Action.Delay(sequence, delay);

        if (hideText)
        {
            EventSystem.DispatchEvent(Game.GameSession, "SetUIVisualsOff");
        }

        ActionSystem.Action.Call(sequence, () =>
        {
            if (hideText)
            {
                EventSystem.DispatchEvent(Game.GameSession, "SetUIVisualsOn");
            }
            EventSystem.DispatchEvent(Game.GameSession, "WaitForCommand", new BoolEvent(false));
            EventSystem.DispatchEvent(Game.GameSession, "LineStarted");
            data.Finish();
        });
    })(data);

    // Can delay multiple times
    private static void DelayCommand(CommandEventData data, int delayCount = 1)
    {
        // DelayCount is the number of started lines that must pass: 1 runs on the next line, 2 on
        // the one after.
        data.DelayCount = delayCount;
        Instance.DelayedCommands.Add(data);
    }

    public static bool TryParseVector3(string vecString, out Vector3 vec)
    {
        // Turns ParamaterParser's nullable result into the Try pattern; on failure vec is the zero
        // vector.
        var value = ParamaterParser.AsVector3(vecString);
        if (value != null)
        {
            vec = value.Value;
            return true;
        }
        else
        {
            vec = default;
            return false;
        }
    }

    public void OnBeforeSerialize()
    {
        // Copies the static map into the serialized list just before this component is written,
        // because static fields are not serialized.
        YarnTriggers = new List<YarnTrigger>(TriggerMap.Values);
    }

    public void OnAfterDeserialize()
    {
        // Entries still in the map are dropped without being disconnected, which is why
        // OnGameLoaded disconnects them first. Each saved trigger is connected as it goes back in,
        // and the list is emptied afterwards so the triggers live only in the map. A null list
        // leaves the map empty.
        TriggerMap.Clear();
        if (YarnTriggers == null)
            return;

        foreach (var t in YarnTriggers)
        {
            TriggerMap[t.Name] = t;
            t.Connect();
        }
        YarnTriggers.Clear();
    }

    private void OnDestroy()
    {
        // The static map outlives this object, so its triggers are disconnected and removed when
        // the handler is destroyed.
        YarnTriggers.Clear();
        ClearYarnTriggers();
    }

    /// <summary>
    /// Serializable so it can travel in the saved JSON through YarnTriggers. All of its state is in
    /// public fields; event connections are not part of that state, so Connect has to make them
    /// again after loading.
    /// </summary>
    [Serializable]
    public class YarnTrigger
    {
        public string Name;
        public TriggerType Type;
        public string[] TriggerEventNames;
        public string[] RemoveEventNames;
        /// <summary>
        /// The meaning depends on Type: a dialogue node name, an event name, or a full command
        /// line.
        /// </summary>
        public string TriggerData;
        public bool RemoveOnTrigger = true;

        /// <summary>
        /// Only the name and the data are required. The defaults give a dialogue-node trigger that
        /// removes itself after firing and listens to no events.
        /// </summary>
        public YarnTrigger(string name, string triggerData, TriggerType type = TriggerType.YarnNode, bool removeOnTrigger = true, string[] triggerEventNames = null, string[] removeEventNames = null)
        {
            Name = name;
            Type = type;
            RemoveOnTrigger = removeOnTrigger;
            TriggerEventNames = triggerEventNames;
            RemoveEventNames = removeEventNames;
            TriggerData = triggerData;
        }

        public void Connect()
        {
            // Each trigger event calls Trigger, and each remove event removes the trigger without
            // firing it; a null array means none of that kind.
            if (TriggerEventNames != null)
            {
                foreach (var eventName in TriggerEventNames)
                    EventSystem.Connect(Game.GameSession, eventName, OnEventFunc);
            }
            if (RemoveEventNames != null)
            {
                foreach (var eventName in RemoveEventNames)
                    EventSystem.Connect(Game.GameSession, eventName, OnRemoveTrigger);
            }
        }

        public void Disconnect()
        {
            // Mirror of Connect using the same arrays, so changing the names between the two calls
            // would leave the old connections in place.
            if (TriggerEventNames != null)
            {
                foreach (var eventName in TriggerEventNames)
                    EventSystem.Disconnect(Game.GameSession, eventName, OnEventFunc);
            }
            if (RemoveEventNames != null)
            {
                foreach (var eventName in RemoveEventNames)
                    EventSystem.Disconnect(Game.GameSession, eventName, OnRemoveTrigger);
            }
        }

        private void OnEventFunc(EventData data)
        {
            Trigger();
        }

        public void Trigger()
        {
            // The log line is written only in debug builds.
            if (Debug.isDebugBuild)
            {
                Debug.Log(string.Format("Yarn Trigger: {0} ({1}))", Name, TriggerData));
            }

            switch (Type)
            {
                case TriggerType.YarnNode:
                    DialogueManager.Instance.StartDialogue(TriggerData, true, true);
                    break;
                case TriggerType.EventSend:
                    EventSystem.DispatchEvent(Game.GameSession, TriggerData);
                    break;
                case TriggerType.Command:
                    // A Command trigger goes through the normal dispatch, so during normal
                    // playback a delayable command run by a trigger is itself queued for the next
                    // line.
                    CommandHandler.Instance.OnCommandResult(new CommandEventData(TriggerData));
                    break;
            }

            // Removal comes after the action and goes through the RemoveYarnTrigger event, which
            // CommandHandler handles.
            if (RemoveOnTrigger)
            {
                RemoveTrigger();
            }
        }

        public void RemoveTrigger()
        {
            // Sent as an event so that CommandHandler disconnects this trigger and drops it from
            // the map.
            EventSystem.DispatchEvent(Game.GameSession, "RemoveYarnTrigger", new EventData<YarnTrigger>(this));
        }

        private void OnRemoveTrigger(EventData data)
        {
            RemoveTrigger();
        }

        [Serializable]
        public enum TriggerType
        {
            YarnNode,
            EventSend,
            Command
        }
    }
}
