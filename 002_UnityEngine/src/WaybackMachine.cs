/*
 * Records each page of dialogue text shown in the listen text box, together with its speaker, so
 * the player can page back and forward through the current conversation. Awake subscribes to
 * game-session events: SetText appends an entry and moves to it, NextPage tracks the live page of
 * the newest entry, CharacterSpeakingInfo stamps speakers, and DialogueClosed wipes the history.
 * OnPageUp and OnPageDown walk pages within and across entries through SetCurrentText.
 * CurrentIndex and FinalCurrentPage together mark the live position that OnPageDown will not pass.
 */
using Yarn.Unity;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

// Singleton for keeping track of the last X pages that were shown
public class WaybackMachine : MonoBehaviour, ISerializationCallbackReceiver
{
    public static WaybackMachine Instance;

    public TextSettings TextSettings;
    public TextBoxProController ListenTextBox;


    #region Page history
    /// <summary>
    /// One history entry. The speaker is kept as a name string so it survives serialization, and it
    /// is looked up again through Settings when read.
    /// </summary>
    [System.Serializable]
    public struct TextPageInfo
    {
        public string Text;

        // This is a storage item specifically for the spot where the character is specified
        // during serialization.
        public string CharacterObjectName; 
        public CharacterSettings Character {
            get {
                return Settings.GetCharacterSettings(CharacterObjectName);
            }
            set {
                if (!value) CharacterObjectName = null;
                else SetCharacter(value);
            }
        }

        public TextPageInfo(string text = "", CharacterSettings character = null)
        {
            Text = text;
            CharacterObjectName = null;
            SetCharacter(character);
        }

        private void SetCharacter(CharacterSettings character)
        {
            // Stores the character's YarnInitials, or its FullName when its StringifyName local
            // variable is true. A null character leaves the name unchanged.
            if (character) {
                CharacterObjectName = character.YarnInitials;
                if (character.LocalVariables.TryGetValue("StringifyName", out Yarn.Value stringify) && stringify.AsBool) {
                    CharacterObjectName = character.FullName;
                }
            }
        }
    }

    // Persist this information through Save game data
    [SerializeField, HideInInspector]
    public List<TextPageInfo> PageList = new List<TextPageInfo>();
    /// <summary>
    /// Index into PageList of the entry shown in the text box, or -1 while empty. It is not
    /// serialized, so OnAfterDeserialize recomputes it.
    /// </summary>
    [HideInInspector] private int CurrentIndex = -1;
    [SerializeField, HideInInspector]
    public int FinalCurrentPage = 1; // The page that was being shown by the text box when the CurrentIndex was at the end
    #endregion


    [HideInInspector] bool ShouldReset = false;

    [SerializeField] private string LastCharacterName;

    /// <summary>
    /// Speaker of the most recent line, reduced to a name by the same rule as TextPageInfo so it
    /// can be matched back through Settings.
    /// </summary>
    public CharacterSettings LastCharacter {
        get {
            return Settings.GetCharacterSettings(LastCharacterName);
        }
        set {
            if (!value) { LastCharacterName = null; return; }
            LastCharacterName = value.YarnInitials;
            if (value.LocalVariables.TryGetValue("StringifyName", out Yarn.Value stringify) && stringify.AsBool) {
                LastCharacterName = value.FullName;
            }
        }
    }
    
    bool IsFinalIndex {
        get {
            return CurrentIndex == PageList.Count - 1;
        }
    }
    public bool IsInHistory {
        get {
            // True when the box shows an older entry, or the newest entry at a page before the
            // live one, e.g. page 1 while FinalCurrentPage is 3.
            return !IsFinalIndex || ListenTextBox.TextComp.pageToDisplay < FinalCurrentPage;
        }
    }
    
    private void Awake()
    {
        Instance = this;

        EventSystem.Connect(Game.GameSession, "NextPage", _ => OnNextPage(_));
        EventSystem.Connect(ListenTextBox.gameObject, "SetText", _ => OnSetText(_));
        EventSystem.Connect(Game.GameSession, "DialogueClosed", _ => OnDialogueClosed(_));
        EventSystem.Connect(Game.GameSession, "CharacterSpeakingInfo", _ => OnCharacterSpeakingInfo(_));
        EventSystem.Connect(Game.GameSession, "DialogueLoaded", _ => OnDialogueLoaded(_));

        EventSystem.Connect(Game.GameSession, "SetWaybackToCurrentPage", _ => OnSetToCurrentPage(_));
    }

    void OnSetToCurrentPage(EventData _)
    {
        SetToCurrentPage();
    }
    public void SetToCurrentPage()
    {
        CurrentIndex = PageList.Count - 1;
        SetCurrentText(FinalCurrentPage);
    }

    void OnDialogueLoaded(EventData _)
    {
    }

    void OnCharacterSpeakingInfo(EventData _)
    {
        // Note: Page 30 - 31 are perfect examples of why this is neccesary
        if ((PageList.Count > 0)
            && (DialogueManager.LastNodeType != DialogueManager.NodeType.OptionSet)
            && (!DialogueManager.IsDialogueLoading)
           ) {
            // If the last node was not an option set, then the last node 
            // (which is what "CharacterSpeakingInfo" is dispatched for)
            // belongs to the same character that was speaking the last page of the text
            // (e.g., For Page X and X + 1, the character is the same, so X + 1 shouldn't assume that the last node was "OptionSet" )
            // so update the character name of the last page to match the last speaking character
            var page = PageList.Back();
            if (LastCharacter) {
                page.Character = LastCharacter;
            }
            else {
                page.CharacterObjectName = LastCharacterName;
            }
            // TextPageInfo is a struct, so the edited page must be written back into the last slot
            // for the change to stick.
            PageList[PageList.Count - 1] = page;
        }
        // The stored speaker is replaced only after the previous page has been stamped, so that
        // page gets the earlier speaker, not the one carried by this event.
        LastCharacter = (CharacterSettings)(_ as EventData<CharacterSettings>);
    }

    void OnDialogueClosed(EventData _)
    {
        ResetHistory();
    }

    private void ResetHistory()
    {
        LastCharacter = null;
        ShouldReset = false;
        PageList.Clear();
        CurrentIndex = -1;
        FinalCurrentPage = 1;
    }


    void OnSetText(EventData _)
    {
        // Add to backlog
        PageList.Add(new TextPageInfo((string)(_ as StringEvent), LastCharacter));
        // The new entry becomes the live position: CurrentIndex jumps to it even if the player was
        // scrolled back, and FinalCurrentPage takes the navigator's current page.
        FinalCurrentPage = DialogueNavigator.CurrentPage;
        CurrentIndex = PageList.Count - 1;
        UpdateCharacter();
    }

    void OnTextFinished(EventData _)
    {
    }
    void OnPageFinished(EventData _)
    {
    }

    void UpdateCharacter()
    {
        var pageInfo = PageList[CurrentIndex];
        // The name display is shown first, and hidden again only when the entry has neither a
        // resolvable character nor a stored name.
        EventSystem.DispatchEvent(Game.GameSession, "ShowCharacterName");
        if (pageInfo.Character != null) {
            EventSystem.DispatchEvent(Game.GameSession, "CharacterSpeaking", new StringEvent(pageInfo.Character.FullName));
        }
        else if (!string.IsNullOrEmpty(pageInfo.CharacterObjectName)) {
            EventSystem.DispatchEvent(Game.GameSession, "CharacterSpeaking", new StringEvent(pageInfo.CharacterObjectName));
        }
        else {
            EventSystem.DispatchEvent(Game.GameSession, "HideCharacterName");
        }
    }


    void OnNextPage(EventData _)
    {
        // A pending reset consumes this page turn instead of recording the page.
        if (ShouldReset) {
            ResetHistory();
            return;
        }
        if (gameObject.activeInHierarchy == false) return;
        FinalCurrentPage = ListenTextBox.TextComp.pageToDisplay;
    }

    public void OnPageUp()
    {
        int pageToSet = ListenTextBox.TextComp.pageToDisplay;

        // Nothing to do at page 1 of the first entry, or with no history.
        if ((CurrentIndex <= 0 && pageToSet <= 1) || PageList.Count == 0) return;

        if (pageToSet > 1) {
            pageToSet = Mathf.Max(1, pageToSet - 1);
            SetCurrentText(pageToSet);
            return;
        }
        
        // Crossing to the previous entry: it is loaded at page 1 first so the page count read next
        // belongs to it, then shown again at its last page.
        CurrentIndex = Mathf.Max(0, CurrentIndex - 1);
        SetCurrentText(pageToSet);
        pageToSet = ListenTextBox.TextComp.textInfo.pageCount;
        SetCurrentText(pageToSet);
    }
    
    public void OnPageDown()
    {
        if (gameObject.activeInHierarchy == false) return;
        int pageToSet = ListenTextBox.TextComp.pageToDisplay;

        // Return if can't go down.
        if (IsFinalIndex && pageToSet >= FinalCurrentPage) return;

        // Advances within the entry while pages remain, otherwise opens the next entry at page 1.
        // E.g. on page 2 of 2 at index 1 of 3 entries, it moves to index 2, page 1.
        if (ListenTextBox.TextComp.pageToDisplay < ListenTextBox.TextComp.textInfo.pageCount) {
            pageToSet++;
        }
        else {
            CurrentIndex = Mathf.Min(PageList.Count - 1, CurrentIndex + 1);
            pageToSet = 1;
        }
        SetCurrentText(pageToSet);
    }

    void SetCurrentText(int page = 1)
    {
        // The running page is finished before the text is swapped, and the speaker display is then
        // refreshed to match the entry.
        ListenTextBox.FinishPage(ListenTextBox.IsRunning);
        ListenTextBox.SetTextAndPage(PageList[CurrentIndex].Text, page);
        UpdateCharacter();
    }

    public void OnBeforeSerialize()
    {
    }
    
    public void OnAfterDeserialize()
    {
        // On load, the newest entry is dropped and the index set to the new last entry. With one
        // entry or none, the whole history is reset instead.
        if (PageList.Count > 1) {
            PageList.PopBack();
            CurrentIndex = PageList.Count - 1;
        }
        else {
            ResetHistory();
        }
    }

}
