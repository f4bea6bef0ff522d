/*
 * Runs Yarn dialogue for the game. It loads Yarn scripts asynchronously, starts nodes by name and
 * steps through the runner's results one at a time, turning each line, option set, command and
 * node completion into an event on DispatchTarget or the game session. If a node is requested
 * while scripts are still loading or another dialogue runs, the request goes into DialogueQueue
 * and starts later: after loading, when a node ends with no successor, or when closing events are
 * sent. Loading a save restores the queue, visited counts and serialized runner state, then
 * resumes once the room has loaded. CommandEventData wraps a command's text and splits it lazily
 * into a command name and processed arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Yarn;
using Debug = UnityEngine.Debug;

public class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at whichever manager awoke last; CommandEventData uses it to
    /// evaluate function-call arguments.
    /// </summary>
    public static DialogueManager Instance;

    [SerializeField] private GameObject _DispatchTarget;
    /// <summary>
    /// Falls back to this component's own GameObject when nothing is assigned; all per-dialogue
    /// events such as LineResult and CommandResult are sent here.
    /// </summary>
    public GameObject DispatchTarget
    {
        get
        {
            if (_DispatchTarget == null)
            {
                _DispatchTarget = gameObject;
            }

            return _DispatchTarget;
        }
        set
        {
            _DispatchTarget = value;
        }
    }
    
    public string DefaultStartNode = "Start";
    /// <summary>
    /// Node names waiting to start, taken from the front; OnGameLoaded replaces the whole list with
    /// the saved one.
    /// </summary>
    public List<string> DialogueQueue = new List<string>();

    public TextAsset[] SourceTexts;
    public bool StartAutomatically = true;
    public List<int> ChoiceResults = new List<int>();
    /// <summary>
    /// Starts true so that StartDialogue only queues requests until OnDialogueLoaded has processed
    /// every script; it is static and nothing here sets it back to true.
    /// </summary>
    public static bool IsYarnTextLoading { get; private set; } = true;

    public VariableStorageManager VariableStorageObject;
    public bool InstantComplete { get; set; }
    /// <summary>
    /// The lazy result sequence from Dialogue.Run or Dialogue.Load; CurrentLine is its enumerator,
    /// advanced once per RunNextLine, and null means there is nothing to step.
    /// </summary>
    private IEnumerable<Yarn.Dialogue.RunnerResult> CurrentDialogue;
    private IEnumerator<Yarn.Dialogue.RunnerResult> CurrentLine;

    public bool IsDialogueRunning { get; private set; }
    public static bool IsDialogueLoading { get; private set;}
    public static CharacterSettings LastCharacterSpeaking { get; private set;}
    
    private static CharacterSettings _CharacterSpeaking = null;
    /// <summary>
    /// The setter saves the previous speaker in LastCharacterSpeaking, toggles the name box,
    /// announces the speaker's name and settings, and applies the speaker's default font style and
    /// color only when the matching GameGlobals switch is on.
    /// </summary>
    public static CharacterSettings CharacterSpeaking 
    {
        get
        {
            return _CharacterSpeaking;
        }
        set
        {
            LastCharacterSpeaking = _CharacterSpeaking;
            _CharacterSpeaking = value;
            if (value && value.ShowNameBox == false)
            {
                EventSystem.DispatchEvent(Game.GameSession, "HideCharacterName");
            }
            else
            {
                EventSystem.DispatchEvent(Game.GameSession, "ShowCharacterName");
            }
            EventSystem.DispatchEvent(Game.GameSession, "CharacterSpeaking",
                new StringEvent(value.FullName));
            
            EventSystem.DispatchEvent(Game.GameSession, "CharacterSpeakingInfo",
                new EventData<CharacterSettings>(value));

            if (GameGlobals.Instance.UseCharacterTextStyle)
            {
                TextBoxProController.Instance.TextComp.fontStyle = value.DefaultDialogueStyle;
            }

            if (GameGlobals.Instance.UseCharacterTextColor)
            {
                TextBoxProController.Instance.TextComp.color = value.DefaultDialogueColor;
            }
        }
    }
    
    public static NodeType LastNodeType { get; private set;}

    /// <summary>
    /// Returns an empty string when the runner has no current node and the UI is off; otherwise it
    /// caches Dialogue.currentNode whenever the stored name is empty, so a name cleared to "" is
    /// refilled from the runner on the next read.
    /// </summary>
    public string CurrentNodeName
    {
        get
        {
            if (string.IsNullOrEmpty(Dialogue.currentNode))
            {
                if (!UIVisibilityController.IsUIOn)
                {
                    return "";
                }
            }

            if (string.IsNullOrEmpty(_CurrentNodeName))
            {
                _CurrentNodeName = Dialogue.currentNode;
            }
            return _CurrentNodeName;
        }
        private set
        {
            _CurrentNodeName = value;
        }
    }
    private string _CurrentNodeName;


    /// <summary>
    /// Counts Execute* calls in progress; RunNextLine ends the dialogue on exhausted content only
    /// when this is zero.
    /// </summary>
    private int ExecutionDepth;

    private Yarn.Dialogue _Dialogue;

    /// <summary>
    /// Built on first access from whatever VariableStorageObject holds at that moment; later
    /// changes to that field do not reach the existing runner.
    /// </summary>
    public Yarn.Dialogue Dialogue
    {
        get
        {
            if (_Dialogue == null)
            {
                _Dialogue = new Yarn.Dialogue(VariableStorageObject);

                _Dialogue.LogDebugMessage = Debug.Log;
                _Dialogue.LogErrorMessage = Debug.LogError;
            }

            return _Dialogue;
        }
    }

    /// <summary>
    /// If the variable storage is missing, the method logs an error and skips the library import
    /// and every event subscription, leaving this manager deaf to all dialogue events.
    /// </summary>
    void Awake()
    {
        Instance = this;
        LastNodeType = NodeType.NodeComplete;

        if (VariableStorageObject == null)
        {
            Debug.LogError("Variable storage was not set! Can't run the dialogue!");
            return;
        }
        
        Dialogue.library.ImportLibrary(YarnLibrary.Instance);
        
        EventSystem.Connect(Game.GameSession, "StartDialogue", OnStartDialogue);
        EventSystem.Connect(Game.GameSession, "EndDialogue", OnEndDialogue);
        
        EventSystem.Connect(gameObject, "StartDialogue", OnStartDialogue);
        EventSystem.Connect(gameObject, "PostRunLine", OnRunNextLine);
        EventSystem.Connect(gameObject, "OptionPicked", OnOptionPicked);
        
        EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
        EventSystem.Connect(Game.GameSession, "ResetState", OnEndDialogue);
        
        // Called at startup so listeners begin in the closed state; if the inspector filled
        // DialogueQueue, its front entry is passed to StartDialogue, which re-queues it at the
        // back because texts are still loading.
        SendDialogueClosedEvents();
    }

    private void Start()
    {
        
        // Adds one to the shared loading counter per Yarn script; OnDialogueLoaded subtracts one
        // per handle whether that handle succeeded or failed.
        AssetManager.OtherAssetsLoading += AssetManager.Instance.YarnScripts.Count;
        StartCoroutine(AssetManager.Instance.YarnScripts.LoadAllAssetsRoutine(
            op => StartCoroutine(OnDialogueLoaded(op))));
        
    }

    /// <summary>
    /// Loads each successful text under its asset name and yields one frame between texts unless
    /// instant is set. It then clears the loading flag, dispatches AllTextsLoaded and starts only
    /// the first queued node. For example, with a queue of [A, B], A starts and B waits until A's
    /// dialogue closes.
    /// </summary>
    private IEnumerator OnDialogueLoaded(
        UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<TextAsset>[] texts, bool instant = false)
    {
        foreach (var t in texts)
        {
            if (t.Status ==
                UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
            {
                Dialogue.LoadString(t.Result.text, t.Result.name);
            }
            else
            {
                Debug.LogError("Failed to load text " + t.DebugName + ".");
            }

            AssetManager.OtherAssetsLoading--;
            
            if (!instant) yield return null;
        }

        IsYarnTextLoading = false;
        EventSystem.DispatchEvent(Game.GameSession, "AllTextsLoaded");
        
        if (DialogueQueue.Count > 0)
        {
            string queued = DialogueQueue.Front();
            DialogueQueue.RemoveAt(0);
            StartDialogue(queued);
        }
    }


    /// <summary>
    /// All Execute* wrappers follow one pattern: the depth goes up before the call and down on both
    /// return and exception, so a throwing script cannot leave RunNextLine thinking a nested
    /// execution is still running.
    /// </summary>
    public Value ExecuteRaw(string line)
    {
        ExecutionDepth++;
        Value returnVal;
        try
        {
            returnVal = Dialogue.ExecuteRaw(line, false, false, OnCommandResult);
        }
        catch (Exception e)
        {
            ExecutionDepth--;
            throw e;
        }
        
        ExecutionDepth--;
        return returnVal;
    }

    public Value ExecuteLine(string line)
    {
        ExecutionDepth++;
        Value returnVal;
        try
        {
            returnVal = Dialogue.ExecuteLine(line, false, false,OnCommandResult);
        }
        catch (Exception e)
        {
            ExecutionDepth--;
            throw e;
        }
        
        ExecutionDepth--;
        return returnVal;
    }

    /// <summary>
    /// Unlike the other wrappers, this passes no command callback, so any commands the statement
    /// produces are not turned into CommandResult events; CommandEventData uses this to evaluate
    /// arguments.
    /// </summary>
    public Value ExecuteStatement(string statement)
    {
        ExecutionDepth++;
        Value returnVal;
        try
        {
            returnVal = Dialogue.ExecuteStatement(statement, false, false);
        }
        catch (Exception e)
        {
            ExecutionDepth--;
            throw e;
        }

        ExecutionDepth--;
        return returnVal;
    }

    public Value ExecuteNode(string node)
    {
        ExecutionDepth++;
        Value returnVal;
        try
        {
            returnVal = Dialogue.ExecuteNode(node, false, false,OnCommandResult);
        }
        catch (Exception e)
        {
            ExecutionDepth--;
            throw e;
        }

        ExecutionDepth--;
        return returnVal;
    }

    public Value ExecuteExistingNode(string nodeName)
    {
        ExecutionDepth++;
        Value returnVal;
        try
        {
            returnVal = Dialogue.ExecuteExistingNode(nodeName, false, false,OnCommandResult);
        }
        catch (Exception e)
        {
            ExecutionDepth--;
            throw e;
        }

        ExecutionDepth--;
        return returnVal;
    }

    /// <summary>
    /// Handles both EndDialogue and ResetState: closing events are sent first, then node name,
    /// sequence and enumerator are cleared and the dialogue is marked as not running.
    /// </summary>
    private void OnEndDialogue(EventData obj)
    {
        SendDialogueClosedEvents();
        CurrentNodeName = "";
        CurrentDialogue = null;
        CurrentLine = null;
        IsDialogueRunning = false;
    }

    /// <summary>
    /// Records the picked option's index; OnStartDialogue clears the list each time a dialogue is
    /// started by event.
    /// </summary>
    private void OnOptionPicked(EventData obj)
    {
        ChoiceResults.Add((int)(obj as IntegerEvent));
    }

    /// <summary>
    /// Closes any visible dialogue, resets run state, and restores visited-node counts, the queue
    /// and the page number from the save.
    /// </summary>
    public void OnGameLoaded(EventData eventData)
    {
        EventSystem.DispatchEvent(gameObject, "DialogueEnded");
        EventSystem.DispatchEvent(Game.GameSession, "UIOff");
        
        var data = eventData as EventData<SaveGameManager.SaveFileInfo>;
        var info = (SaveGameManager.SaveFileInfo)data;
        
        IsDialogueRunning = false;
        CurrentNodeName = "";
        CurrentDialogue = null;
        CurrentLine = null;

        var lastLine = info.RoomInfoData.LastLine;
        var initials = info.RoomInfoData.CharacterSpeakingInitials;

        Dialogue.visitedNodeCount = info.RoomInfoData.VisitedNodes.ToDictionary();
        DialogueQueue = info.RoomInfoData.DialogueQueue;
        DialogueNavigator.CurrentPage = info.RoomInfoData.CurrentPageNumber;

        // With saved runner state, both flags are raised at once so that StartDialogue queues any
        // request until the deferred restore below has finished after PostRoomLoaded.
        if (!string.IsNullOrEmpty(info.RoomInfoData.SerializedDialogue))
        {
            IsDialogueLoading = true;
            IsDialogueRunning = true;


            EventRoutine.Create(Game.GameSession, Events.PostRoomLoaded,
                () =>
                {
                    if (!string.IsNullOrEmpty(initials))
                    {
                        CharacterSpeaking = Settings.GetCharacterSettings(initials);
                    }

                    // Variable storing is off while the serialized state is reloaded and the saved
                    // step is re-run, so that replay does not write variables again; it is turned
                    // back on right after.
                    Dialogue.storeVariables = false;
                    LoadDialogue(info.RoomInfoData.SerializedDialogue, false);
                    
                    // The enumerator is advanced by a bare MoveNext rather than RunNextLine, so no
                    // LineResult is dispatched; the saved line reaches the navigator through
                    // DialogueLoaded instead.
                    if (info.RoomInfoData.WasPageRunning || info.RoomInfoData.WasNotFinalPage)
                    {
                        CurrentLine.MoveNext();
                    }
                    else
                    {
                        Instance.InstantComplete = true;
                    }

                    Dialogue.storeVariables = true;
                    
                    LastNodeType = info.RoomInfoData.LastNodeType;
                    SerializedBehaviour<SaveAnimationTrigger>.DeserializeObjects(info.SavedAnimationTriggers);
                    
                    
                    // DialogueNavigator stores this saved line and shows it; the loading flag is
                    // cleared only after that handler has run, and the page event follows.
                    EventSystem.DispatchEvent(Game.GameSession, "DialogueLoaded", new StringEvent(lastLine));
                    IsDialogueLoading = false;
                    EventSystem.DispatchEvent(Game.GameSession, "SetPage", 
                        new IntegerEvent(info.RoomInfoData.CurrentPageNumber));
                }, false, false);
        }
        else
        {
            // Without saved dialogue, only InstantComplete is set, so the next node to end closes
            // at once.
            Instance.InstantComplete = true;
        }
    }
    
    public void AddScript(string text)
    {
        Dialogue.LoadString(text);
    }
    
    public void AddScript(TextAsset asset)
    {
        Dialogue.LoadString(asset.text);
    }

    public void ResetDialogue(bool moveNext = true)
    {
        StartDialogue(DefaultStartNode, moveNext);
    }
    
    /// <summary>
    /// A StringEvent payload names the node; any other payload starts DefaultStartNode.
    /// </summary>
    public void OnStartDialogue(EventData eventData)
    {
        ChoiceResults.Clear();
        if (eventData is StringEvent)
        {
            StartDialogue((string)(eventData as StringEvent), true);
        }
        else
        {
            StartDialogue(DefaultStartNode);
        }
    }
    
    /// <summary>
    /// The checks run in a fixed order. While texts load, any name is queued unchecked. After that,
    /// an unknown name logs the available nodes and ends a running dialogue non-instantly. A valid
    /// name arriving while a dialogue runs or loads is queued.
    /// </summary>
    public void StartDialogue(string startNode, bool moveNext = true, bool dispatchEvents = true)
    {
        if (IsYarnTextLoading)
        {
            DialogueQueue.Add(startNode);
            return;
        }                
        
        if (!Dialogue.NodeExists(startNode))
        {
            Debug.LogWarning("No Yarn node named: " + startNode + "\nAvailable nodes:\n" + string.Join("\n", Dialogue.allNodes));
            if (IsDialogueRunning)
            {
                EndDialogue(false);    
            }
            return;
        }

        if (IsDialogueRunning || IsDialogueLoading)
        {
            DialogueQueue.Add(startNode);
            return;
        }
        
        // Stays true until a line result sets it false, so a node that only runs commands ends
        // with EndDialogue(true) and closes immediately, while one that showed a line waits for
        // the next page.
        InstantComplete = true;
        LastNodeType = NodeType.NodeComplete;
        if (dispatchEvents)
        {
            EventSystem.DispatchEvent(Game.GameSession, "UIOn");
            EventSystem.DispatchEvent(DispatchTarget, "DialogueStarted");
            EventSystem.DispatchEvent(Game.GameSession, "DialogueStarted");
        }
        
        NextNode(startNode, moveNext);
    }

    /// <summary>
    /// Restores the runner from serialized JSON and sends the same start events as StartDialogue;
    /// OnGameLoaded passes moveNext false and steps the enumerator itself.
    /// </summary>
    public void LoadDialogue(string json, bool moveNext = true)
    {
        LastNodeType = NodeType.NodeComplete;
        EventSystem.DispatchEvent(Game.GameSession, "UIOn");
        EventSystem.DispatchEvent(DispatchTarget, "DialogueStarted");
        EventSystem.DispatchEvent(Game.GameSession, "DialogueStarted");
        
        InstantComplete = false;
        IsDialogueRunning = true;
        
        CurrentDialogue = Dialogue.Load(json);
        CurrentNodeName = Dialogue.currentNode;
        
        CurrentLine = CurrentDialogue.GetEnumerator();
        
        if (moveNext)
        {
            RunNextLine();    
        }
    }
    
    /// <summary>
    /// NodeStarted is dispatched before the runner starts the node, so listeners see the name
    /// before any of its results.
    /// </summary>
    private void NextNode(string nodeName, bool moveNext = true)
    {
        LastNodeType = NodeType.NodeComplete;
        IsDialogueRunning = true;

        CurrentNodeName = nodeName;
        EventSystem.DispatchEvent(DispatchTarget, "NodeStarted", new StringEvent(nodeName));
        
        CurrentDialogue = Dialogue.Run(nodeName);
        
        CurrentLine = CurrentDialogue.GetEnumerator();
        
        if (moveNext)
        {
            RunNextLine();    
        }
    }

    public void OnRunNextLine(EventData eventData)
    {
        RunNextLine();
    }

    /// <summary>
    /// The command text is trimmed and wrapped, but its arguments are parsed only when Command or
    /// Data is first read; results from Execute* calls arrive here as well.
    /// </summary>
    void OnCommandResult(Yarn.Dialogue.CommandResult commandResult)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Command: " + commandResult.command.text);    
        }
        var commandData = new CommandEventData(commandResult.command.text);
        EventSystem.DispatchEvent(DispatchTarget, "CommandResult", commandData);
        LastNodeType = NodeType.Command;
    }
    
    /// <summary>
    /// Advances at most one result and dispatches it, so the next step must come from outside,
    /// usually DialogueNavigator's PostRunLine; with moveNext false the current result is
    /// dispatched again.
    /// </summary>
    public void RunNextLine(bool moveNext = true)
    {
        if (CurrentLine == null) return;
        
        if (moveNext && !CurrentLine.MoveNext())
        {
            // No more content to run
            if (ExecutionDepth == 0)
                EndDialogue(InstantComplete);

            return;
        }

        var current = CurrentLine.Current;
        if (current is Yarn.Dialogue.LineResult)
        {
            var lineResult = current as Yarn.Dialogue.LineResult;

            // The preprocessed text is written back into the result before dispatch, so any later
            // reader of that result sees the processed form.
            lineResult.line.text = TextPreprocesser.PreprocessText(lineResult.line.text);
            EventSystem.DispatchEvent(DispatchTarget, "LineResult", new StringEvent(lineResult.line.text));
            InstantComplete = false;
            LastNodeType = NodeType.Line;
            return;
        }
        if (current is Yarn.Dialogue.OptionSetResult)
        {
            var optionSetResult = current as Yarn.Dialogue.OptionSetResult;
            EventSystem.DispatchEvent(DispatchTarget, "PickOptionResult", new EventData<Yarn.Dialogue.OptionSetResult>(optionSetResult));
            LastNodeType = NodeType.OptionSet;
            // An option set counts as instant so that, if the dialogue ends right after the
            // choice, closing events are sent without waiting for another page.
            InstantComplete = true;
            return;
        }
        // A command does not advance further; the listener must trigger the next step.
        if (current is Yarn.Dialogue.CommandResult)
        {
            var command = current as Yarn.Dialogue.CommandResult;
            OnCommandResult(command);
            return;
        }
        if (current is Yarn.Dialogue.NodeCompleteResult)
        {
            // Cleared before the successor is chosen, so RunNextLine calls that arrive before
            // NextNode replaces the enumerator do nothing.
            CurrentLine = null;

            LastNodeType = NodeType.NodeComplete;

            var nodeResult = current as Yarn.Dialogue.NodeCompleteResult;
            var nextNode = nodeResult.nextNode;
            // A node with no explicit successor continues with the front of the queue, or ends the
            // dialogue when the queue is empty.
            if (nextNode == null)
            {
                if (DialogueQueue.Count == 0)
                {
                    EndDialogue(InstantComplete);
                    return;
                }
                nextNode = DialogueQueue.Front();
                DialogueQueue.RemoveAt(0);
            }

            while (!Dialogue.NodeExists(nextNode))
            {
                Debug.LogWarning("No Yarn node named: " + nextNode);
                // An unknown name counts as no successor: the next queued node runs, or with none
                // left the dialogue ends.
                if (DialogueQueue.Count == 0)
                {
                    EndDialogue(InstantComplete);
                    return;
                }
                nextNode = DialogueQueue.Front();
                DialogueQueue.RemoveAt(0);
            }

            // While a room is loading, the next node is started only after PostRoomLoaded.
            if (RoomManager.IsRoomBeingLoaded)
            {
                EventRoutine.Create(Game.GameSession, Events.PostRoomLoaded,
                    () => { NextNode(nextNode); }, false, true);    
            }
            else
            {
                NextNode(nextNode);    
            }
        }
        
    }

    void CheckContinueNextNode(Yarn.Dialogue.NodeCompleteResult node, bool dispatchEvents)
    {
    }

    /// <summary>
    /// DialogueEnded is always dispatched. When instant is false and the queue is empty, closing
    /// waits for the next NextPage event, meaning the player moves past the last text. When instant
    /// is true, closing happens immediately, but only if the queue is empty. When instant is false
    /// and nodes are queued, no closing events are sent here.
    /// </summary>
    public void EndDialogue(bool instant = false)
    {
        EventSystem.DispatchEvent(DispatchTarget, "DialogueEnded");
        EventSystem.DispatchEvent(Game.GameSession, "DialogueEnded");
        
        if (instant == false)
        {
            if (instant == false && DialogueQueue.Count == 0)
            {
                EventRoutine.Create(Game.GameSession, Events.NextPage,
                    () =>
                    {
                        SendDialogueClosedEvents();
                    });    
            }
        }
        else
        {
            if (DialogueQueue.Count == 0)
            {
                SendDialogueClosedEvents();    
            }
            
        }
    }

    /// <summary>
    /// IsDialogueRunning is cleared before the queue check, so the queued node passed to
    /// StartDialogue starts instead of being queued again, unless texts are still loading.
    /// </summary>
    private void SendDialogueClosedEvents()
    {
        EventSystem.DispatchEvent(Game.GameSession, "FinishCommands");
        IsDialogueRunning = false;
        
        if (DialogueQueue.Count == 0)
        {
            EventSystem.DispatchEvent(Game.GameSession, "DialogueClosed");
            EventSystem.DispatchEvent(gameObject, "DialogueClosed");
        }
        else
        {
            string queued = DialogueQueue.Front();
            DialogueQueue.RemoveAt(0);
            StartDialogue(queued);
        }
    }
    
    public void Clear()
    {
        Dialogue.UnloadAll();
    }

    public void Stop()
    {
        Dialogue.Stop();
    }

    public bool NodeExists(string nodeName) {
        return Dialogue.NodeExists(nodeName);
    }
    
    /// <summary>
    /// The kind of the last result handled; DialogueNavigator reads it after a save load to decide
    /// whether the ending should wait for the player.
    /// </summary>
    public enum NodeType {
        Line,
        OptionSet,
        Command,
        NodeComplete
    }
}

/// <summary>
/// FinishImmediately and DelayCount are public for command handlers; WasDelayed turns true once
/// DelayCount reaches zero or below.
/// </summary>
[Serializable]
public class CommandEventData : EventData
{
    public bool FinishImmediately = true;
    public int DelayCount = 1;

    public CommandEventData(string commandText = "")
    {
        CommandText = commandText.Trim();
    }

    [SerializeField] private string _Command;
    /// <summary>
    /// Parsed on demand whenever the cached name is empty, so text with no command word is
    /// re-parsed on each read.
    /// </summary>
    public string Command 
    {
        get
        {
            if (string.IsNullOrEmpty(_Command))
            {
                GetCommandAndData();
            }
            return _Command;
        }
    }
    [SerializeField] private string[] _Data;
    public string[] Data 
    {
        get
        {
            if (_Data == null)
            {
                GetCommandAndData();
            }
            return _Data;
        }
    }

    /// <summary>
    /// The words after the first, split on single spaces with no evaluation or substitution; "wait
    /// 2" gives ["2"].
    /// </summary>
    public IEnumerable<string> DataRaw => CommandText.Split(' ').Skip(1);

    public bool WasDelayed => DelayCount <= 0;

    public string CommandText;
    /// <summary>
    /// Splits the text on spaces. The first word becomes the command, and each remaining word is
    /// evaluated as a function call, then has its &lt;sp/&gt; markers replaced, then has its $
    /// variable expanded, in that order. For example, "move Bob x=Pos()" gives command "move" and
    /// data ["Bob", "x=" plus the value Pos() returns].
    /// </summary>
    public void GetCommandAndData()
    {
        _Data = null;
        var split = CommandText.Trim().Split(' ');
        _Command = split.FirstOrDefault() ?? _Command;
        _Data = split.Skip(1).Select(EvaluateParamater).Select(ReplaceSpaceLiterals).Select(PostProcessArg).ToArray();
    }

    /// <summary>
    /// Matches an optional "name=" prefix of letters, digits and underscores followed by a name and
    /// a parenthesised call that runs to the end of the argument; since arguments are split on
    /// spaces first, a call written with spaces cannot match.
    /// </summary>
    private static readonly Regex FunctionRegex = new Regex(@"^([a-zA-Z_0-9]+=)?([a-zA-Z_0-9]+\(.*\))$");
    /// <summary>
    /// Runs the call through DialogueManager.Instance.ExecuteStatement and keeps the prefix, so
    /// "hp=GetHp()" becomes "hp=" followed by the result as a string.
    /// </summary>
    private static string EvaluateParamater(string arg)
    {
        // Check if the arg is a call to a custom function, as opposed to a string.
        var match = FunctionRegex.Match(arg);
        if (!match.Success)
        {
            return arg;
        }
        var namePrefix = match.Groups[1].Value;
        var functionCall = match.Groups[2].Value;

        // It is - evaluate it
        var val = DialogueManager.Instance.ExecuteStatement(functionCall);

        // return the evaluated value
        return namePrefix + val.AsString;
    }

    /// <summary>
    /// Lets one argument carry spaces through the space-based split.
    /// </summary>
    private static string ReplaceSpaceLiterals(string arg)
    {
        return arg.Replace("<sp/>", " ");
    }

    /// <summary>
    /// Everything from the first '$' to the end is wrapped as a tag and run through the text
    /// preprocessor, and any text before it is kept: "gold$coins" becomes "gold" plus
    /// PreprocessText("&lt;$coins/&gt;").
    /// </summary>
    private static string PostProcessArg(string arg)
    {
        var index = arg.IndexOf('$');

        if (index == -1)
        {
            return arg;
        }

        var variable = arg.Substring(index);
        return index == 0
            ? TextPreprocesser.PreprocessText("<" + variable + "/>")
            : arg.Substring(0, index) +
              TextPreprocesser.PreprocessText("<" + variable + "/>");
    }


    /// <summary>
    /// Announces completion on the game session, where DialogueNavigator's OnCommandFinished picks
    /// it up and advances the text.
    /// </summary>
    public void Finish()
    {
        EventSystem.DispatchEvent(Game.GameSession, "CommandFinished", this);
    }
}
