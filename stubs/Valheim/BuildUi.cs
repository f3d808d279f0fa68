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

    protected List<Piece> AvailablePieces() => m_buildUi.m_currentBuildTool != null ? m_buildUi.m_currentBuildTool.m_availablePieces : new List<Piece>();

    public abstract List<(int id, string label)> GetTags();

    // The current tool's pieces under the tag; -1 gives them all.
    public abstract void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut);

    protected void Fill(IList<Piece> resultOut, Predicate<Piece> match)
    {
        resultOut.Clear();
        foreach (var piece in AvailablePieces()) if (match(piece)) resultOut.Add(piece);
    }
}

// The tags are the pieces' usage flags; a tag's id is its flag's bit index.
public class ByUsagePieceList : BuildUiPieceList
{
    public override List<(int id, string label)> GetTags()
    {
        var used = Piece.PieceUsage.None;
        foreach (var piece in AvailablePieces()) used |= piece.m_usage;
        var tags = new List<(int, string)>();
        for (int id = 0; id < 31; id++)
            if (GetTagById(id) != Piece.PieceUsage.FullStack && (used & GetTagById(id)) != 0) tags.Add((id, GetTagById(id).ToString()));
        return tags;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut) =>
        Fill(resultOut, piece => tagId < 0 || (piece.m_usage & GetTagById(tagId)) != 0);

    public Piece.PieceUsage GetTagById(int tagId) => tagId < 0 || tagId > 30 ? Piece.PieceUsage.None : (Piece.PieceUsage)(1 << tagId);
}

// The tags are the pieces' main materials (the requirement with the largest amount), in order of first use.
public class ByMaterialPieceList : BuildUiPieceList
{
    private static ItemDrop MainMaterial(Piece piece)
    {
        Piece.Requirement main = null;
        foreach (var req in piece.m_resources)
            if (req.m_resItem != null && (main == null || req.m_amount > main.m_amount)) main = req;
        return main?.m_resItem;
    }

    private List<ItemDrop> Materials()
    {
        var materials = new List<ItemDrop>();
        foreach (var piece in AvailablePieces())
            if (MainMaterial(piece) is ItemDrop material && !materials.Contains(material)) materials.Add(material);
        return materials;
    }

    public override List<(int id, string label)> GetTags()
    {
        var materials = Materials();
        return materials.ConvertAll(m => (materials.IndexOf(m), Localization.instance.Localize(m.m_itemData.m_shared.m_name)));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut)
    {
        var materials = Materials();
        Fill(resultOut, piece => tagId < 0 || (tagId < materials.Count && MainMaterial(piece) == materials[tagId]));
    }
}

// The player's favourite pieces; no tags.
public class FavoritePieceList : BuildUiPieceList
{
    public override List<(int id, string label)> GetTags() => new List<(int, string)>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetAvailablePiecesWithTag(int tagId, IList<Piece> resultOut) =>
        Fill(resultOut, piece => Player.m_localPlayer.m_favoritePieces.Contains(Utils.GetPrefabName(piece.gameObject)));
}

public class BuildUi : MonoBehaviour
{
    public RectTransform m_tagListContainer;
    public RectTransform m_specialButtonsContainer;
    public GuiInputField m_searchField;
    public TMP_Text m_searchPlaceholder;
    public ScrollRect m_tagListScrollRect;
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
    public List<Button> m_pieceListButtons;
    public BuildUiPieceList[] m_pieceLists;
    public int m_currentPieceList;
    public int m_currentTagId = -1;
    public PieceTable m_currentBuildTool;
    public BuildUiPieceButton m_currentHoveredPieceButton;
    public FavoritesDropdown m_favoritesDropdown;

    private readonly List<Piece> m_pieces = new List<Piece>();

    public void Init()
    {
        m_pieceLists = new BuildUiPieceList[] { new ByUsagePieceList { m_buildUi = this }, new ByMaterialPieceList { m_buildUi = this }, new FavoritePieceList { m_buildUi = this } };
        Listen(m_showAllTagsButton);
        m_searchField.onValueChanged.AddListener(UpdateSearch);
    }

    private void Listen(BuildUiTagButton button)
    {
        button.Hover += OnHoverTag;
        button.Selected += OnSelectTag;
        button.NavigatedTo += OnNavigatedToTag;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenBuildMenu()
    {
        var player = Player.m_localPlayer;
        var tool = player.GetBuildTool();
        if (tool == null) return;
        tool.UpdateAvailable(player);
        m_currentBuildTool = tool;
        m_currentHoveredPieceButton = null;
        gameObject.SetActive(true);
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
        m_currentPieceList = index;
        m_currentTagId = -1;
        UpdateTags();
        UpdatePieceButtons();
    }

    private void UpdateTags()
    {
        foreach (var button in m_tagButtons)
        {
            button.SetToggled(false);
            button.gameObject.SetActive(false);
            m_tagButtonPool.Add(button);
        }
        m_tagButtons.Clear();
        foreach (var (id, label) in m_pieceLists[m_currentPieceList].GetTags()) CreateTagButtonFromPool().Setup(label, id, false);
        m_showAllTagsButton.Setup("All", -1, false);
        m_showAllTagsButton.SetToggled(false);
        if (!TryGetTagButtonById(m_currentTagId, out var current)) TryGetTagButtonById(m_currentTagId = -1, out current);
        current.SetToggled(true);
        for (int i = 0; i < m_pieceListButtons.Count; i++)
            m_pieceListButtons[i].GetComponent<Image>().color = i == m_currentPieceList ? BuildUiTagButton.Toggled : GameUi.ButtonColor;
        PlaceSeparator();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuildUiTagButton CreateTagButtonFromPool()
    {
        BuildUiTagButton button;
        if (m_tagButtonPool.Count > 0)
        {
            button = m_tagButtonPool[m_tagButtonPool.Count - 1];
            m_tagButtonPool.RemoveAt(m_tagButtonPool.Count - 1);
        }
        else
        {
            button = Instantiate(m_tagButtonPrefab.gameObject, m_tagListScrollRect.content, false).GetComponent<BuildUiTagButton>();
            button.name = "TagButton";
            Listen(button);
        }
        button.gameObject.SetActive(true);
        button.transform.SetAsLastSibling();
        m_tagButtons.Add(button);
        return button;
    }

    // The separator sits right below the first entry (All) while there are tags to set apart.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlaceSeparator()
    {
        m_materialSeparator.gameObject.SetActive(m_tagButtons.Count > 0);
        m_materialSeparator.SetSiblingIndex(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetTagButtonById(int tagId, out BuildUiTagButton button)
    {
        button = tagId == -1 ? m_showAllTagsButton : m_tagButtons.Find(tag => tag.TagId == tagId);
        return button != null;
    }

    // Fills the pooled buttons with the pieces under the current tag, then applies the search.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePieceButtons()
    {
        m_pieceLists[m_currentPieceList].GetAvailablePiecesWithTag(m_currentTagId, m_pieces);
        while (m_pieceButtons.Count < m_pieces.Count)
        {
            var go = Instantiate(m_pieceButtonPrefab.gameObject, m_pieceButtonsContainer, false);
            go.name = "PieceButton";
            m_pieceButtons.Add(go.GetComponent<BuildUiPieceButton>());
        }
        for (int i = 0; i < m_pieceButtons.Count; i++)
        {
            m_pieceButtons[i].Setup(i < m_pieces.Count ? m_pieces[i] : null);
            m_pieceButtons[i].gameObject.SetActive(i < m_pieces.Count);
        }
        if (m_searchField.isActiveAndEnabled) UpdateSearch(m_searchField.text);
        else ConfigureButtonNavigation();
    }

    // Hides the buttons whose piece's name doesn't contain the term.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSearch(string term)
    {
        foreach (var button in m_pieceButtons)
            button.gameObject.SetActive(button.Piece != null
                && Localization.instance.Localize(button.Piece.m_name).IndexOf((term ?? "").Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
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

    public void OnHoverTag(int tagId) { }

    // Moving onto a tag with the gamepad selects it.
    public void OnNavigatedToTag(int tagId)
    {
        if (ZInput.IsGamepadActive() && tagId != m_currentTagId) OnSelectTag(tagId);
    }

    public void OnSelectPiece(Piece piece)
    {
        if (piece == null || !Player.m_localPlayer.SetSelectedPiece(piece)) return;
        Hud.HidePieceSelection();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHoverPiece(BuildUiPieceButton button)
    {
        m_currentHoveredPieceButton = button;
        Hud.instance.OnHoverPiece(button != null ? button.Piece : null);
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
            if (!m_favoritesDropdown.IsOpen()) { Hud.HidePieceSelection(); return; }
            m_favoritesDropdown.Close();
        }
        m_searchPlaceholder.enabled = string.IsNullOrEmpty(m_searchField.text) && !m_searchField.isFocused;
        foreach (var button in m_pieceButtons)
            if (button.Piece != null && button.gameObject.activeSelf) button.UpdateRequirements();
    }

    private static List<Selectable> Shown<T>(Transform parent)
    {
        var list = new List<Selectable>();
        foreach (Transform child in parent)
            if (child.gameObject.activeSelf && child.GetComponent<T>() != null) list.Add(child.GetComponent<Selectable>());
        return list;
    }

    private static Selectable At(List<Selectable> list, int i, bool valid = true) => valid && i >= 0 && i < list.Count ? list[i] : null;

    private static void Link(Selectable s, Selectable left, Selectable right, Selectable up, Selectable down) => s.navigation =
        new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = left, selectOnRight = right, selectOnUp = up, selectOnDown = down };

    // Explicit navigation over the shown piece buttons in grid order and down the tag list.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConfigureButtonNavigation()
    {
        var pieces = Shown<BuildUiPieceButton>(m_pieceButtonsContainer);
        var grid = m_pieceButtonsContainer.GetComponent<GridLayoutGroup>();
        int columns = Mathf.Max(1, Mathf.FloorToInt((m_pieceButtonsContainer.rect.width - grid.padding.horizontal + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x)));
        var left = GetPieceListEdgeNavigation().selectOnLeft;
        for (int i = 0; i < pieces.Count; i++)
            Link(pieces[i], i % columns == 0 ? left : pieces[i - 1], At(pieces, i + 1, (i + 1) % columns != 0), At(pieces, i - columns), At(pieces, i + columns));
        var tags = Shown<BuildUiTagButton>(m_tagListScrollRect.content);
        for (int i = 0; i < tags.Count; i++) Link(tags[i], null, At(pieces, 0), At(tags, i - 1), At(tags, i + 1));
    }

    // Where navigation leaves the piece list: left goes to the current tag.
    public Navigation GetPieceListEdgeNavigation()
    {
        var navigation = new Navigation { mode = Navigation.Mode.Explicit };
        if (TryGetTagButtonById(m_currentTagId, out var tag) && tag.gameObject.activeInHierarchy) navigation.selectOnLeft = tag.GetComponent<Selectable>();
        return navigation;
    }

    // Scrolls the content just enough that the target is inside the viewport.
    public static void FocusScrollingAt(RectTransform target, ScrollRect scrollRect)
    {
        var viewport = scrollRect.viewport;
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
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(content.anchoredPosition.y + shift, 0f, max));
    }
}

public class BuildUiPieceButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image m_icon;
    public Image m_favoriteStar;

    public Piece Piece { get; private set; }

    private void Awake() => GetComponent<Button>().onClick.AddListener(() => { if (Piece != null) Ui()?.OnSelectPiece(Piece); });

    private BuildUi Ui() => GetComponentInParent<BuildUi>();

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Piece != null) Ui()?.OnHoverPiece(this);
    }

    public void OnPointerExit(PointerEventData eventData) => Ui()?.OnHoverPiece(null);

    public void Setup(Piece piece)
    {
        Piece = piece;
        m_icon.sprite = piece != null ? piece.m_icon : null;
        m_icon.enabled = piece != null;
        m_icon.color = Color.white;
        RefreshFavorite();
        if (piece != null) UpdateRequirements();
    }

    // The game greys the icon while the player lacks the materials.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRequirements() => m_icon.color = Player.m_localPlayer.HaveRequirements(Piece) ? Color.white : new Color(0.4f, 0.4f, 0.4f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshFavorite() =>
        m_favoriteStar.gameObject.SetActive(Piece != null && Player.m_localPlayer.m_favoritePieces.Contains(Utils.GetPrefabName(Piece.gameObject)));
}

public class BuildUiTagButton : MonoBehaviour, IPointerEnterHandler
{
    public static readonly Color Toggled = new Color(0.6f, 0.45f, 0.2f, 1f);

    public TMP_Text m_label;
    [SerializeField] private int m_tagId = -1;

    public event Action<int> Hover, Selected, NavigatedTo;

    private bool m_wasSelected;

    public int TagId => m_tagId;

    private void Awake() => GetComponent<Button>().onClick.AddListener(() => Selected?.Invoke(m_tagId));

    public void Setup(string label, int tagId, bool isNew)
    {
        m_tagId = tagId;
        m_label.text = label;
    }

    public void SetToggled(bool toggled) => GetComponent<Image>().color = toggled ? Toggled : new Color(0.2f, 0.18f, 0.15f, 0.9f);

    public void OnPointerEnter(PointerEventData eventData) => Hover?.Invoke(m_tagId);

    private void Update()
    {
        bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        if (selected && !m_wasSelected) NavigatedTo?.Invoke(m_tagId);
        m_wasSelected = selected;
    }
}

// The build window's favourites menu: a row per favourite piece; picking one selects it.
public class FavoritesDropdown : MonoBehaviour
{
    public GameObject m_list;
    public GameObject m_rowPrefab;
    public BuildUi m_buildUi;

    public bool IsOpen() => m_list.activeSelf;

    public void Toggle()
    {
        if (IsOpen()) Close(); else Open();
    }

    private void Open()
    {
        foreach (Transform row in m_list.transform) Destroy(row.gameObject);
        m_list.transform.DetachChildren();
        var names = new List<string>(Player.m_localPlayer.m_favoritePieces);
        names.Sort(StringComparer.Ordinal);
        foreach (var name in names)
        {
            var piece = ZNetScene.instance.GetPrefab(name)?.GetComponent<Piece>();
            if (piece == null) continue;
            var row = Instantiate(m_rowPrefab, m_list.transform, false);
            row.name = name;
            row.SetActive(true);
            row.GetComponentInChildren<TMP_Text>(true).text = Localization.instance.Localize(piece.m_name);
            row.GetComponent<Button>().onClick.AddListener(() => { Close(); m_buildUi.OnSelectPiece(piece); });
        }
        m_list.SetActive(true);
    }

    public void Close() => m_list.SetActive(false);
}
