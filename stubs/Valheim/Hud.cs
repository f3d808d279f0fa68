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
    // In the build HUD: the piece's name, description, icon and requirement slots.
    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;
    public Image m_buildIcon;
    public GameObject[] m_requirementItems;
    public TMP_Text m_hoverName;
    public RectTransform m_statusEffectListRoot;
    public RectTransform m_statusEffectTemplate;
    public List<RectTransform> m_statusEffects = new List<RectTransform>();
    public int m_effectsPerRow = 6;
    public float m_statusEffectSpacing = 55f;
    public BuildUi m_buildUi;
    public bool m_inRadial;

    private Piece m_hoveredPiece;

    private void Update()
    {
        var player = Player.m_localPlayer;
        var tool = player != null && !player.IsDead() ? player.GetBuildTool() : null;
        if (m_buildHud.activeSelf != (tool != null)) m_buildHud.SetActive(tool != null);
        if (tool == null) HidePieceSelection();
        else
        {
            // Another tool taken up while the menu is open shows that tool's pieces.
            if (IsPieceSelectionVisible() && m_buildUi.m_currentBuildTool != tool) m_buildUi.OpenBuildMenu();
            SetupPieceInfo(CurrentPiece());
        }

        var go = player != null && !player.IsDead() ? player.GetHoverObject() : null;
        string text = go != null ? go.GetComponentInParent<Hoverable>()?.GetHoverText() ?? "" : "";
        if (m_hoverName.text != text) m_hoverName.text = text;

        UpdateStatusEffects(player != null ? player.m_statusEffects : new List<string>());
    }

    // The build menu button, after every Update of the frame had its chance to spend the press.
    private void LateUpdate()
    {
        if (!ZInput.GetButtonDown("BuildMenu")) return;
        if (IsPieceSelectionVisible()) HidePieceSelection();
        else if (Player.m_localPlayer?.GetBuildTool() != null && Player.m_localPlayer.TakeInput()) m_buildUi.OpenBuildMenu();
    }

    private Piece CurrentPiece() => IsPieceSelectionVisible() && m_hoveredPiece != null ? m_hoveredPiece : Player.m_localPlayer.GetSelectedPiece();

    // The first icon sits at the template's place, the others go left, then down a row.
    private void UpdateStatusEffects(List<string> names)
    {
        while (m_statusEffects.Count > names.Count)
        {
            var last = m_statusEffects[m_statusEffects.Count - 1];
            m_statusEffects.RemoveAt(m_statusEffects.Count - 1);
            last.SetParent(null, false);
            Destroy(last.gameObject);
        }
        while (m_statusEffects.Count < names.Count)
        {
            var icon = (RectTransform)Instantiate(m_statusEffectTemplate.gameObject, m_statusEffectListRoot, false).transform;
            icon.gameObject.SetActive(true);
            m_statusEffects.Add(icon);
        }
        for (int i = 0; i < names.Count; i++)
        {
            var icon = m_statusEffects[i];
            icon.anchoredPosition = m_statusEffectTemplate.anchoredPosition + m_statusEffectSpacing * new Vector2(-(i % m_effectsPerRow), -(i / m_effectsPerRow));
            if (icon.name == names[i]) continue;
            icon.name = names[i];
            icon.GetComponent<Image>().sprite = GameUi.Placeholder(names[i]);
            icon.GetComponentInChildren<TMP_Text>(true).text = Localization.instance.Localize(names[i]);
        }
    }

    public void OnHoverPiece(Piece piece)
    {
        m_hoveredPiece = piece;
        if (Player.m_localPlayer.GetBuildTool() != null) SetupPieceInfo(CurrentPiece());
    }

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
            bool enough = player.NoCostCheat() || player.GetInventory().CountItems(item.m_shared.m_name) >= needed;
            var icon = slot.transform.Find("res_icon").GetComponent<Image>();
            icon.sprite = item.GetIcon();
            icon.color = Color.white;
            slot.transform.Find("res_name").GetComponent<TMP_Text>().text = name;
            var amount = slot.transform.Find("res_amount").GetComponent<TMP_Text>();
            amount.text = needed.ToString();
            amount.color = enough ? Color.white : new Color(1f, 0.35f, 0.3f);
            slot.GetComponent<UITooltip>().m_text = name;
        }
    }

    public void ShowPieceSelection()
    {
        if (Player.m_localPlayer.GetBuildTool() != null && !IsPieceSelectionVisible()) m_buildUi.OpenBuildMenu();
    }

    public static bool IsPieceSelectionVisible() => instance != null && instance.m_buildUi.gameObject.activeSelf;

    public static void HidePieceSelection()
    {
        if (!IsPieceSelectionVisible()) return;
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

    private readonly List<string> m_topLeft = new List<string>();

    // The centre shows the last message, the top left the last four with the newest one's icon.
    public void ShowMessage(MessageType type, string text, Sprite icon = null)
    {
        if (type == MessageType.Center) m_messageCenterText.text = text;
        else
        {
            m_topLeft.Add(text);
            if (m_topLeft.Count > 4) m_topLeft.RemoveAt(0);
            m_messageText.text = string.Join("\n", m_topLeft);
            m_messageIcon.sprite = icon;
            m_messageIcon.enabled = icon != null;
        }
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public Image m_mapImageSmall;

    public static bool IsOpen() => instance != null && instance.m_largeRoot.activeSelf;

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

    private void Update()
    {
        bool building = Player.m_localPlayer != null && Player.m_localPlayer.GetBuildTool() != null;
        if (m_buildHints.activeSelf != building) m_buildHints.SetActive(building);
        if (m_combatHints.activeSelf == building) m_combatHints.SetActive(!building);
    }
}

// The hotbar: an element per slot of the inventory's first row.
public class HotkeyBar : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public float m_elementSpace = 74f;
    public List<GameObject> m_elements = new List<GameObject>();

    private void Update()
    {
        var player = Player.m_localPlayer;
        int count = player != null ? Mathf.Min(8, player.GetInventory().GetWidth()) : 0;
        while (m_elements.Count > count)
        {
            var last = m_elements[m_elements.Count - 1];
            m_elements.RemoveAt(m_elements.Count - 1);
            last.transform.SetParent(null, false);
            Destroy(last);
        }
        while (m_elements.Count < count)
        {
            var go = Instantiate(m_elementPrefab, transform, false);
            go.name = "Hotkey" + (m_elements.Count + 1);
            go.SetActive(true);
            ((RectTransform)go.transform).anchoredPosition = new Vector2(m_elements.Count * m_elementSpace, 0f);
            go.transform.Find("binding").GetComponent<TMP_Text>().text = (m_elements.Count + 1).ToString();
            m_elements.Add(go);
        }
        for (int i = 0; i < count; i++)
        {
            var item = player.GetInventory().GetItemAt(i, 0);
            var icon = m_elements[i].transform.Find("icon").GetComponent<Image>();
            icon.enabled = item != null;
            if (item != null) icon.sprite = item.GetIcon();
            var amount = m_elements[i].transform.Find("amount").GetComponent<TMP_Text>();
            string text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack.ToString() : "";
            if (amount.text != text) amount.text = text;
        }
    }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_root;

    public static bool IsVisible() => instance != null && instance.m_root.activeSelf;
    public void Show() => m_root.SetActive(true);
    public void Hide() => m_root.SetActive(false);
}

public class TextViewer : MonoBehaviour
{
    public static TextViewer instance;
    public GameObject m_root;
    public TMP_Text m_topic;
    public TMP_Text m_text;

    public bool IsVisible() => m_root.activeSelf;

    public void ShowText(string topic, string text)
    {
        m_topic.text = Localization.instance.Localize(topic);
        m_text.text = Localization.instance.Localize(text);
        m_root.SetActive(true);
    }

    public void Hide() => m_root.SetActive(false);
}

// Panels that are only shown or not.
public class Visibility<T>
{
    /// <summary>
    /// Each type argument gets its own static flag, so UnifiedPopup, Console and TextInput are
    /// tracked separately. The flag changes only through SetVisible and is false until then,
    /// whereas the game's classes report whether their own window is actually shown.
    /// </summary>
    private static bool s_visible;
    public static bool IsVisible() => s_visible;
    public static void SetVisible(bool visible) => s_visible = visible;
}

public class UnifiedPopup : Visibility<UnifiedPopup> { }
public class Console : Visibility<Console> { }
public class TextInput : Visibility<TextInput> { }
