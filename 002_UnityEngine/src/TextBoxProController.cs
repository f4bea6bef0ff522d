/*
 * Reveals TextMeshPro text one character at a time, page by page, driven by events. OnStartText
 * clears or appends text and calls RunCurrentPage, which rebuilds layout and mesh so page info is
 * current, then subscribes OnLogicUpdate to the session's Update. Each tick adds time and, once
 * the delay has passed, shows one more character. FinishPage reveals the rest of the page and
 * dispatches PageFinished, plus TextFinished on the last page. CurrentVisibleCharacters,
 * TimePassed, ParsedLine and IsRunning are shared across these methods.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using Yarn;
using UnityEngine.UI;

public class TextBoxProController : MonoBehaviour
{
    public static TextBoxProController Instance;
    public TextSettings Settings;
    public TextMeshProUGUI TextComp;

    public bool ClearText = true;

    string ParsedLine;

    float TimePassed;

    int CurrentVisibleCharacters;
    /// <summary>
    /// One past the current page's last character index, so a page covering characters 0 to 41
    /// gives 42.
    /// </summary>
    int MaxVisibleCharacters => CurrentPage.lastCharacterIndex + 1;

    public bool IsRunning { get; set; }

    /// <summary>
    /// pageToDisplay is 1-based, so it is shifted down and clamped to the valid range: with 3
    /// pages, 0 maps to index 0 and 5 to index 2.
    /// </summary>
    public TMP_PageInfo CurrentPage => TextComp.textInfo.pageInfo[Mathf.Max(0, Mathf.Min(TextComp.textInfo.pageCount - 1, TextComp.pageToDisplay - 1))];
    public bool IsLastWord => TextComp.maxVisibleWords >= TextComp.textInfo.wordCount;

    /// <summary>
    /// Registers the singleton and hooks local and session events before announcing
    /// TextBoxInitialized, so listeners can send text straight away.
    /// </summary>
    public void Awake()
    {
        Instance = this;


        if(!TextComp)
            TextComp = this.GetOrAddComponent<TextMeshProUGUI>();

        EventSystem.Connect(gameObject, "SetText", OnStartText);
        EventSystem.Connect(gameObject, "NextPage", OnNextPage);
        EventSystem.Connect(gameObject, "SetClearText", OnSetClearText);

        EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
        EventSystem.Connect(Game.GameSession, "SetPage", OnSetPage);
        EventSystem.Connect(Game.GameSession, "ResetState", OnResetState);

        EventSystem.DispatchEvent(Game.GameSession, "TextBoxInitialized");
    }

    private void OnResetState(EventData obj)
    {
        FinishPage();

        TextComp.text = "";
    }

    void OnEnable()
    {
        gameObject.CallFunctionOnLateUpdate(() => TextComp.ForceMeshUpdate());
        gameObject.CallFunctionNextFrame(UpdateParsedLine);
        EventSystem.DispatchEvent(TextComp.gameObject, "TextEnabled");
    }

    void UpdateParsedLine()
    {
        ParsedLine = TextComp.GetParsedText();
    }

    void OnDisable()
    {
        EventSystem.DispatchEvent(TextComp.gameObject, "TextDisabled");
    }

    void OnGameLoaded(EventData eventData)
    {
        FinishPage();
    }

    /// <summary>
    /// Jumps to a page and starts its reveal with the page's first character visible.
    /// </summary>
    void OnSetPage(EventData eventData)
    {
        int index = (int)(eventData as IntegerEvent);

        TextComp.pageToDisplay = index;

        CurrentVisibleCharacters = CurrentPage.firstCharacterIndex + 1;
        TextComp.maxVisibleCharacters = CurrentVisibleCharacters;
        ParsedLine = TextComp.GetParsedText();
    }

    void OnSetClearText(EventData data)
    {
        ClearText = (data as BoolEvent);
    }

    /// <summary>
    /// While the text object is inactive, the call is deferred until TextEnabled fires. With
    /// ClearText off, the text is appended and the counter keeps counting past the earlier text.
    /// </summary>
    void OnStartText(EventData data)
    {
        Debug.LogFormat("OnStartText: \n{0}", (data as StringEvent).Value);
        if (!TextComp.gameObject.activeInHierarchy)
        {
            EventRoutine.Create(TextComp.gameObject, "TextEnabled", () => { OnStartText(data); });
            return;
        }

        if (IsRunning)
        {
            FinishPage();
        }

        StringEvent strEvent = data as StringEvent;

        if (ClearText)
        {
            TextComp.text = "";

            TextComp.pageToDisplay = 1;

            CurrentVisibleCharacters = 0;
        }
        // The counter starts at 1 so UpdateCharacterDelay can index the first revealed character.
        CurrentVisibleCharacters += 1;

        TextComp.text += (string)strEvent;

        RunCurrentPage();
    }

    void OnNextPage(EventData data)
    {
        TextComp.pageToDisplay += 1;

        RunCurrentPage();

        EventSystem.DispatchEvent(gameObject, "NextPageUpdated");
    }

    void OnPageFinished()
    {
        EventSystem.DispatchEvent(gameObject, "PageFinished");
        if(TextComp.pageToDisplay >= TextComp.textInfo.pageCount)
            EventSystem.DispatchEvent(gameObject, "TextFinished");
    }

    /// <summary>
    /// The layout and mesh must be rebuilt first, because MaxVisibleCharacters reads page info that
    /// is only filled by a mesh update.
    /// </summary>
    public void RunCurrentPage()
    {
        TimePassed = 0;

        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);

        TextComp.ForceMeshUpdate();

        // IsRunning is set before the deferred FinishPage so that it does not return early;
        // finishing waits for the next LateUpdate.
        if (Settings.InstantCompleteText || CurrentVisibleCharacters >= MaxVisibleCharacters)
        {
            IsRunning = true;
            EventRoutine.Create(Game.GameSession, Events.LateUpdate, (data) => FinishPage());
            return;
        }

        if (gameObject.activeInHierarchy)
        {
            ParsedLine = TextComp.GetParsedText();
        }
        if (ClearText)
        {
            TextComp.maxVisibleCharacters = 0;
        }
        IsRunning = true;

        UpdateCharacterDelay();

        EventSystem.Connect(Game.GameSession, Events.Update, OnLogicUpdate);
    }

    /// <summary>
    /// Skips the tick while disabled, paused or loading a room, so the reveal timer freezes instead
    /// of catching up.
    /// </summary>
    void OnLogicUpdate(EventData data)
    {
        if(!isActiveAndEnabled || RoomManager.IsRoomBeingLoaded || Game.Paused)
        {
            return;
        }

        if (!IsRunning)
        {
            EventSystem.Disconnect(Game.GameSession, Events.Update, OnLogicUpdate);
        }

        TimePassed += Time.deltaTime;

        // Delay per character is CharacterDelay times $TextSpeed, default 1; 0.03 with speed 2
        // gives 0.06 seconds.
        if (!VariableStorage.TryGetVariable("$TextSpeed", out Yarn.Value textSpeed))
        {
            textSpeed = new Yarn.Value(1);
        }

        float currentDelay = Settings.CharacterDelay  * textSpeed.AsNumber;

        if (Settings.InstantCompleteText)
        {
            FinishPage();
            return;
        }

        if (TimePassed < currentDelay)
        {
            return;
        }

        EventSystem.DispatchEvent(gameObject, "CharacterPlaced");

        TimePassed = 0;

        int maxVisibleCharacters = MaxVisibleCharacters;

        TextComp.maxVisibleCharacters = CurrentVisibleCharacters;

        // Reaching the end of the parsed text finishes the page, even if the page bound was not
        // hit.
        if(ParsedLine.Length <= CurrentVisibleCharacters)
        {
            FinishPage();
            return;
        }

        UpdateCharacterDelay();

        if (CurrentVisibleCharacters == maxVisibleCharacters)
        {
            FinishPage();
        }
        CurrentVisibleCharacters += 1;
    }

    /// <summary>
    /// Subtracts the delay for the last revealed character from TimePassed, so that character adds
    /// wait time. With 0.2 here and a 0.06 base delay, the next character needs 0.26 seconds.
    /// Requires CurrentVisibleCharacters of at least 1.
    /// </summary>
    void UpdateCharacterDelay()
    {
        var timeDelay = Settings.GetAfterCharacterDelay(ParsedLine[CurrentVisibleCharacters - 1]);
        TimePassed -= timeDelay;
    }

    /// <summary>
    /// Does nothing when no reveal is running. Otherwise it shows the whole current page and, by
    /// default, raises the finish events.
    /// </summary>
    public void FinishPage(bool dispatchEvents = true)
    {
        if (!IsRunning)
            return;

        IsRunning = false;

        CurrentVisibleCharacters = MaxVisibleCharacters;
        TextComp.maxVisibleCharacters = CurrentVisibleCharacters;

        EventSystem.Disconnect(Game.GameSession, Events.Update, this);

        if (dispatchEvents)
        {
            OnPageFinished();
        }
    }

    /// <summary>
    /// Replaces the text and shows the given page fully without running a reveal. The first mesh
    /// update builds the page info that CurrentPage needs.
    /// </summary>
    public void SetTextAndPage(string text, int page = 1)
    {
        if (IsRunning)
        {
            FinishPage();
        }

        TextComp.SetText(text);
        TextComp.ForceMeshUpdate();

        TextComp.pageToDisplay = page;

        TextComp.maxVisibleCharacters = CurrentPage.lastCharacterIndex + 1;


        TextComp.ForceMeshUpdate();

        FinishPage(false);
    }
}
