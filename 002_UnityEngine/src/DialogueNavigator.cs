/*
 * Paces dialogue text in the text box. It reacts to DialogueManager events for lines, options,
 * start and close, and to the text box's page and text completion, recording what it has seen in a
 * set of flags. NextPage is the single step those flags steer: it shows a stored line, turns to
 * the next page of a long line, asks the manager for its next result through RunLine and
 * PostRunLine, or makes the current page finish instantly. A line ending in the continue-page tag
 * is shown without clearing the box, so it chains into the next line.
 */
using System;
using UnityEngine;

public class DialogueNavigator : MonoBehaviour
{
    [SerializeField] private GameObject _DialogueManagerTarget;

    public GameObject DialogueManagerTarget
    {
        get
        {
            if (_DialogueManagerTarget == null)
            {
                _DialogueManagerTarget = gameObject;
            }

            return _DialogueManagerTarget;
        }
        set
        {
            _DialogueManagerTarget = value;
        }
    }
    public GameObject TextBoxTarget;
    
    public TextSettings Settings;

    /// <summary>
    /// One-based page within the current line; a new line resets it unless it continues the
    /// previous one, and DialogueManager writes it from a save.
    /// </summary>
    public static int CurrentPage = 1;
    private bool IsLineComplete = true;
    private bool NewDialogue = true;
    private bool PickingOption, IsTextRemaining, IsLineReady, DialogueEnded, ContinuePage;
    private string StoredLine;

    /// <summary>
    /// True while the typewriter has not reached the current page's last character; with
    /// maxVisibleCharacters at 40 and lastCharacterIndex at 57, the page is still running.
    /// </summary>
    private bool IsPageRunning => TextBoxProController.Instance.TextComp.maxVisibleCharacters <=
                                  TextBoxProController.Instance.CurrentPage.lastCharacterIndex;

    void Awake()
    {
        EventSystem.Connect(gameObject, "NextPage", NextPage);
        EventSystem.Connect(DialogueManagerTarget, "LineResult", OnLineResult);
        EventSystem.Connect(DialogueManagerTarget, "PickOptionResult", OnPickOptionResult);
        EventSystem.Connect(DialogueManagerTarget, "DialogueStarted", OnDialogueStarted);
        EventSystem.Connect(DialogueManagerTarget, "DialogueClosed", OnDialogueEnded);
        EventSystem.Connect(DialogueManagerTarget, "OptionPicked", OnOptionPicked);
        EventSystem.Connect(Game.GameSession, "CommandFinished", OnCommandFinished);
        EventSystem.Connect(TextBoxTarget, "PageFinished", OnPageDone);
        EventSystem.Connect(TextBoxTarget, "TextFinished", OnTextFinished);
        
    
        // This handler only disconnects itself; GameLoaded and ResetState both lead to the same
        // full reset.
        EventSystem.Connect(Game.GameSession, "RoomLoaded", OnRoomLoaded);
        EventSystem.Connect(Game.GameSession, "GameLoaded", OnResetState);
        EventSystem.Connect(Game.GameSession, "DialogueLoaded", OnDialogueLoaded);
        
        EventSystem.Connect(Game.GameSession, "WaitForCommand", OnWaitForCommand);
        EventSystem.Connect(Game.GameSession, "ResetState", OnResetState);
    }

    /// <summary>
    /// Back to the fresh state; with NewDialogue true, the next DialogueStarted leaves IsLineReady
    /// false.
    /// </summary>
    private void OnResetState(EventData obj)
    {
        IsLineComplete = true;
        PickingOption = false;
        IsTextRemaining = false;
        IsLineReady = false;
        DialogueEnded = false;
        ContinuePage = false;
        NewDialogue = true;
        StoredLine = null;
        Initialized = false;
        WaitingForCommand = false;
    }

    private bool WaitingForCommand = false;
    /// <summary>
    /// While true, NextPage returns without doing anything.
    /// </summary>
    private void OnWaitForCommand(EventData data)
    {
        WaitingForCommand = (bool)(data as BoolEvent);
    }

    /// <summary>
    /// After a save load, the saved line is stored as ready so that NextPage types it; if the last
    /// result was a node completion, InstantComplete is cleared so the dialogue's end waits for the
    /// player.
    /// </summary>
    private void OnDialogueLoaded(EventData obj)
    {
        var line = (string) (obj as StringEvent);
        WaitingForCommand = false;
        DialogueEnded = false;
        IsLineComplete = true;
        PickingOption = false; 
        Initialized = true;
        
        if (!string.IsNullOrEmpty(line))
        {
            IsLineReady = true;
            StoredLine = line;
        }
        
        if (DialogueManager.LastNodeType == DialogueManager.NodeType.NodeComplete)
        {
            DialogueManager.Instance.InstantComplete = false;
        }
        
        NextPage();
        EventSystem.DispatchEvent(Game.GameSession, "DialogueLoadedAndVisible");
    }

    /// <summary>
    /// NextPage can run twice here: once if the dialogue is set to end instantly and setup is done,
    /// and again if no page is currently being typed.
    /// </summary>
    private void OnCommandFinished(EventData obj)
    {
        IsLineReady = false;
        IsLineComplete = true;
        if (DialogueManager.Instance.InstantComplete && Initialized)
        {
            NextPage();
        }

        if (IsPageRunning == false)
        {
            NextPage();
        }
    }

    private void OnRoomLoaded(EventData data)
    {
        EventSystem.Disconnect(Game.GameSession, "RoomLoaded", OnRoomLoaded);
    }

    /// <summary>
    /// Runs once per setup; it is skipped when a line is already ready.
    /// </summary>
    private void InitialInit()
    {
        if (Initialized == false)
        {
            if (IsLineReady == false)
            {
                NextPage();
            }

            Initialized = true;
        }
    }
    
    /// <summary>
    /// The first dialogue after a reset starts not ready; later dialogues start ready, and with no
    /// stored line NextPage's ready branch just clears the flag.
    /// </summary>
    private void OnDialogueStarted(EventData data)
    {
        CurrentPage = 1;
        WaitingForCommand = false;
        DialogueEnded = false;
        IsLineComplete = true;
        PickingOption = false;
        IsLineReady = !NewDialogue;
        NewDialogue = false;
    }

    private void OnOptionPicked(EventData data)
    {
        IsLineComplete = true;
        PickingOption = false;
        NextPage();

        if (IsPageRunning == false)
        {
            NextPage();
        }
    }

    /// <summary>
    /// While an option set is pending, NextPage only makes text instant.
    /// </summary>
    private void OnPickOptionResult(EventData data)
    {
        PickingOption = true;
        IsLineReady = false;
    }

    /// <summary>
    /// Bound to DialogueClosed; once DialogueEnded is set, NextPage only turns the UI off.
    /// </summary>
    private void OnDialogueEnded(EventData data)
    {
        IsLineReady = false;
        DialogueEnded = true;
        PickingOption = false;
        StoredLine = null;
        NextPage();
    }

    /// <summary>
    /// Two steps put a line on screen. A NextPage call with the line complete and no page typing
    /// sees the stored line, marks it ready and returns; the final NextPage then types it. When
    /// InitialInit skips its call, the final call takes the complete-line path and only marks the
    /// line ready.
    /// </summary>
    public void OnLineResult(EventData data)
    {
        StoredLine = (string)(data as StringEvent);
        GetContinuePage();
        IsTextRemaining = false;
        if (PickingOption)
        {
            PickingOption = false;
            NextPage();
        }
        
        InitialInit();
        
        NextPage();
    }

    /// <summary>
    /// The current page is fully shown but more text remains; unless the line continues, instant
    /// completion is switched off for the next page.
    /// </summary>
    public void OnPageDone(EventData data)
    {
        IsTextRemaining = true;
        IsLineReady = false;
        if (!ContinuePage)
        {
            Settings.InstantCompleteText = false;
        }
    }

    /// <summary>
    /// The whole line is shown, so the next result is requested unless the dialogue ended or an
    /// option is pending.
    /// </summary>
    public void OnTextFinished(EventData data)
    {
        IsTextRemaining = false;
        IsLineComplete = true;
        if (!DialogueEnded && !PickingOption)
        {
            // Copied before the dispatch, because a LineResult that the dispatch may produce
            // recomputes ContinuePage.
            var continueLoop = ContinuePage;
            EventSystem.DispatchEvent(DialogueManagerTarget, "RunLine");
            EventSystem.DispatchEvent(DialogueManagerTarget, "PostRunLine");
            if (continueLoop)
            {
                NextPage();
                ContinuePage = false;
                EventSystem.DispatchEvent(TextBoxTarget, "SetClearText", new BoolEvent(true));
            }
        }
    }

    /// <summary>
    /// The tag must end the line once trailing spaces are trimmed; Replace then removes every
    /// occurrence of it, and a line shorter than the tag never continues.
    /// </summary>
    private void GetContinuePage()
    {
        var tag = CustomTags.ContinuePageTag;
        if (StoredLine.Length >= tag.Length)
        {
            ContinuePage = StoredLine.TrimEnd(' ').EndsWith(tag);
            if (ContinuePage)
            {
                StoredLine = StoredLine.Replace(tag, "");
            }
        }
        else
        {
            ContinuePage = false;
        }
    }

    /// <summary>
    /// The branches are checked in priority order: option picking, waiting for a command, dialogue
    /// ended, ready line, more pages, complete line, page still typing.
    /// </summary>
    public void NextPage()
    {
        if (PickingOption) // If Picking Options Instant Text and return
        {
            Settings.InstantCompleteText = true;
            return;
        }

        if (WaitingForCommand)
        {
            return;
        }
        
        if (DialogueEnded) // If Dialogue Is Ended Turn Off UI and return.
        {
            EventSystem.DispatchEvent(Game.GameSession, "UIOff");
            return;
        }
        
        if (IsLineReady) // If Line is Ready
        {
            if (StoredLine != null)
            {
                EventSystem.DispatchEvent(Game.GameSession, "LineStarted");
                // While a room is loading or about to load, the step is retried after
                // PreRoomLoaded, and the line stays stored and ready until then.
                if (RoomManager.IsRoomBeingLoaded || CommandHandler.Instance.RoomWillBeLoaded)
                {
                    EventRoutine.Create(Game.GameSession, Events.PreRoomLoaded,
                        (EventRoutine data) => { NextPage(); });
                    return;
                }
                
                IsLineComplete = false;
                Settings.InstantCompleteText = false;
                SetText(StoredLine);
                if (ContinuePage)
                {
                    EventSystem.DispatchEvent(TextBoxTarget, "SetClearText", new BoolEvent(false));
                }
                else
                {
                    CurrentPage = 1;
                }
            }
            
            StoredLine = null;
            IsLineReady = false;
        }
        else if (IsTextRemaining && !IsPageRunning)
        {
            Settings.InstantCompleteText = false;
            IsTextRemaining = false;
            IsLineComplete = false;
            CurrentPage++;
            EventSystem.DispatchEvent(TextBoxTarget, "NextPage");
            
            EventSystem.DispatchEvent(Game.GameSession, "LineStarted");
        }
        else if (IsLineComplete && !IsPageRunning)
        {
            // A line has arrived but is not yet marked ready; the next call shows it.
            if (StoredLine != null)
            {
                IsLineReady = true;
                return;
            }
            
            EventSystem.DispatchEvent(DialogueManagerTarget, "RunLine");
            EventSystem.DispatchEvent(DialogueManagerTarget, "PostRunLine");
        }
        else if (IsPageRunning)
        {
            // Skipping while typing finishes the page at once; on a continuing line it also swaps
            // the LineResult handler so that chained lines are shown immediately.
            Settings.InstantCompleteText = true;

            if (ContinuePage)
            {
                EventSystem.Disconnect(DialogueManagerTarget, "LineResult", OnLineResult);
                EventSystem.Connect(DialogueManagerTarget, "LineResult", OnInstantLineResult);
            }
        }
    }

    /// <summary>
    /// Shows each chained line at once without touching the flags, and restores the normal handler
    /// at the first line without the tag, which is still shown here.
    /// </summary>
    private void OnInstantLineResult(EventData data)
    {
        StoredLine = (string)(data as StringEvent);
        GetContinuePage();
        if (!ContinuePage)
        {
            EventSystem.Connect(DialogueManagerTarget, "LineResult", OnLineResult);
            EventSystem.Disconnect(DialogueManagerTarget, "LineResult", OnInstantLineResult);
        }
        SetText(StoredLine);
    }

    private bool Initialized = false;

    /// <summary>
    /// The same event goes to the text box, to this object and to the game session.
    /// </summary>
    private void SetText(string line)
    {
        var data = new StringEvent(line);
        EventSystem.DispatchEvent(TextBoxTarget, "SetText", data);
        EventSystem.DispatchEvent(gameObject, "SetText", data);
        EventSystem.DispatchEvent(Game.GameSession, "SetText", data);
    }
}
