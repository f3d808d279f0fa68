// Stand-in for the game's build menu: the piece selection window with its tag list, search field, piece lists and pooled piece buttons.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class BuildUiPieceList
{
    public BuildUi m_buildUi;
    public string m_label = "";

    protected List<Piece> AvailablePieces()
    {
        var tool = m_buildUi != null ? m_buildUi.m_currentBuildTool : null;
        return tool != null ? tool.m_availablePieces : new List<Piece>();
    }

    // The list's tags as (id, label), in menu order.
    public abstract List<(int id, string label)> GetTags();

    // The current tool's pieces under the tag; -1 gives them all.
    public abstract void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut);
}

// Tags are the usage flags of the pieces; a tag's id is its flag's bit index.
public class ByUsagePieceList : BuildUiPieceList
{
    public override List<(int id, string label)> GetTags()
    {
        var used = Piece.PieceUsage.None;
        foreach (var piece in AvailablePieces()) if (piece != null) used |= piece.m_usage;
        var tags = new List<(int, string)>();
        for (int id = 0; id < 31; id++)
        {
            var flag = GetTagById(id);
            if (flag != Piece.PieceUsage.FullStack && (used & flag) != 0) tags.Add((id, flag.ToString()));
        }
        return tags;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut)
    {
        resultOut.Clear();
        var tag = GetTagById(tagId);
        foreach (var piece in AvailablePieces())
            if (piece != null && (tagId < 0 || (piece.m_usage & tag) != 0)) resultOut.Add(piece);
    }

    public Piece.PieceUsage GetTagById(int tagId) => tagId < 0 || tagId > 30 ? Piece.PieceUsage.None : (Piece.PieceUsage)(1 << tagId);
}

// Tags are the pieces' main materials (the requirement with the largest amount), in order of first use.
public class ByMaterialPieceList : BuildUiPieceList
{
    private readonly List<ItemDrop> m_materials = new List<ItemDrop>();

    public static ItemDrop MainMaterial(Piece piece)
    {
        Piece.Requirement main = null;
        foreach (var req in piece.m_resources)
            if (req.m_resItem != null && (main == null || req.m_amount > main.m_amount)) main = req;
        return main?.m_resItem;
    }

    private void Refresh()
    {
        m_materials.Clear();
        foreach (var piece in AvailablePieces())
        {
            var material = piece != null ? MainMaterial(piece) : null;
            if (material != null && !m_materials.Contains(material)) m_materials.Add(material);
        }
    }

    public override List<(int id, string label)> GetTags()
    {
        Refresh();
        var tags = new List<(int, string)>();
        for (int i = 0; i < m_materials.Count; i++) tags.Add((i, Localization.instance.Localize(m_materials[i].m_itemData.m_shared.m_name)));
        return tags;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut)
    {
        resultOut.Clear();
        Refresh();
        var material = GetTagById(tagId);
        if (tagId >= 0 && material == null) return;
        foreach (var piece in AvailablePieces())
            if (piece != null && (tagId < 0 || MainMaterial(piece) == material)) resultOut.Add(piece);
    }

    public ItemDrop GetTagById(int tagId) => tagId >= 0 && tagId < m_materials.Count ? m_materials[tagId] : null;
}

// The pieces the player marked as favourites; no tags.
public class FavoritePieceList : BuildUiPieceList
{
    public override List<(int id, string label)> GetTags() => new List<(int, string)>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut)
    {
        resultOut.Clear();
        var player = Player.m_localPlayer;
        if (player == null) return;
        foreach (var piece in AvailablePieces())
            if (piece != null && player.m_favoritePieces.Contains(Utils.GetPrefabName(piece.gameObject))) resultOut.Add(piece);
    }
}

public class BuildUi : MonoBehaviour
{
    public RectTransform m_tagListContainer;
    public RectTransform m_specialButtonsContainer;
    public GuiInputField m_searchField;
    public TMP_Text m_searchPlaceholder;
    public ScrollRect m_tagListScrollRect;
    public RectTransform m_tagListContent;
    public BuildUiTagButton m_showAllTagsButton;
    public RectTransform m_materialSeparator;
    public BuildUiTagButton m_tagButtonPrefab;
    public RectTransform m_pieceView;
    public float m_tagListOpenOffset = 220f;
    public ScrollRect m_pieceScrollRect;
    public RectTransform m_pieceButtonsContainer;
    public BuildUiPieceButton m_pieceButtonPrefab;
    public List<BuildUiPieceButton> m_pieceButtons = new List<BuildUiPieceButton>();
    public List<BuildUiTagButton> m_tagButtons = new List<BuildUiTagButton>();
    public List<BuildUiTagButton> m_tagButtonPool = new List<BuildUiTagButton>();
    public List<Button> m_pieceListButtons = new List<Button>();
    public BuildUiPieceList[] m_pieceLists;
    public int m_currentPieceList;
    public int m_currentTagId = -1;
    public int m_hoveredTagId = int.MinValue;
    public PieceTable m_currentBuildTool;
    public BuildUiPieceButton m_currentHoveredPieceButton;
    public FavoritesDropdown m_favoritesDropdown;
    public Color m_listButtonColor = new Color(0.25f, 0.22f, 0.18f, 0.9f);
    public Color m_listButtonSelectedColor = new Color(0.6f, 0.45f, 0.2f, 1f);

    private readonly List<Piece> m_pieces = new List<Piece>();
    private bool m_initialized;

    // Wires the parts together once the window is built.
    public void Init()
    {
        if (m_initialized) return;
        m_initialized = true;
        EnsureLists();
        m_showAllTagsButton.Hover += OnHoverTag;
        m_showAllTagsButton.Selected += OnSelectTag;
        m_showAllTagsButton.NavigatedTo += OnNavigatedToTag;
        m_searchField.onValueChanged.AddListener(UpdateSearch);
    }

    private void EnsureLists()
    {
        if (m_pieceLists != null) return;
        m_pieceLists = new BuildUiPieceList[]
        {
            new ByUsagePieceList { m_buildUi = this, m_label = "By usage" },
            new ByMaterialPieceList { m_buildUi = this, m_label = "By material" },
            new FavoritePieceList { m_buildUi = this, m_label = "Favourites" },
        };
    }

    public bool IsOpen() => gameObject.activeSelf;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenBuildMenu()
    {
        Init();
        var player = Player.m_localPlayer;
        var tool = player != null ? player.GetBuildTool() : null;
        if (tool == null) return;
        tool.UpdateAvailable(player);
        m_currentBuildTool = tool;
        m_currentHoveredPieceButton = null;
        if (!gameObject.activeSelf) gameObject.SetActive(true);
        m_favoritesDropdown.Close();
        m_tagListContainer.gameObject.SetActive(true);
        m_pieceView.offsetMin = new Vector2(m_tagListOpenOffset, m_pieceView.offsetMin.y);
        UpdateTags();
        UpdatePieceButtons();
    }

    public void CloseBuildMenu()
    {
        m_favoritesDropdown.Close();
        if (m_searchField.isFocused) m_searchField.DeactivateInputField();
        m_currentHoveredPieceButton = null;
        gameObject.SetActive(false);
    }

    public void SetPieceList(int index)
    {
        EnsureLists();
        m_currentPieceList = Mathf.Clamp(index, 0, m_pieceLists.Length - 1);
        m_currentTagId = -1;
        UpdateTags();
        UpdatePieceButtons();
    }

    // Rebuilds the tag buttons of the current piece list from the pool.
    public void UpdateTags()
    {
        EnsureLists();
        foreach (var button in m_tagButtons)
        {
            if (button == null) continue;
            button.SetToggled(false);
            button.gameObject.SetActive(false);
            m_tagButtonPool.Add(button);
        }
        m_tagButtons.Clear();
        foreach (var (id, label) in m_pieceLists[m_currentPieceList].GetTags())
        {
            var button = CreateTagButtonFromPool();
            button.Setup(label, id, false);
        }
        m_showAllTagsButton.Setup("All", -1, false);
        m_showAllTagsButton.SetToggled(false);
        if (!TryGetTagButtonById(m_currentTagId, out var current))
        {
            m_currentTagId = -1;
            TryGetTagButtonById(-1, out current);
        }
        if (current != null) current.SetToggled(true);
        for (int i = 0; i < m_pieceListButtons.Count; i++)
        {
            var image = m_pieceListButtons[i] != null ? m_pieceListButtons[i].GetComponent<Image>() : null;
            if (image != null) image.color = i == m_currentPieceList ? m_listButtonSelectedColor : m_listButtonColor;
        }
        PlaceSeparator();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuildUiTagButton CreateTagButtonFromPool()
    {
        BuildUiTagButton button = null;
        while (button == null && m_tagButtonPool.Count > 0)
        {
            button = m_tagButtonPool[m_tagButtonPool.Count - 1];
            m_tagButtonPool.RemoveAt(m_tagButtonPool.Count - 1);
        }
        if (button == null)
        {
            var go = Instantiate(m_tagButtonPrefab.gameObject, m_tagListContent, false);
            go.name = "TagButton";
            button = go.GetComponent<BuildUiTagButton>();
            button.Hover += OnHoverTag;
            button.Selected += OnSelectTag;
            button.NavigatedTo += OnNavigatedToTag;
        }
        button.gameObject.SetActive(true);
        button.transform.SetAsLastSibling();
        m_tagButtons.Add(button);
        return button;
    }

    // The separator sits right below the list's first entry (All), while there are tags to set apart.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlaceSeparator()
    {
        bool show = m_tagButtons.Count > 0;
        if (m_materialSeparator.gameObject.activeSelf != show) m_materialSeparator.gameObject.SetActive(show);
        m_materialSeparator.SetSiblingIndex(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetTagButtonById(int tagId, out BuildUiTagButton button)
    {
        if (tagId == -1)
        {
            button = m_showAllTagsButton;
            return button != null;
        }
        foreach (var tag in m_tagButtons)
            if (tag != null && tag.TagId == tagId) { button = tag; return true; }
        button = null;
        return false;
    }

    // Fills the pooled buttons with the current list's pieces under the current tag, then applies the search.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePieceButtons()
    {
        EnsureLists();
        m_pieces.Clear();
        if (m_currentBuildTool != null) m_pieceLists[m_currentPieceList].GetAvailablePiecesWithTag(m_currentTagId, m_pieces);
        while (m_pieceButtons.Count < m_pieces.Count)
        {
            var go = Instantiate(m_pieceButtonPrefab.gameObject, m_pieceButtonsContainer, false);
            go.name = "PieceButton";
            m_pieceButtons.Add(go.GetComponent<BuildUiPieceButton>());
        }
        for (int i = 0; i < m_pieceButtons.Count; i++)
        {
            var button = m_pieceButtons[i];
            bool used = i < m_pieces.Count;
            button.Setup(used ? m_pieces[i] : null);
            if (button.gameObject.activeSelf != used) button.gameObject.SetActive(used);
        }
        if (m_searchField.isActiveAndEnabled) UpdateSearch(m_searchField.text);
        else ConfigureButtonNavigation();
    }

    // Hides the buttons whose piece's name doesn't contain the term.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSearch(string term)
    {
        string query = term == null ? "" : term.Trim();
        var localization = Localization.instance;
        foreach (var button in m_pieceButtons)
        {
            bool show = button.Piece != null
                && (query.Length == 0 || localization.Localize(button.Piece.m_name).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
            if (button.gameObject.activeSelf != show) button.gameObject.SetActive(show);
        }
        ConfigureButtonNavigation();
    }

    public void OnSelectTag(int tagId)
    {
        if (TryGetTagButtonById(m_currentTagId, out var old)) old.SetToggled(false);
        m_currentTagId = tagId;
        if (TryGetTagButtonById(tagId, out var now)) now.SetToggled(true);
        m_pieceButtonsContainer.anchoredPosition = new Vector2(m_pieceButtonsContainer.anchoredPosition.x, 0f);
        UpdatePieceButtons();
    }

    public void OnHoverTag(int tagId) => m_hoveredTagId = tagId;

    // Moving onto a tag with the gamepad selects it.
    public void OnNavigatedToTag(int tagId)
    {
        if (ZInput.IsGamepadActive() && tagId != m_currentTagId) OnSelectTag(tagId);
    }

    // Selects the piece for building and closes the menu.
    public void OnSelectPiece(Piece piece)
    {
        var player = Player.m_localPlayer;
        if (player == null || piece == null || !player.SetSelectedPiece(piece)) return;
        player.PlayButtonSound();
        Hud.HidePieceSelection();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHoverPiece(BuildUiPieceButton button)
    {
        m_currentHoveredPieceButton = button;
        if (Hud.instance != null) Hud.instance.OnHoverPiece(button != null ? button.Piece : null);
    }

    public void ToggleFavorite(Piece piece)
    {
        var player = Player.m_localPlayer;
        if (player == null || piece == null) return;
        string name = Utils.GetPrefabName(piece.gameObject);
        if (!player.m_favoritePieces.Remove(name)) player.m_favoritePieces.Add(name);
        UpdatePieceButtons();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        // F focuses the search field; the press is spent either way, so it doesn't also use the Forsaken power.
        if (ZInput.GetButtonDown("GP"))
        {
            ZInput.ResetButtonStatus("GP");
            if (!m_searchField.isFocused && !ZInput.IsGamepadActive()) m_searchField.ActivateInputField();
        }
        if (ZInput.GetKeyDown(KeyCode.Escape))
        {
            if (m_favoritesDropdown.IsOpen()) m_favoritesDropdown.Close();
            else { Hud.HidePieceSelection(); return; }
        }
        if (m_searchPlaceholder != null)
        {
            bool empty = string.IsNullOrEmpty(m_searchField.text) && !m_searchField.isFocused;
            if (m_searchPlaceholder.enabled != empty) m_searchPlaceholder.enabled = empty;
        }
        foreach (var button in m_pieceButtons)
            if (button.Piece != null && button.gameObject.activeSelf) button.UpdateRequirements();
    }

    // Explicit navigation over the shown piece buttons in grid order and down the tag list.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConfigureButtonNavigation()
    {
        var pieces = new List<Selectable>();
        foreach (Transform child in m_pieceButtonsContainer)
        {
            if (!child.gameObject.activeSelf || child.GetComponent<BuildUiPieceButton>() == null) continue;
            var selectable = child.GetComponent<Selectable>();
            if (selectable != null) pieces.Add(selectable);
        }
        int columns = Columns();
        var edge = GetPieceListEdgeNavigation();
        for (int i = 0; i < pieces.Count; i++)
        {
            var navigation = pieces[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = i % columns == 0 ? edge.selectOnLeft : pieces[i - 1];
            navigation.selectOnRight = i + 1 < pieces.Count && (i + 1) % columns != 0 ? pieces[i + 1] : null;
            navigation.selectOnUp = i - columns >= 0 ? pieces[i - columns] : null;
            navigation.selectOnDown = i + columns < pieces.Count ? pieces[i + columns] : null;
            pieces[i].navigation = navigation;
        }
        var tags = new List<Selectable>();
        foreach (Transform child in m_tagListContent)
        {
            if (!child.gameObject.activeSelf || child.GetComponent<BuildUiTagButton>() == null) continue;
            var selectable = child.GetComponent<Selectable>();
            if (selectable != null) tags.Add(selectable);
        }
        for (int i = 0; i < tags.Count; i++)
        {
            var navigation = tags[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = i > 0 ? tags[i - 1] : null;
            navigation.selectOnDown = i + 1 < tags.Count ? tags[i + 1] : null;
            navigation.selectOnLeft = null;
            navigation.selectOnRight = pieces.Count > 0 ? pieces[0] : null;
            tags[i].navigation = navigation;
        }
    }

    private int Columns()
    {
        var grid = m_pieceButtonsContainer.GetComponent<GridLayoutGroup>();
        if (grid == null) return 1;
        float width = m_pieceButtonsContainer.rect.width;
        return Mathf.Max(1, Mathf.FloorToInt((width - grid.padding.horizontal + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x)));
    }

    // Where navigation leaves the piece list: left goes to the current tag.
    public Navigation GetPieceListEdgeNavigation()
    {
        var navigation = new Navigation();
        navigation.mode = Navigation.Mode.Explicit;
        if (TryGetTagButtonById(m_currentTagId, out var tag) && tag.gameObject.activeInHierarchy)
            navigation.selectOnLeft = tag.GetComponent<Selectable>();
        return navigation;
    }

    // Scrolls the scroll rect's content just enough that the target is inside the viewport.
    public static void FocusScrollingAt(RectTransform target, ScrollRect scrollRect)
    {
        if (target == null || scrollRect == null) return;
        var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
        var content = target;
        while (content != null && content.parent != viewport) content = content.parent as RectTransform;
        if (content == null) return;
        var corners = new Vector3[4];
        target.GetWorldCorners(corners);
        float bottom = viewport.InverseTransformPoint(corners[0]).y;
        float top = viewport.InverseTransformPoint(corners[1]).y;
        var bounds = viewport.rect;
        float shift = top > bounds.yMax ? bounds.yMax - top : bottom < bounds.yMin ? bounds.yMin - bottom : 0f;
        if (shift == 0f) return;
        float max = Mathf.Max(0f, content.rect.height - bounds.height);
        var position = content.anchoredPosition;
        content.anchoredPosition = new Vector2(position.x, Mathf.Clamp(position.y + shift, 0f, max));
    }
}

public class BuildUiPieceButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image m_icon;
    public Image m_favoriteStar;
    public Color m_missingColor = new Color(0.4f, 0.4f, 0.4f, 1f);

    public Piece Piece { get; private set; }

    private void Awake()
    {
        var button = GetComponent<Button>();
        if (button != null) button.onClick.AddListener(OnClick);
    }

    private BuildUi Ui() => GetComponentInParent<BuildUi>();

    private void OnClick()
    {
        var ui = Ui();
        if (ui != null && Piece != null) ui.OnSelectPiece(Piece);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var ui = Ui();
        if (ui != null && Piece != null) ui.OnHoverPiece(this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        var ui = Ui();
        if (ui != null) ui.OnHoverPiece(null);
    }

    public void Setup(Piece piece)
    {
        Piece = piece;
        m_icon.sprite = piece != null ? piece.m_icon : null;
        m_icon.enabled = piece != null;
        m_icon.color = Color.white;
        RefreshFavorite();
        if (piece != null) UpdateRequirements();
    }

    // Greys the icon while the player lacks the materials.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRequirements()
    {
        if (Piece == null) return;
        var player = Player.m_localPlayer;
        var color = player == null || player.HaveRequirements(Piece) ? Color.white : m_missingColor;
        if (m_icon.color != color) m_icon.color = color;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshFavorite()
    {
        var player = Player.m_localPlayer;
        bool favorite = Piece != null && player != null && player.m_favoritePieces.Contains(Utils.GetPrefabName(Piece.gameObject));
        if (m_favoriteStar != null && m_favoriteStar.gameObject.activeSelf != favorite) m_favoriteStar.gameObject.SetActive(favorite);
    }
}

public class BuildUiTagButton : MonoBehaviour, IPointerEnterHandler
{
    public TMP_Text m_label;
    public Image m_background;
    public GameObject m_newMarker;
    public Color m_normalColor = new Color(0.2f, 0.18f, 0.15f, 0.9f);
    public Color m_toggledColor = new Color(0.6f, 0.45f, 0.2f, 1f);
    [SerializeField] private int m_tagId = -1;

    public event Action<int> Hover;
    public event Action<int> Selected;
    public event Action<int> NavigatedTo;

    private bool m_toggled;
    private bool m_wasSelected;

    public int TagId => m_tagId;
    public bool IsToggled => m_toggled;

    private void Awake()
    {
        var button = GetComponent<Button>();
        if (button != null) button.onClick.AddListener(() => Selected?.Invoke(m_tagId));
    }

    public void Setup(string label, int tagId, bool isNew)
    {
        m_tagId = tagId;
        m_label.text = label;
        if (m_newMarker != null) m_newMarker.SetActive(isNew);
    }

    public void SetToggled(bool toggled)
    {
        m_toggled = toggled;
        if (m_background != null) m_background.color = toggled ? m_toggledColor : m_normalColor;
    }

    public void OnPointerEnter(PointerEventData eventData) => Hover?.Invoke(m_tagId);

    private void Update()
    {
        var es = EventSystem.current;
        bool selected = es != null && es.currentSelectedGameObject == gameObject;
        if (selected && !m_wasSelected) NavigatedTo?.Invoke(m_tagId);
        m_wasSelected = selected;
    }
}

// The favourites menu of the build window: a list of the favourite pieces; picking one selects it.
public class FavoritesDropdown : MonoBehaviour
{
    public GameObject m_list;
    public RectTransform m_content;
    public GameObject m_rowPrefab;
    public BuildUi m_buildUi;

    private readonly List<GameObject> m_rows = new List<GameObject>();

    public bool IsOpen() => m_list != null && m_list.activeSelf;

    public void Toggle()
    {
        if (IsOpen()) Close();
        else Open();
    }

    public void Open()
    {
        foreach (var row in m_rows) if (row != null) { row.transform.SetParent(null, false); Destroy(row); }
        m_rows.Clear();
        var player = Player.m_localPlayer;
        if (player != null && ZNetScene.instance != null)
        {
            var names = new List<string>(player.m_favoritePieces);
            names.Sort(StringComparer.Ordinal);
            foreach (var name in names)
            {
                var prefab = ZNetScene.instance.GetPrefab(name);
                var piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece == null) continue;
                var row = Instantiate(m_rowPrefab, m_content, false);
                row.name = name;
                row.SetActive(true);
                var label = row.GetComponentInChildren<TMP_Text>(true);
                if (label != null) label.text = Localization.instance.Localize(piece.m_name);
                row.GetComponent<Button>().onClick.AddListener(() => { Close(); m_buildUi.OnSelectPiece(piece); });
                m_rows.Add(row);
            }
        }
        m_list.SetActive(true);
    }

    public void Close()
    {
        if (m_list != null && m_list.activeSelf) m_list.SetActive(false);
    }
}
