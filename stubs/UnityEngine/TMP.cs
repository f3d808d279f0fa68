// Stand-in for TextMeshPro: TMP_Text/TextMeshProUGUI (text metrics from text and font size), TMP_FontAsset, the alignment/wrapping enums and TMP_InputField (focus, caret, typing).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535,
    }
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset
    {
        public Material material { get; set; }
    }
    public class TMP_SpriteAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        public const float CharWidth = 0.5f, LineHeight = 1.2f;
        [SerializeField] protected string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private Material m_sharedMaterial;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private float m_fontSizeMin = 18f, m_fontSizeMax = 72f;
        [SerializeField] private bool m_enableAutoSizing;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] private FontStyles m_fontStyle;
        [SerializeField] private bool m_isRichText = true;
        [SerializeField] private Vector4 m_margin;
        [SerializeField] private float m_characterSpacing, m_lineSpacing, m_wordSpacing;
        [SerializeField] private int m_maxVisibleCharacters = 99999, m_maxVisibleLines = 99999;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string format, float arg0) => text = string.Format(format.Replace("{0}", "{0:0.##}"), arg0);
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public Material fontSharedMaterial { get => m_sharedMaterial != null ? m_sharedMaterial : m_fontAsset?.material; set => m_sharedMaterial = value; }
        public Material fontMaterial { get => fontSharedMaterial; set => m_sharedMaterial = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public HorizontalAlignmentOptions horizontalAlignment { get => (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); }
        public VerticalAlignmentOptions verticalAlignment { get => (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public bool enableWordWrapping { get => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace; set => m_TextWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public float wordSpacing { get => m_wordSpacing; set => m_wordSpacing = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public int maxVisibleLines { get => m_maxVisibleLines; set => m_maxVisibleLines = value; }
        public bool autoSizeTextContainer { get; set; }
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        // The text as displayed: rich-text tags removed.
        public string GetParsedText()
        {
            if (!m_isRichText || m_text.IndexOf('<') < 0) return m_text;
            var sb = new StringBuilder();
            for (int i = 0; i < m_text.Length; i++)
            {
                if (m_text[i] == '<') { int end = m_text.IndexOf('>', i + 1); if (end > i && m_text.IndexOf('<', i + 1, end - i - 1) < 0) { i = end; continue; } }
                sb.Append(m_text[i]);
            }
            return sb.ToString();
        }

        private bool Wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;
        private float CharW => CharWidth * m_fontSize;

        // The displayed lines, wrapped at the given width (by characters) when wrapping is on.
        private List<int> LineLengths(float wrapWidth)
        {
            var result = new List<int>();
            var parsed = GetParsedText();
            if (parsed.Length == 0) return result;
            int perLine = Wraps && wrapWidth > 0 && CharW > 0 ? Math.Max(1, (int)Math.Floor(wrapWidth / CharW + 1e-4f)) : int.MaxValue;
            foreach (var line in parsed.Replace("\r", "").Split('\n'))
            {
                int len = line.Length;
                if (len == 0) { result.Add(0); continue; }
                while (len > perLine) { result.Add(perLine); len -= perLine; }
                result.Add(len);
            }
            return result;
        }

        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string t) { var old = m_text; m_text = t ?? ""; var r = GetPreferredValues(); m_text = old; return r; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
        public virtual float preferredWidth { get { int max = 0; foreach (var l in LineLengths(0)) max = Math.Max(max, l); return max * CharW + m_margin.x + m_margin.z; } }
        public virtual float preferredHeight => LineLengths(Math.Max(0, (rectTransform?.rect.width ?? 0) - m_margin.x - m_margin.z)).Count * LineHeight * m_fontSize + m_margin.y + m_margin.w;
        public float renderedWidth => textBounds.size.x;
        public float renderedHeight => textBounds.size.y;
        public bool isTextOverflowing => preferredHeight > (rectTransform?.rect.height ?? 0) + 0.01f;
        public bool isTextTruncated => isTextOverflowing && m_overflowMode != TextOverflowModes.Overflow;

        // The box the visible text takes, in the text's local space, placed by the alignment within the rect (minus margins).
        public Bounds textBounds
        {
            get
            {
                var r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
                r = Rect.MinMaxRect(r.xMin + m_margin.x, r.yMin + m_margin.w, r.xMax - m_margin.z, r.yMax - m_margin.y);
                var lines = LineLengths(r.width);
                if (lines.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
                int max = 0; foreach (var l in lines) max = Math.Max(max, l);
                float w = max * CharW, h = lines.Count * LineHeight * m_fontSize;
                int a = (int)m_textAlignment;
                float x = (a & 4) != 0 ? r.xMax - w : (a & 2) != 0 ? r.center.x - w / 2 : r.xMin;
                float yTop = (a & 256) != 0 ? r.yMax : (a & (1024 | 2048)) != 0 ? r.yMin + h : r.center.y + h / 2;
                return new Bounds(new Vector3(x + w / 2, yTop - h / 2, 0), new Vector3(w, h, 0));
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum InputType { Standard, AutoCorrect, Password }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_OnFocusSelectAll = true;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_ResetOnDeActivation = true;
        [SerializeField] private bool m_RestoreOriginalTextOnEscape = true;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private LineType m_LineType;
        [SerializeField] private float m_GlobalPointSize = 14;
        [SerializeField] private TMP_FontAsset m_GlobalFontAsset;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent(), m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent(), m_OnDeselect = new SelectionEvent();
        private bool m_Focused;
        private int m_Caret, m_Anchor;

        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; SyncDisplay(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; SyncDisplay(); } }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool resetOnDeActivation { get => m_ResetOnDeActivation; set => m_ResetOnDeActivation = value; }
        public bool restoreOriginalTextOnEscape { get => m_RestoreOriginalTextOnEscape; set => m_RestoreOriginalTextOnEscape = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public float pointSize { get => m_GlobalPointSize; set { m_GlobalPointSize = value; if (m_TextComponent != null) m_TextComponent.fontSize = value; } }
        public TMP_FontAsset fontAsset { get => m_GlobalFontAsset; set { m_GlobalFontAsset = value; if (m_TextComponent != null) m_TextComponent.font = value; } }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit ?? (m_OnSubmit = new SubmitEvent()); set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect ?? (m_OnSelect = new SelectionEvent()); set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect ?? (m_OnDeselect = new SelectionEvent()); set => m_OnDeselect = value; }
        public bool isFocused => m_Focused;

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        protected virtual void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_Caret = Math.Min(m_Caret, m_Text.Length); m_Anchor = Math.Min(m_Anchor, m_Text.Length);
            SyncDisplay();
            if (notify) onValueChanged.Invoke(m_Text);
        }

        public int caretPosition { get => m_Caret; set { m_Caret = m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int stringPosition { get => caretPosition; set => caretPosition = value; }
        public int selectionAnchorPosition { get => m_Anchor; set => m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionStringAnchorPosition { get => selectionAnchorPosition; set => selectionAnchorPosition = value; }
        public int selectionStringFocusPosition { get => selectionFocusPosition; set => selectionFocusPosition = value; }
        public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; if (!shift) m_Anchor = m_Caret; }
        public void MoveTextStart(bool shift) { m_Caret = 0; if (!shift) m_Anchor = 0; }
        public void SelectAll() { m_Anchor = 0; m_Caret = m_Text.Length; }

        private void SyncDisplay()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        public void ActivateInputField()
        {
            if (m_Focused || !IsActive() || !IsInteractable()) return;
            m_Focused = true;
            if (m_OnFocusSelectAll) SelectAll(); else MoveTextEnd(false);
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
            onSelect.Invoke(m_Text);
        }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_Anchor = m_Caret;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !m_Focused) ActivateInputField(); }
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        internal override void EngineDisable() => DeactivateInputField();

        // Typing while focused: Input.inputString at the caret (replacing a selection), Backspace/Delete, arrows, Home/End.
        internal override void EngineUpdate()
        {
            if (!m_Focused || m_ReadOnly) return;
            var typed = Input.inputString ?? "";
            bool sawBackspace = false;
            foreach (char c in typed)
            {
                if (c == '\b') { sawBackspace = true; Backspace(); }
                else if (c == '\n' || c == '\r') continue;
                else if (!char.IsControl(c)) Insert(c.ToString());
            }
            if (Input.GetKeyDown(KeyCode.Backspace) && !sawBackspace) Backspace();
            if (Input.GetKeyDown(KeyCode.Delete)) Delete();
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (Input.GetKeyDown(KeyCode.LeftArrow)) { if (m_Anchor != m_Caret && !shift) m_Caret = m_Anchor = Math.Min(m_Anchor, m_Caret); else { m_Caret = Math.Max(0, m_Caret - 1); if (!shift) m_Anchor = m_Caret; } }
            if (Input.GetKeyDown(KeyCode.RightArrow)) { if (m_Anchor != m_Caret && !shift) m_Caret = m_Anchor = Math.Max(m_Anchor, m_Caret); else { m_Caret = Math.Min(m_Text.Length, m_Caret + 1); if (!shift) m_Anchor = m_Caret; } }
            if (Input.GetKeyDown(KeyCode.Home)) MoveTextStart(shift);
            if (Input.GetKeyDown(KeyCode.End)) MoveTextEnd(shift);
        }
        private bool DeleteSelection()
        {
            if (m_Anchor == m_Caret) return false;
            int s = Math.Min(m_Anchor, m_Caret), e = Math.Max(m_Anchor, m_Caret);
            var t = m_Text.Remove(s, e - s);
            m_Caret = m_Anchor = s;
            SetText(t, true);
            return true;
        }
        private void Insert(string s)
        {
            int sel = Math.Min(m_Anchor, m_Caret), len = Math.Abs(m_Anchor - m_Caret);
            var t = m_Text.Remove(sel, len).Insert(sel, s);
            if (m_CharacterLimit > 0 && t.Length > m_CharacterLimit) return;
            m_Caret = m_Anchor = sel + s.Length;
            SetText(t, true);
        }
        private void Backspace()
        {
            if (DeleteSelection() || m_Caret == 0) return;
            int at = m_Caret - 1;
            m_Caret = m_Anchor = at;
            SetText(m_Text.Remove(at, 1), true);
        }
        private void Delete()
        {
            if (DeleteSelection() || m_Caret >= m_Text.Length) return;
            SetText(m_Text.Remove(m_Caret, 1), true);
        }
    }
}
