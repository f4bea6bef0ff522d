/*
 * Lays out text word by word as separate Text objects inside line objects, all inside one group
 * object, and wraps to a new line when a word overflows the group's padded width. When a line
 * would overflow the padded height, that line is removed, "TextRemaining" is sent, and a
 * "FinishText" routine is registered to continue later from the stored word enumerator.
 * UpdateTextImmediate places the words in one pass. UpdateText places one word and waits for that
 * word's "WordSet" before adding the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class TextBoxController : UIBehaviour {
    [SerializeField, HideInInspector]
    private string _Text = "";
    /// <summary>
    /// Setting a different value redraws at once through UpdateTextImmediate; assigning the same
    /// string does nothing.
    /// </summary>
    public string Text {
        get { return _Text; }
        set {
            if (_Text == value) {
                return;
            }

            _Text = value;
            UpdateTextImmediate();
        }
    }

    public RectTransform GroupPrefab;

    public RectTransform LinePrefab;

    public Text WordPrefab;

    /// <summary>
    /// The single group object that holds all lines. After DestroyGroup clears it, AddWord or
    /// AddLine recreates it when next needed.
    /// </summary>
    [SerializeField, HideInInspector]
    private RectTransform LineGroup;

    private RectTransform _MyRect;

    /// <summary>
    /// The word object created most recently; "SetLastWord" events received by this object are
    /// forwarded to it.
    /// </summary>
    private Text CurrentWord;

    private static readonly char[] Seperators = new[] {' '};

    private RectTransform MyRect {
        get {
            if (!_MyRect) {
                _MyRect = GetComponent<RectTransform>();
            }

            return _MyRect;
        }
    }

    protected override void Awake() {
        EventSystem.Connect(gameObject, "SetText", OnSetText);
        EventSystem.Connect(gameObject, "SetTextImmediate", OnSetTextImmediate);
        EventSystem.Connect(gameObject, "SetLastWord", OnSetLastWord);
    }

    private void OnSetText(EventData data) {
        string text = data as StringEvent;
        UpdateText(text);
    }

    private void OnSetTextImmediate(EventData data) {
        string text = data as StringEvent;
        UpdateTextImmediate(text);
    }

    private void OnSetLastWord(EventData data) {
        EventSystem.DispatchEvent(CurrentWord.gameObject, "SetLastWord", data);
    }

    protected override void Start() {
    }

    [ContextMenu("Update Text Immediate")]
    public void UpdateTextImmediate(string newText = null) {
        // A disabled component ignores the call, and in that case neither "TextStarted" nor
        // "TextFinished" is sent.
        if (!enabled) {
            return;
        }

        if (newText != null) {
            _Text = newText;
        }

        // Send out started thing.
        EventSystem.DispatchEvent(gameObject, "TextStarted");

        DestroyGroup();
        var words = SplitStringIntoWords(Text);
        TagProcesser.FillInSplitTags(words);
        // Kept as in UpdateText, so "FinishText" after an overflow goes on from the word that did not fit.
        RoutineInfo.Callback = OnWordSet;
        RoutineInfo.StoredData = ((IEnumerable<string>) words).GetEnumerator();
        // Stops at the first word that does not fit. By then AddWord has already removed the
        // overflowing line and sent "TextRemaining".
        while (RoutineInfo.StoredData.MoveNext()) {
            if (!AddWord(RoutineInfo.StoredData.Current)) {
                break;
            }
        }

        // Send out a finish event.
        EventSystem.DispatchEvent(gameObject, "TextFinished");
        LayoutRebuilder.ForceRebuildLayoutImmediate(MyRect);
    }

    [ContextMenu("Update Text")]
    public void UpdateText(string newText = null) {
        if (!enabled) {
            return;
        }

        if (newText != null) {
            _Text = newText;
        }

        // Send out a started event.
        EventSystem.DispatchEvent(gameObject, "TextStarted");

        DestroyGroup();
        var words = SplitStringIntoWords(Text);
        TagProcesser.FillInSplitTags(words);

        var enumerator = ((IEnumerable<string>) words).GetEnumerator();

        RoutineInfo.Callback = OnWordSet;
        RoutineInfo.StoredData = enumerator;

        // Only the first word is added here. AddWord, with useEventRoutine set, registers a
        // "WordSet" routine on that word, and its callback OnWordSet adds the next word, until the
        // enumerator ends and "TextFinished" is sent.
        SetNextWord(RoutineInfo.StoredData);
    }

    private void SetNextWord(IEnumerator<string> enumerator) {
        if (!enumerator.MoveNext()) {
            // Clearing StoredData marks the whole text as placed.
            RoutineInfo.StoredData = null;

            EventSystem.DispatchEvent(gameObject, "TextFinished");
            return;
        }

        AddWord(enumerator.Current, true);
    }

    private void OnWordSet(EventRoutine routine) {
        var eventRoutine = routine as EventRoutine<IEnumerator<string>>;

        SetNextWord(eventRoutine.StoredData);
    }

    /// <summary>
    /// Splits on spaces only, so a newline stays on the end of its word. For example, "a\n\nb"
    /// becomes "a\n \n b" and then ["a\n", "\n", "b"]; the lone "\n" word becomes an empty word
    /// followed by a line break.
    /// </summary>
    private string[] SplitStringIntoWords(string text) {
        // Add a space after every newline so the Split can properly add back newlines.
        // Otherwise 'Hello!\nHello' would split into ['Hello!', 'Hello'], which is bad.
        text = text.Replace("\n", "\n ");

        // We split the text into words using the seperators(spaces usually).
        return text.Split(Seperators);
    }

    /// <summary>
    /// Returns false when the word pushes the lines past the group's padded height; before
    /// returning it removes the last line and registers the continuation. Otherwise it starts the
    /// word's fade-in and returns true.
    /// </summary>
    private bool AddWord(string word, bool useEventRoutine = false) {
        // Make sure we are initialized.
        if (!LineGroup) {
            AddGroup();
        }

        RectTransform line;
        if (LineGroup.childCount == 0) {
            line = AddLine();
        }
        else {
            // Words always go onto the last line of the group.
            line = (RectTransform) LineGroup.GetChild(LineGroup.childCount - 1);
        }

        // A trailing newline, left there by SplitStringIntoWords, ends the line; the word itself
        // still goes onto the current line and the new line, added once the word fits, starts empty.
        bool endsLine = word.Length > 0 && word[word.Length - 1] == '\n';
        if (endsLine) {
            word = word.Remove(word.Length - 1); // Remove the newline.
        }

        CurrentWord = Instantiate(WordPrefab.gameObject, line.transform).GetComponent<Text>();

        // Rich-text tags are stripped into ScrollInEventData.Tags and custom tags are processed,
        // so the word is measured as the message actually shown. The same ScrollInData object is
        // reused for every word.
        word = TagProcesser.TrimRichText(word, out ScrollInEventData.Tags, TagProcesser.TagType.Both);
        ScrollInEventData.Message = TagProcesser.ProcessCustomTags(word, ScrollInEventData.Tags, false);
        CurrentWord.text = ScrollInEventData.Message;
        // The word and then its line are rebuilt so their rects hold the new sizes before they are
        // measured.
        LayoutRebuilder.ForceRebuildLayoutImmediate(CurrentWord.rectTransform);

        LayoutRebuilder.ForceRebuildLayoutImmediate(line);
        // Example: a group 300 wide with 10 padding on each side leaves 280. Words of 120, 150 and
        // 40 with spacing 5 and no line padding measure 320, so the 40-wide word moves to a new
        // line.
        if (GetWidthOfChildren(line) > GetPaddedWidth(LineGroup)) {
            line = AddLine();

            // Add the word back to the line.
            CurrentWord.transform.SetParent(line, false);
            LayoutRebuilder.ForceRebuildLayoutImmediate(line);
        }

        // The height check counts every line, including one just added for this word.
        if (GetHeightOfChildren(LineGroup) > GetPaddedHeight(LineGroup)) {
            // Remove the line and stop adding words.
            line.gameObject.DestroyAgnostic();

            // RoutineInfo.StoredData still points at this word, so the continuation adds it back
            // first.
            SendTextRemainingEvent();
            return false;
        }

        if (endsLine) {
            // Added only after the fit checks, so the next word starts on a fresh line.
            AddLine();
        }

        if (useEventRoutine) {
            // The "WordSet" routine listens on this word's object, so the next word waits until
            // this word reports that it is set.
            RoutineInfo.ListenTarget = CurrentWord.gameObject;
            RoutineInfo.CreateRoutine();
        }

        // Make the word object start the 'fade-in'.
        EventSystem.DispatchEvent(CurrentWord.gameObject, "SetWord", ScrollInEventData);

        return true;
    }

    /// <summary>
    /// Shared by both update paths. Its callback is OnWordSet and its stored data is the word
    /// enumerator, which SendTextRemainingEvent hands to the "FinishText" routine.
    /// </summary>
    private EventRoutineInfo<IEnumerator<string>> RoutineInfo =
        new EventRoutineInfo<IEnumerator<string>>(null, "WordSet", null, null);

    private ScrollInData ScrollInEventData = new ScrollInData();

    /// <summary>
    /// Clears the old lines and adds back the word that overflowed, with a "WordSet" routine, so
    /// the rest follows word by word through OnWordSet even when the text began through
    /// UpdateTextImmediate.
    /// </summary>
    private void OnFinishText(EventRoutine data) {
        DestroyGroup();

        var enumerator = (data as EventRoutine<IEnumerator<string>>).StoredData;
        AddWord(enumerator.Current, true);
    }

    private void SendTextRemainingEvent() {
        // Create a callback to finish the text after the dialog box is brought up.
        EventRoutine<IEnumerator<string>>.Create(gameObject, "FinishText", OnFinishText, RoutineInfo.StoredData);
        EventSystem.DispatchEvent(gameObject, "TextRemaining");
    }

    private void DestroyGroup() {
        if (!LineGroup) {
            return;
        }

        LineGroup.gameObject.DestroyAgnostic();
        // Nulling the field makes the next AddWord or AddLine build a fresh group.
        LineGroup = null;
    }

    private RectTransform AddLine() {
        if (!LineGroup) {
            AddGroup();
        }

        return Instantiate(LinePrefab.gameObject,
            LineGroup.transform).transform as RectTransform;
    }

    private RectTransform AddGroup() {
        var group = Instantiate(GroupPrefab.gameObject, transform).transform as RectTransform;
        LineGroup = group;
        return group;
    }

    /// <summary>
    /// The inner size available to lines: the rect size minus any LayoutGroup padding.
    /// </summary>
    private static float GetPaddedWidth(RectTransform transform) {
        var width = transform.rect.width;
        var group = transform.GetComponent<LayoutGroup>();
        if (group) {
            width -= group.padding.left;
            width -= group.padding.right;
        }

        return width;
    }

    private static float GetPaddedHeight(RectTransform transform) {
        var height = transform.rect.height;
        var group = transform.GetComponent<LayoutGroup>();
        if (group) {
            height -= group.padding.top;
            height -= group.padding.bottom;
        }

        return height;
    }

    /// <summary>
    /// Space the children need along a row: their widths plus padding and the spacing between them.
    /// For example, three children 50 wide with spacing 4 and padding 2 and 2 give 150 + 8 + 4 =
    /// 162. Padding and spacing count only when a horizontal or vertical layout group is attached.
    /// </summary>
    private static float GetWidthOfChildren(RectTransform parent) {
        float width = 0;

        var group = parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
        if (group) {
            width += group.padding.left + group.padding.right;
            width += group.spacing * Mathf.Max(0, parent.childCount - 1);
        }

        foreach (RectTransform child in parent) {
            width += child.rect.width;
        }

        return width;
    }

    /// <summary>
    /// The same sum along the vertical axis, used on the group to total the line heights.
    /// </summary>
    private static float GetHeightOfChildren(RectTransform parent) {
        float height = 0;

        var group = parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
        if (group) {
            height += group.padding.top + group.padding.bottom;
            height += group.spacing * Mathf.Max(0, parent.childCount - 1);
        }

        foreach (RectTransform child in parent) {
            height += child.rect.height;
        }

        return height;
    }
}
