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
    // Flags: 1 left, 2 centre, 4 right; 256 top, 1024 bottom, 4096 midline.
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, MidlineRight = 4100,
    }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }

    public class TMP_FontAsset : UnityEngine.Object { }

    public abstract class TMP_Text : Graphic, ILayoutElement
    {
        /// <summary>
        /// Text size here comes from a fixed width per character of 0.5 times the font size and a
        /// line height of 1.2 times it, unlike TextMeshPro, which measures glyphs from the font
        /// asset.
        /// </summary>
        public const float CharWidth = 0.5f, LineHeight = 1.2f;
        [SerializeField] protected string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private Material m_sharedMaterial;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;

        public string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        /// <summary>
        /// overflowMode is only stored and nothing here reads it, so Ellipsis shortens no text,
        /// unlike TextMeshPro.
        /// </summary>
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }

        // The text as displayed: rich-text tags removed.
        public string GetParsedText()
        {
            if (m_text.IndexOf('<') < 0) return m_text;
            var sb = new StringBuilder();
            for (int i = 0; i < m_text.Length; i++)
            {
                // Any angle-bracket span with no inner '<' is removed, whether or not it is a
                // known tag, while TextMeshPro leaves unrecognised tags as visible text.
                if (m_text[i] == '<') { int end = m_text.IndexOf('>', i + 1); if (end > i && m_text.IndexOf('<', i + 1, end - i - 1) < 0) { i = end; continue; } }
                sb.Append(m_text[i]);
            }
            return sb.ToString();
        }

        private float CharW => CharWidth * m_fontSize;

        // The displayed lines, wrapped at the given width (by characters) when wrapping is on.
        private List<int> LineLengths(float wrapWidth)
        {
            var result = new List<int>();
            var parsed = GetParsedText();
            if (parsed.Length == 0) return result;
            // Lines here break after a fixed count of characters, even inside a word, while
            // TextMeshPro's Normal mode breaks at word boundaries.
            int perLine = m_TextWrappingMode == TextWrappingModes.Normal && wrapWidth > 0 && CharW > 0 ? Math.Max(1, (int)Math.Floor(wrapWidth / CharW + 1e-4f)) : int.MaxValue;
            foreach (var line in parsed.Replace("\r", "").Split('\n'))
            {
                int len = line.Length;
                if (len == 0) { result.Add(0); continue; }
                while (len > perLine) { result.Add(perLine); len -= perLine; }
                result.Add(len);
            }
            return result;
        }

        public float minWidth => 0;
        public float flexibleWidth => -1;
        public float minHeight => 0;
        public float flexibleHeight => -1;
        public int layoutPriority => 0;
        public float preferredWidth { get { int max = 0; foreach (var l in LineLengths(0)) max = Math.Max(max, l); return max * CharW; } }
        public float preferredHeight => LineLengths(Math.Max(0, rectTransform?.rect.width ?? 0)).Count * LineHeight * m_fontSize;

        // The box the visible text takes, in the text's local space, placed by the alignment within the rect.
        public Bounds textBounds
        {
            get
            {
                var r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
                r = Rect.MinMaxRect(r.xMin, r.yMin, r.xMax, r.yMax);
                var lines = LineLengths(r.width);
                if (lines.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
                int max = 0; foreach (var l in lines) max = Math.Max(max, l);
                float w = max * CharW, h = lines.Count * LineHeight * m_fontSize;
                int a = (int)m_textAlignment;
                float x = (a & 4) != 0 ? r.xMax - w : (a & 2) != 0 ? r.center.x - w / 2 : r.xMin;
                float yTop = (a & 256) != 0 ? r.yMax : (a & 1024) != 0 ? r.yMin + h : r.center.y + h / 2;
                return new Bounds(new Vector3(x + w / 2, yTop - h / 2, 0), new Vector3(w, h, 0));
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = "";
        [SerializeField] private bool m_OnFocusSelectAll = true;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private bool m_Focused;
        private int m_Caret, m_Anchor;

        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; SyncDisplay(); } }
        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }
        public OnChangeEvent onValueChanged => m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent());
        public bool isFocused => m_Focused;

        public string text { get => m_Text; set => SetText(value); }
        private void SetText(string value)
        {
            value = value ?? "";
            if (value == m_Text) return;
            m_Text = value;
            m_Caret = Math.Min(m_Caret, m_Text.Length); m_Anchor = Math.Min(m_Anchor, m_Text.Length);
            SyncDisplay();
            onValueChanged.Invoke(m_Text);
        }

        public int caretPosition { get => m_Caret; set { m_Caret = m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int selectionAnchorPosition => m_Anchor;

        private void SyncDisplay() { if (m_TextComponent != null) m_TextComponent.text = m_Text; }

        public void ActivateInputField()
        {
            // Focus is taken at once here, while TextMeshPro's ActivateInputField defers
            // activation to its next update.
            if (m_Focused || !IsActive() || !IsInteractable()) return;
            m_Focused = true;
            m_Anchor = m_OnFocusSelectAll ? 0 : m_Text.Length;
            m_Caret = m_Text.Length;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_Anchor = m_Caret;
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();
        public void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        internal override void EngineDisable() => DeactivateInputField();

        // Typing while focused: Input.inputString at the caret (replacing a selection), Backspace/Delete, arrows, Home/End.
        internal override void EngineUpdate()
        {
            if (!m_Focused) return;
            bool sawBackspace = false;
            // Control characters other than backspace, Enter among them, are dropped here, and
            // there are no submit or clipboard shortcuts, which TextMeshPro handles.
            foreach (char c in Input.inputString ?? "")
            {
                if (c == '\b') { sawBackspace = true; Backspace(); }
                else if (!char.IsControl(c)) Insert(c.ToString());
            }
            if (Input.GetKeyDown(KeyCode.Backspace) && !sawBackspace) Backspace();
            if (Input.GetKeyDown(KeyCode.Delete)) Delete();
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (Input.GetKeyDown(KeyCode.LeftArrow)) { if (m_Anchor != m_Caret && !shift) m_Caret = m_Anchor = Math.Min(m_Anchor, m_Caret); else { m_Caret = Math.Max(0, m_Caret - 1); if (!shift) m_Anchor = m_Caret; } }
            if (Input.GetKeyDown(KeyCode.RightArrow)) { if (m_Anchor != m_Caret && !shift) m_Caret = m_Anchor = Math.Max(m_Anchor, m_Caret); else { m_Caret = Math.Min(m_Text.Length, m_Caret + 1); if (!shift) m_Anchor = m_Caret; } }
            if (Input.GetKeyDown(KeyCode.Home)) { m_Caret = 0; if (!shift) m_Anchor = 0; }
            if (Input.GetKeyDown(KeyCode.End)) { m_Caret = m_Text.Length; if (!shift) m_Anchor = m_Caret; }
        }
        private bool DeleteSelection()
        {
            if (m_Anchor == m_Caret) return false;
            int s = Math.Min(m_Anchor, m_Caret), e = Math.Max(m_Anchor, m_Caret);
            var t = m_Text.Remove(s, e - s);
            m_Caret = m_Anchor = s;
            SetText(t);
            return true;
        }
        private void Insert(string s)
        {
            int sel = Math.Min(m_Anchor, m_Caret), len = Math.Abs(m_Anchor - m_Caret);
            var t = m_Text.Remove(sel, len).Insert(sel, s);
            m_Caret = m_Anchor = sel + s.Length;
            SetText(t);
        }
        private void Backspace()
        {
            if (DeleteSelection() || m_Caret == 0) return;
            int at = m_Caret - 1;
            m_Caret = m_Anchor = at;
            SetText(m_Text.Remove(at, 1));
        }
        private void Delete()
        {
            if (DeleteSelection() || m_Caret >= m_Text.Length) return;
            SetText(m_Text.Remove(m_Caret, 1));
        }
    }
}
