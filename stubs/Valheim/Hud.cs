// Stand-in for the game's HUD: the build HUD with the piece details, the hover text, status effects and the piece selection's toggle.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
    public GameObject m_buildHud;
    // In the selection panel (a child of m_buildHud): the piece's name, description, icon and requirement slots.
    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;
    public Image m_buildIcon;
    public GameObject[] m_requirementItems = new GameObject[0];
    public TMP_Text m_hoverName;
    public RectTransform m_statusEffectListRoot;
    public RectTransform m_statusEffectTemplate;
    public List<RectTransform> m_statusEffects = new List<RectTransform>();
    public int m_effectsPerRow = 6;
    public float m_statusEffectSpacing = 55f;
    public BuildUi m_buildUi;
    public bool m_inRadial;
    public Color m_missingColor = new Color(1f, 0.35f, 0.3f);

    private Piece m_hoveredPiece;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    private void Update()
    {
        var player = Player.m_localPlayer;
        UpdateBuild(player);
        UpdateHoverText(player);
        UpdateStatusEffects(player);
    }

    // The build menu button, after every Update of the frame (the menu's own included) had its chance to spend the press.
    private void LateUpdate()
    {
        if (!ZInput.GetButtonDown("BuildMenu")) return;
        var player = Player.m_localPlayer;
        if (IsPieceSelectionVisible()) HidePieceSelection();
        else if (player != null && player.GetBuildTool() != null && player.TakeInput()) m_buildUi.OpenBuildMenu();
    }

    private void UpdateBuild(Player player)
    {
        var tool = player != null && !player.IsDead() ? player.GetBuildTool() : null;
        if (m_buildHud.activeSelf != (tool != null)) m_buildHud.SetActive(tool != null);
        if (tool == null)
        {
            if (IsPieceSelectionVisible()) HidePieceSelection();
            return;
        }
        // Another tool taken up while the menu is open shows that tool's pieces.
        if (IsPieceSelectionVisible() && m_buildUi.m_currentBuildTool != tool) m_buildUi.OpenBuildMenu();
        SetupPieceInfo(CurrentPiece(player));
    }

    private Piece CurrentPiece(Player player)
    {
        if (IsPieceSelectionVisible() && m_hoveredPiece != null) return m_hoveredPiece;
        return player != null ? player.GetSelectedPiece() : null;
    }

    private void UpdateHoverText(Player player)
    {
        var go = player != null ? player.GetHoverObject() : null;
        var hoverable = go != null ? go.GetComponentInParent<Hoverable>() : null;
        string text = hoverable != null && !player.IsDead() ? hoverable.GetHoverText() : "";
        if (m_hoverName.text != text) m_hoverName.text = text;
    }

    private void UpdateStatusEffects(Player player)
    {
        var names = player != null ? player.m_statusEffects : null;
        int count = names != null ? names.Count : 0;
        while (m_statusEffects.Count > count)
        {
            var last = m_statusEffects[m_statusEffects.Count - 1];
            m_statusEffects.RemoveAt(m_statusEffects.Count - 1);
            if (last != null) { last.SetParent(null, false); Destroy(last.gameObject); }
        }
        while (m_statusEffects.Count < count)
        {
            var icon = (RectTransform)Instantiate(m_statusEffectTemplate.gameObject, m_statusEffectListRoot, false).transform;
            icon.gameObject.SetActive(true);
            m_statusEffects.Add(icon);
        }
        int perRow = Mathf.Max(1, m_effectsPerRow);
        for (int i = 0; i < count; i++)
        {
            var icon = m_statusEffects[i];
            // The first icon sits at the template's place; the others go left, then down a row.
            icon.anchoredPosition = m_statusEffectTemplate.anchoredPosition + new Vector2(-(i % perRow) * m_statusEffectSpacing, -(i / perRow) * m_statusEffectSpacing);
            if (icon.name == names[i]) continue;
            icon.name = names[i];
            var image = icon.GetComponent<Image>();
            if (image != null) image.sprite = GameUi.Placeholder(names[i]);
            var label = icon.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.text = Localization.instance.Localize(names[i]);
        }
    }

    public void OnHoverPiece(Piece piece)
    {
        m_hoveredPiece = piece;
        if (Player.m_localPlayer != null && Player.m_localPlayer.GetBuildTool() != null)
            SetupPieceInfo(CurrentPiece(Player.m_localPlayer));
    }

    // Fills the selection panel: name, description, icon and one slot per requirement with the needed amount.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPieceInfo(Piece piece)
    {
        var localization = Localization.instance;
        m_buildSelection.text = piece != null ? localization.Localize(piece.m_name) : "";
        m_pieceDescription.text = piece != null ? localization.Localize(piece.m_description) : "";
        m_buildIcon.enabled = piece != null && piece.m_icon != null;
        m_buildIcon.sprite = piece != null ? piece.m_icon : null;
        var player = Player.m_localPlayer;
        for (int i = 0; i < m_requirementItems.Length; i++)
        {
            var slot = m_requirementItems[i];
            var req = piece != null && i < piece.m_resources.Length ? piece.m_resources[i] : null;
            bool shown = req != null && req.m_resItem != null;
            if (slot.activeSelf != shown) slot.SetActive(shown);
            if (!shown) continue;
            var item = req.m_resItem.m_itemData;
            string name = localization.Localize(item.m_shared.m_name);
            int needed = req.GetAmount(0);
            bool enough = player == null || player.NoCostCheat() || player.GetInventory().CountItems(item.m_shared.m_name) >= needed;
            var icon = slot.transform.Find("res_icon")?.GetComponent<Image>();
            if (icon != null) { icon.sprite = item.GetIcon(); icon.color = Color.white; }
            var label = slot.transform.Find("res_name")?.GetComponent<TMP_Text>();
            if (label != null) label.text = name;
            var amount = slot.transform.Find("res_amount")?.GetComponent<TMP_Text>();
            if (amount != null) { amount.text = needed.ToString(); amount.color = enough ? Color.white : m_missingColor; }
            var tooltip = slot.GetComponent<UITooltip>();
            if (tooltip != null) tooltip.m_text = name;
        }
    }

    public void ShowPieceSelection()
    {
        var player = Player.m_localPlayer;
        if (player != null && player.GetBuildTool() != null && !IsPieceSelectionVisible()) m_buildUi.OpenBuildMenu();
    }

    public static bool IsPieceSelectionVisible() => instance != null && instance.m_buildUi != null && instance.m_buildUi.gameObject.activeSelf;

    public static void HidePieceSelection()
    {
        if (instance == null || instance.m_buildUi == null || !instance.m_buildUi.gameObject.activeSelf) return;
        instance.m_buildUi.CloseBuildMenu();
        instance.m_hoveredPiece = null;
    }

    public static void CloseBuildUi() => HidePieceSelection();

    public static bool InRadial() => instance != null && instance.m_inRadial;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public TMP_Text m_messageText;
    public TMP_Text m_messageCenterText;
    public Image m_messageIcon;
    public float m_centerDuration = 4f;
    public float m_topLeftDuration = 6f;
    public int m_maxTopLeft = 4;

    private readonly List<(string text, float until, Sprite icon)> m_topLeft = new List<(string, float, Sprite)>();
    private float m_centerUntil;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        if (amount > 1) text += " x" + amount;
        if (type == MessageType.Center)
        {
            m_messageCenterText.text = text;
            m_centerUntil = Time.unscaledTime + m_centerDuration;
        }
        else
        {
            m_topLeft.Add((text, Time.unscaledTime + m_topLeftDuration, icon));
            while (m_topLeft.Count > m_maxTopLeft) m_topLeft.RemoveAt(0);
            Refresh();
        }
    }

    private void Update()
    {
        if (m_centerUntil > 0f && Time.unscaledTime >= m_centerUntil) { m_centerUntil = 0f; m_messageCenterText.text = ""; }
        if (m_topLeft.RemoveAll(m => Time.unscaledTime >= m.until) > 0) Refresh();
    }

    private void Refresh()
    {
        var lines = new List<string>();
        foreach (var m in m_topLeft) lines.Add(m.text);
        m_messageText.text = string.Join("\n", lines);
        // The newest message's icon.
        var icon = m_topLeft.Count > 0 ? m_topLeft[m_topLeft.Count - 1].icon : null;
        if (m_messageIcon != null) { m_messageIcon.sprite = icon; m_messageIcon.enabled = icon != null; }
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public Image m_mapImageSmall;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsOpen() => instance != null && instance.m_largeRoot != null && instance.m_largeRoot.activeSelf;

    // The large map replaces the small one while it is open.
    public void SetLargeMap(bool open)
    {
        m_largeRoot.SetActive(open);
        m_smallRoot.SetActive(!open);
    }
}

public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;
    public GameObject m_buildHints;
    public GameObject m_combatHints;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    private void Update()
    {
        var player = Player.m_localPlayer;
        bool building = player != null && player.GetBuildTool() != null;
        if (m_buildHints != null && m_buildHints.activeSelf != building) m_buildHints.SetActive(building);
        if (m_combatHints != null && m_combatHints.activeSelf == building) m_combatHints.SetActive(!building);
    }
}

// The hotbar: one element per slot of the inventory's first row.
public class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
        public ItemDrop.ItemData m_item;
    }

    public GameObject m_elementPrefab;
    public float m_elementSpace = 74f;
    public int m_slots = 8;
    public List<ElementData> m_elements = new List<ElementData>();

    private void Update()
    {
        var player = Player.m_localPlayer;
        int count = player != null ? Mathf.Min(m_slots, player.GetInventory().GetWidth()) : 0;
        while (m_elements.Count > count)
        {
            var last = m_elements[m_elements.Count - 1];
            m_elements.RemoveAt(m_elements.Count - 1);
            if (last.m_go != null) { last.m_go.transform.SetParent(null, false); Destroy(last.m_go); }
        }
        while (m_elements.Count < count)
        {
            int i = m_elements.Count;
            var go = Instantiate(m_elementPrefab, transform, false);
            go.name = "Hotkey" + (i + 1);
            go.SetActive(true);
            ((RectTransform)go.transform).anchoredPosition = new Vector2(i * m_elementSpace, 0f);
            var binding = go.transform.Find("binding")?.GetComponent<TMP_Text>();
            if (binding != null) binding.text = (i + 1).ToString();
            m_elements.Add(new ElementData
            {
                m_go = go,
                m_icon = go.transform.Find("icon")?.GetComponent<Image>(),
                m_amount = go.transform.Find("amount")?.GetComponent<TMP_Text>(),
            });
        }
        for (int i = 0; i < count; i++)
        {
            var element = m_elements[i];
            var item = player.GetInventory().GetItemAt(i, 0);
            element.m_item = item;
            if (element.m_icon != null)
            {
                element.m_icon.enabled = item != null;
                if (item != null && element.m_icon.sprite != item.GetIcon()) element.m_icon.sprite = item.GetIcon();
            }
            if (element.m_amount != null)
            {
                string amount = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack.ToString() : "";
                if (element.m_amount.text != amount) element.m_amount.text = amount;
            }
        }
    }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_root;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsVisible() => instance != null && instance.m_root != null && instance.m_root.activeSelf;
    public void Show() => m_root.SetActive(true);
    public void Hide() => m_root.SetActive(false);
}

public class TextViewer : MonoBehaviour
{
    public static TextViewer instance;
    public GameObject m_root;
    public TMP_Text m_topic;
    public TMP_Text m_text;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public bool IsVisible() => m_root != null && m_root.activeSelf;

    public void ShowText(string topic, string text)
    {
        m_topic.text = Localization.instance.Localize(topic);
        m_text.text = Localization.instance.Localize(text);
        m_root.SetActive(true);
    }

    public void Hide() => m_root.SetActive(false);
}

public class UnifiedPopup
{
    private static bool s_visible;
    public static bool IsVisible() => s_visible;
    public static void SetVisible(bool visible) => s_visible = visible;
}

public class Console
{
    private static bool s_visible;
    public static bool IsVisible() => s_visible;
    public static void SetVisible(bool visible) => s_visible = visible;
}

public class TextInput
{
    private static bool s_visible;
    public static bool IsVisible() => s_visible;
    public static void SetVisible(bool visible) => s_visible = visible;
}
