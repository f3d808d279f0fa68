// Stand-in for the game's inventory window: the player and container grids, and the crafting panel with its Craft and Upgrade tabs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// One slot of an inventory grid.
public class InventoryElement : MonoBehaviour
{
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public GuiBar m_durability;
    public Image m_equiped;
    public Image m_queued;
    public Image m_noteleport;
    public Image m_food;
    public GameObject m_selected;
    public Vector2i m_pos;

    public void Initialize(int x, int y) => m_pos = new Vector2i(x, y);
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;
    public float m_elementSpace = 70f;
    public Color m_foodHealthColor = new Color(1f, 0.5f, 0.5f);
    public Color m_foodStaminaColor = new Color(1f, 1f, 0.5f);
    public Color m_foodEitrColor = new Color(0.6f, 0.6f, 1f);
    public bool m_showBindings;
    public Action<InventoryGrid, ItemDrop.ItemData> m_onLeftClick;
    public Action<InventoryGrid, ItemDrop.ItemData> m_onRightClick;
    public List<InventoryElement> m_elements = new List<InventoryElement>();

    private Inventory m_inventory;
    private int m_width = -1;
    private int m_height = -1;

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetItem(InventoryElement element) => m_inventory?.GetItemAt(element.m_pos.x, element.m_pos.y);

    public InventoryElement GetElement(ItemDrop.ItemData item)
    {
        foreach (var element in m_elements)
            if (element.m_pos.x == item.m_gridPos.x && element.m_pos.y == item.m_gridPos.y) return element;
        return null;
    }

    public void UpdateInventory(Inventory inventory)
    {
        m_inventory = inventory;
        int width = inventory != null ? inventory.GetWidth() : 0;
        int height = inventory != null ? inventory.GetHeight() : 0;
        if (width != m_width || height != m_height) Rebuild(width, height);
        foreach (var element in m_elements) Show(element, inventory?.GetItemAt(element.m_pos.x, element.m_pos.y));
    }

    private void Rebuild(int width, int height)
    {
        m_width = width;
        m_height = height;
        foreach (var element in m_elements) if (element != null) { element.transform.SetParent(null, false); Destroy(element.gameObject); }
        m_elements.Clear();
        m_gridRoot.sizeDelta = new Vector2(width * m_elementSpace, height * m_elementSpace);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                var go = Instantiate(m_elementPrefab, m_gridRoot, false);
                go.name = $"Slot {x},{y}";
                go.SetActive(true);
                var rect = (RectTransform)go.transform;
                rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = new Vector2((x + 0.5f) * m_elementSpace, -(y + 0.5f) * m_elementSpace);
                var element = go.GetComponent<InventoryElement>();
                element.Initialize(x, y);
                element.m_selected.SetActive(false);
                var binding = go.transform.Find("binding")?.GetComponent<TMP_Text>();
                if (binding != null)
                {
                    binding.enabled = m_showBindings && y == 0 && x < 8;
                    binding.text = (x + 1).ToString();
                }
                var input = go.AddComponent<UIInputHandler>();
                input.m_onLeftClick = _ => { var item = GetItem(element); if (item != null) m_onLeftClick?.Invoke(this, item); };
                input.m_onRightClick = _ => { var item = GetItem(element); if (item != null) m_onRightClick?.Invoke(this, item); };
                m_elements.Add(element);
            }
    }

    private void Show(InventoryElement element, ItemDrop.ItemData item)
    {
        bool has = item != null;
        element.m_icon.enabled = has;
        element.m_amount.enabled = has && item.m_shared.m_maxStackSize > 1;
        element.m_quality.enabled = has && item.m_shared.m_maxQuality > 1;
        element.m_equiped.enabled = has && item.m_equipped;
        element.m_queued.enabled = false;
        element.m_noteleport.enabled = has && !item.m_shared.m_teleportable
            && !(ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll));
        var shared = has ? item.m_shared : null;
        bool food = has && shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f);
        element.m_food.enabled = food;
        bool worn = has && shared.m_useDurability && item.m_durability < item.GetMaxDurability();
        if (element.m_durability.gameObject.activeSelf != worn) element.m_durability.gameObject.SetActive(worn);
        if (!has) return;
        if (element.m_icon.sprite != item.GetIcon()) element.m_icon.sprite = item.GetIcon();
        element.m_icon.color = Color.white;
        if (element.m_amount.enabled) element.m_amount.text = $"{item.m_stack}/{shared.m_maxStackSize}";
        if (element.m_quality.enabled) element.m_quality.text = item.m_quality.ToString();
        if (food)
        {
            // The colour of the strongest stat.
            element.m_food.color = shared.m_foodEitr > shared.m_food && shared.m_foodEitr > shared.m_foodStamina ? m_foodEitrColor
                : shared.m_foodStamina > shared.m_food ? m_foodStaminaColor : m_foodHealthColor;
        }
        if (worn)
        {
            bool broken = item.m_durability <= 0f;
            element.m_durability.SetValue(broken ? 1f : item.GetDurabilityPercentage());
            if (broken) element.m_durability.SetColor(Color.red);
            else element.m_durability.ResetColor();
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public class RecipeDataPair
    {
        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
        public GameObject InterfaceElement { get; }

        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData itemData, GameObject interfaceElement)
        {
            Recipe = recipe;
            ItemData = itemData;
            InterfaceElement = interfaceElement;
        }
    }

    public static InventoryGui instance;

    public GameObject m_inventoryRoot;
    public InventoryGrid m_playerGrid;
    public GameObject m_container;
    public InventoryGrid m_containerGrid;
    public TMP_Text m_containerName;
    public GameObject m_crafting;
    public TMP_Text m_craftingStationName;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;
    public float m_recipeListSpace = 32f;
    public float m_recipeListBaseSize = 500f;
    public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    public UIGroup[] m_uiGroups = new UIGroup[0];
    public int m_activeGroup;
    public Color m_missingColor = new Color(0.6f, 0.6f, 0.6f);

    private CraftingStation m_currentStation;
    private Container m_currentContainer;
    private Recipe m_selectedRecipe;
    private int m_hiddenFrame = -1;
    private bool m_initialized;

    // The grid prefab the container window is built from.
    public InventoryGrid ContainerGrid => m_containerGrid;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public void Init()
    {
        if (m_initialized) return;
        m_initialized = true;
        m_playerGrid.m_onRightClick = OnRightClickItem;
        m_containerGrid.m_onRightClick = OnRightClickItem;
        m_tabCraft.onClick.AddListener(OnTabCraftPressed);
        m_tabUpgrade.onClick.AddListener(OnTabUpgradePressed);
    }

    public static bool IsVisible() => instance != null && instance.m_inventoryRoot != null && instance.m_inventoryRoot.activeSelf;

    // True in the frame the window closed: the press that closed it is spent.
    public static bool HiddenThisFrame() => instance != null && instance.m_hiddenFrame == Time.frameCount;

    public CraftingStation GetCurrentStation() => m_currentStation;
    public Container GetCurrentContainer() => m_currentContainer;
    public Recipe GetSelectedRecipe() => m_selectedRecipe;

    public void Show(CraftingStation station) => Show(null, station);

    public void Show(Container container, CraftingStation station)
    {
        Init();
        Hud.HidePieceSelection();
        m_currentContainer = container;
        m_currentStation = station;
        m_inventoryRoot.SetActive(true);
        m_container.SetActive(container != null);
        if (container != null) m_containerName.text = Localization.instance.Localize(container.GetHoverName());
        m_craftingStationName.text = station != null ? Localization.instance.Localize(station.m_name) : "Crafting";
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        SetActiveGroup(0, false);
        UpdateGrids();
        UpdateCraftingPanel(true);
    }

    public void Hide()
    {
        if (!m_inventoryRoot.activeSelf) return;
        m_inventoryRoot.SetActive(false);
        m_currentContainer = null;
        m_currentStation = null;
        m_hiddenFrame = Time.frameCount;
    }

    private void Update()
    {
        if (!IsVisible()) return;
        if (ZInput.GetKeyDown(KeyCode.Escape)) { Hide(); return; }
        UpdateGrids();
        UpdateRecipeGamepadInput();
    }

    private void UpdateGrids()
    {
        var player = Player.m_localPlayer;
        m_playerGrid.UpdateInventory(player != null ? player.GetInventory() : null);
        if (m_currentContainer != null) m_containerGrid.UpdateInventory(m_currentContainer.GetInventory());
    }

    // Right-click on an item: the player's own are used or equipped, a container's are taken.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item)
    {
        var player = Player.m_localPlayer;
        if (player == null || item == null) return;
        if (grid == m_playerGrid) player.UseItem(item);
        else if (grid == m_containerGrid && m_currentContainer != null)
        {
            var inventory = m_currentContainer.GetInventory();
            inventory.RemoveItem(item);
            if (!player.GetInventory().AddItem(item) && item.m_stack > 0) inventory.AddItem(item);
        }
        UpdateGrids();
    }

    public bool InCraftTab() => !m_tabCraft.interactable;

    public void OnTabCraftPressed()
    {
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        UpdateCraftingPanel(true);
    }

    public void OnTabUpgradePressed()
    {
        m_tabCraft.interactable = true;
        m_tabUpgrade.interactable = false;
        UpdateCraftingPanel(true);
    }

    public void SetActiveGroup(UIGroup group, bool playSound) => SetActiveGroup(Array.IndexOf(m_uiGroups, group), playSound);

    public void SetActiveGroup(int index, bool playSound)
    {
        m_activeGroup = index;
        for (int i = 0; i < m_uiGroups.Length; i++) if (m_uiGroups[i] != null) m_uiGroups[i].SetActive(i == index);
    }

    // The station's enabled recipes (Craft tab), or those of items the player carries (Upgrade tab).
    public void UpdateCraftingPanel(bool focusView = false)
    {
        var player = Player.m_localPlayer;
        var recipes = new List<Recipe>();
        if (player != null && ObjectDB.instance != null)
        {
            bool craft = InCraftTab();
            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe == null || recipe.m_item == null || !recipe.m_enabled || !AtStation(recipe)) continue;
                if (!craft && player.GetInventory().CountItems(recipe.m_item.m_itemData.m_shared.m_name) == 0) continue;
                recipes.Add(recipe);
            }
        }
        UpdateRecipeList(recipes);
        if (focusView) m_recipeListRoot.anchoredPosition = new Vector2(m_recipeListRoot.anchoredPosition.x, 0f);
    }

    private bool AtStation(Recipe recipe)
    {
        if (m_currentStation == null) return recipe.m_craftingStation == null;
        return recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == m_currentStation.m_name;
    }

    // One row per recipe under the list root, m_recipeListSpace apart.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (var pair in m_availableRecipes)
            if (pair.InterfaceElement != null) { pair.InterfaceElement.transform.SetParent(null, false); Destroy(pair.InterfaceElement); }
        m_availableRecipes.Clear();
        var player = Player.m_localPlayer;
        var localization = Localization.instance;
        for (int i = 0; i < recipes.Count; i++)
        {
            var recipe = recipes[i];
            var element = Instantiate(m_recipeElementPrefab, m_recipeListRoot, false);
            element.name = "Recipe";
            element.SetActive(true);
            var rect = (RectTransform)element.transform;
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -i * m_recipeListSpace);
            var item = recipe.m_item.m_itemData;
            var name = element.transform.Find("name").GetComponent<TMP_Text>();
            name.text = localization.Localize(item.m_shared.m_name) + (recipe.m_amount > 1 ? " x" + recipe.m_amount : "");
            name.color = player == null || HaveRequirements(player, recipe) ? Color.white : m_missingColor;
            var icon = element.transform.Find("icon")?.GetComponent<Image>();
            if (icon != null) icon.sprite = item.GetIcon();
            element.GetComponent<Button>()?.onClick.AddListener(() => OnSelectRecipe(recipe));
            m_availableRecipes.Add(new RecipeDataPair(recipe, item, element));
        }
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_recipeListBaseSize, recipes.Count * m_recipeListSpace));
        if (!recipes.Contains(m_selectedRecipe)) m_selectedRecipe = recipes.Count > 0 ? recipes[0] : null;
        RefreshSelection();
    }

    private static bool HaveRequirements(Player player, Recipe recipe)
    {
        if (player.NoCostCheat() || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost))) return true;
        foreach (var req in recipe.m_resources)
            if (req.m_resItem != null && player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(1)) return false;
        return true;
    }

    public void OnSelectRecipe(Recipe recipe)
    {
        m_selectedRecipe = recipe;
        RefreshSelection();
    }

    private void RefreshSelection()
    {
        foreach (var pair in m_availableRecipes)
        {
            var marker = pair.InterfaceElement != null ? pair.InterfaceElement.transform.Find("selected") : null;
            if (marker != null) marker.gameObject.SetActive(pair.Recipe == m_selectedRecipe);
        }
    }

    // Gamepad: the bumpers switch the tabs, up and down move through the recipes.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipeGamepadInput()
    {
        if (!ZInput.IsGamepadActive()) return;
        if (ZInput.GetButtonDown("JoyTabLeft")) OnTabCraftPressed();
        if (ZInput.GetButtonDown("JoyTabRight")) OnTabUpgradePressed();
        int step = (ZInput.GetButtonDown("JoyDPadDown") ? 1 : 0) - (ZInput.GetButtonDown("JoyDPadUp") ? 1 : 0);
        if (step == 0 || m_availableRecipes.Count == 0) return;
        int index = m_availableRecipes.FindIndex(pair => pair.Recipe == m_selectedRecipe);
        index = Mathf.Clamp(index + step, 0, m_availableRecipes.Count - 1);
        OnSelectRecipe(m_availableRecipes[index].Recipe);
    }
}
