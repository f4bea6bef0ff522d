// Stand-in for TextMeshPro (TMPro): rich-text components without font layout; pages split only at <page> tags.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only four of TextMeshPro's style flags exist here; others it has, such as Strikethrough and
    /// UpperCase, are absent.
    /// </summary>
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_SpriteAsset : ScriptableObject { }

    /// <summary>Base of the sprite animator; the stand-in animates nothing itself.</summary>
    public class TMP_SpriteAnimator : MonoBehaviour { }

    [Serializable]
    public struct TMP_CharacterInfo
    {
        public int spriteIndex;
    }

    [Serializable]
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex, lastCharacterIndex;
    }

    /// <summary>What the last mesh update found in the text. Indices count characters of the parsed text.</summary>
    [Serializable]
    public class TMP_TextInfo
    {
        public int wordCount, pageCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_PageInfo[] pageInfo = new TMP_PageInfo[16];
    }

    /// <summary>A text component. Setting the text or ForceMeshUpdate refreshes textInfo.</summary>
    public abstract class TMP_Text : Graphic
    {
        static readonly HashSet<string> Tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "a", "action", "align", "allcaps", "alpha", "b", "br", "color", "cspace", "font", "font-weight", "gradient", "i",
            "indent", "line-height", "line-indent", "link", "lowercase", "margin", "margin-left", "margin-right", "mark",
            "material", "mspace", "nobr", "noparse", "page", "pos", "rotate", "s", "size", "smallcaps", "space", "sprite",
            "strikethrough", "style", "sub", "sup", "u", "underline", "uppercase", "voffset", "width", "zwj", "zwsp"
        };

        static TMP_FontAsset defaultFont;
        string m_text = "";
        string parsed = "";

        /// <summary>The default font asset, which Unity gives every new text.</summary>
        public TMP_FontAsset font = defaultFont ? defaultFont : defaultFont = new TMP_FontAsset { name = "LiberationSans SDF" };
        public FontStyles fontStyle;
        /// <summary>
        /// Nothing here reads maxVisibleCharacters, maxVisibleWords or pageToDisplay, so every
        /// character, word and page stays in the parsed text and textInfo; TextMeshPro uses them to
        /// hide the rest.
        /// </summary>
        public int maxVisibleCharacters = 99999;
        public int maxVisibleWords = 99999;
        public int pageToDisplay = 1;
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        public string text { get => m_text; set { m_text = value ?? ""; ForceMeshUpdate(); } }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>The text with its rich-text tags removed (a &lt;br&gt; becomes a line feed, a sprite one character).</summary>
        public string GetParsedText() => parsed;

        public void ForceMeshUpdate()
        {
            var sb = new StringBuilder();
            var pageStarts = new List<int> { 0 };
            var sprites = new Dictionary<int, int>();
            for (int i = 0; i < m_text.Length; i++)
            {
                char c = m_text[i];
                int end = c == '<' ? m_text.IndexOf('>', i) : -1;
                string tag = end > i ? m_text.Substring(i + 1, end - i - 1) : null;
                string name = tag?.TrimStart('/').Split('=', ' ', '/')[0];
                if (tag == null || !(Tags.Contains(name) || name.StartsWith("#")))
                {
                    sb.Append(c);
                    continue;
                }
                // A noparse tag is only removed here and the tags after it are still stripped,
                // whereas TextMeshPro shows the text up to the closing noparse tag as it is, tags
                // included.
                i = end;
                if (tag[0] == '/') continue;
                if (name.Equals("br", StringComparison.OrdinalIgnoreCase)) sb.Append('\n');
                else if (name.Equals("page", StringComparison.OrdinalIgnoreCase) && sb.Length > pageStarts[^1]) pageStarts.Add(sb.Length);
                else if (name.Equals("sprite", StringComparison.OrdinalIgnoreCase))
                {
                    int.TryParse(Regex.Match(tag, @"(?:^sprite=|index=)""?(\d+)").Groups[1].Value, out int index);
                    sprites[sb.Length] = index;
                    sb.Append((char)(0xE000 + index));
                }
            }
            parsed = sb.ToString();
            if (pageStarts.Count > 1 && pageStarts[^1] == parsed.Length) pageStarts.RemoveAt(pageStarts.Count - 1);

            var info = textInfo;
            info.characterInfo = new TMP_CharacterInfo[Math.Max(8, parsed.Length)];
            foreach (var s in sprites) info.characterInfo[s.Key].spriteIndex = s.Value;
            info.wordCount = 0;
            for (int i = 0; i < parsed.Length; i++)
                if (IsWordChar(parsed[i]) && (i == 0 || !IsWordChar(parsed[i - 1]))) info.wordCount++;
            info.pageCount = pageStarts.Count;
            info.pageInfo = new TMP_PageInfo[Math.Max(16, pageStarts.Count + 1)];
            for (int p = 0; p < pageStarts.Count; p++)
            {
                int last = p + 1 < pageStarts.Count ? pageStarts[p + 1] - 1 : parsed.Length - 1;
                info.pageInfo[p] = new TMP_PageInfo { firstCharacterIndex = pageStarts[p], lastCharacterIndex = last };
            }
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '\'' || c == '-';
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>An input field; the host types into it with StandIn.Host.Type.</summary>
    public class TMP_InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_text = "";

        public TMP_Text textComponent;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public OnValidateInput onValidateInput;

        public string text { get => m_text; set { m_text = value ?? ""; ForceLabelUpdate(); } }

        public override void Select()
        {
            base.Select();
            onSelect.Invoke(m_text);
        }

        /// <summary>Shows the current text on the text component.</summary>
        public void ForceLabelUpdate()
        {
            if (textComponent) textComponent.text = m_text;
        }

        /// <summary>
        /// Types over the text, which focus selects as a whole: the first character kept replaces it
        /// (each passed through onValidateInput; '\0' drops it), then ends the edit.
        /// </summary>
        internal void Type(string typed)
        {
            string selected = m_text;
            m_text = "";
            foreach (char c in typed)
            {
                char ch = onValidateInput != null ? onValidateInput(m_text, m_text.Length, c) : c;
                if (ch != '\0') text = m_text + ch;
            }
            if (m_text == "") text = selected;
            onEndEdit.Invoke(m_text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        int m_value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>Clamped to the options; a change notifies onValueChanged.</summary>
        public int value
        {
            get => m_value;
            set
            {
                int v = Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// Only the list is emptied and the value is kept, whereas TextMeshPro's ClearOptions also
        /// resets the value to 0 and refreshes the caption.
        /// </summary>
        public void ClearOptions() => options.Clear();
    }
}
