// Stand-in for the game's inventory window: the player and container grids, and the crafting panel with its Craft and Upgrade tabs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryElement : MonoBehaviour
{
    public Image m_icon, m_equiped, m_queued, m_noteleport, m_food;
    public TMP_Text m_amount, m_quality;
    public GuiBar m_durability;
    public GameObject m_selected;
    public Vector2i m_pos;

    public void Initialize(int x, int y) => m_pos = new Vector2i(x, y);
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
    public Color m_foodHealthColor = new Color(1f, 0.5f, 0.5f);
    public Color m_foodStaminaColor = new Color(1f, 1f, 0.5f);
    public Color m_foodEitrColor = new Color(0.6f, 0.6f, 1f);
    public bool m_showBindings;
    public Action<InventoryGrid, ItemDrop.ItemData> m_onRightClick;
    public List<InventoryElement> m_elements = new List<InventoryElement>();

    private Inventory m_inventory;

    public InventoryElement GetElement(ItemDrop.ItemData item) => m_elements.Find(e => e.m_pos.x == item.m_gridPos.x && e.m_pos.y == item.m_gridPos.y);

    public void UpdateInventory(Inventory inventory)
    {
        if (m_inventory == null || m_inventory.GetWidth() != inventory.GetWidth() || m_inventory.GetHeight() != inventory.GetHeight()) Rebuild(inventory);
        m_inventory = inventory;
        foreach (var element in m_elements) Show(element, inventory.GetItemAt(element.m_pos.x, element.m_pos.y));
    }

    private void Rebuild(Inventory inventory)
    {
        foreach (var element in m_elements) { element.transform.SetParent(null, false); Destroy(element.gameObject); }
        m_elements.Clear();
        ((RectTransform)transform).sizeDelta = m_elementSpace * new Vector2(inventory.GetWidth(), inventory.GetHeight());
        for (int y = 0; y < inventory.GetHeight(); y++)
            for (int x = 0; x < inventory.GetWidth(); x++)
            {
                var go = Instantiate(m_elementPrefab, transform, false);
                go.name = $"Slot {x},{y}";
                go.SetActive(true);
                var rect = (RectTransform)go.transform;
                rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
                rect.anchoredPosition = m_elementSpace * new Vector2(x + 0.5f, -(y + 0.5f));
                var element = go.GetComponent<InventoryElement>();
                element.Initialize(x, y);
                element.m_selected.SetActive(false);
                var binding = go.transform.Find("binding").GetComponent<TMP_Text>();
                binding.enabled = m_showBindings && y == 0;
                binding.text = (x + 1).ToString();
                go.AddComponent<UIInputHandler>().m_onRightClick = _ =>
                {
                    var item = m_inventory.GetItemAt(element.m_pos.x, element.m_pos.y);
                    if (item != null) m_onRightClick?.Invoke(this, item);
                };
                m_elements.Add(element);
            }
    }

    private void Show(InventoryElement element, ItemDrop.ItemData item)
    {
        var shared = item?.m_shared;
        element.m_icon.enabled = item != null;
        element.m_amount.enabled = item != null && shared.m_maxStackSize > 1;
        element.m_quality.enabled = item != null && shared.m_maxQuality > 1;
        element.m_equiped.enabled = item != null && item.m_equipped;
        // This stub always hides the queued mark, whereas the game shows it on an item whose equip
        // action is still queued for the player.
        element.m_queued.enabled = false;
        element.m_noteleport.enabled = item != null && !shared.m_teleportable && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll);
        element.m_food.enabled = item != null && shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f);
        bool worn = item != null && shared.m_useDurability && item.m_durability < item.GetMaxDurability();
        element.m_durability.gameObject.SetActive(worn);
        if (item == null) return;
        element.m_icon.sprite = item.GetIcon();
        element.m_icon.color = Color.white;
        element.m_amount.text = $"{item.m_stack}/{shared.m_maxStackSize}";
        element.m_quality.text = item.m_quality.ToString();
        // The colour of the strongest stat.
        element.m_food.color = shared.m_foodEitr > shared.m_food && shared.m_foodEitr > shared.m_foodStamina ? m_foodEitrColor
            : shared.m_foodStamina > shared.m_food ? m_foodStaminaColor : m_foodHealthColor;
        if (!worn) return;
        element.m_durability.SetValue(item.m_durability <= 0f ? 1f : item.GetDurabilityPercentage());
        if (item.m_durability <= 0f) element.m_durability.SetColor(Color.red);
        else element.m_durability.ResetColor();
    }
}

public class InventoryGui : MonoBehaviour
{
    public class RecipeDataPair
    {
        public Recipe Recipe;
        public GameObject InterfaceElement;
    }

    public static InventoryGui instance;

    public GameObject m_inventoryRoot;
    public InventoryGrid m_playerGrid;
    public GameObject m_container;
    public InventoryGrid m_containerGrid;
    public TMP_Text m_containerName;
    public TMP_Text m_craftingStationName;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;
    public float m_recipeListSpace = 32f;
    public float m_recipeListBaseSize = 500f;
    public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    public UIGroup[] m_uiGroups;

    private CraftingStation m_currentStation;
    private Container m_currentContainer;
    private Recipe m_selectedRecipe;

    // The grid prefab the container window is built from.
    public InventoryGrid ContainerGrid => m_containerGrid;

    public void Init()
    {
        m_playerGrid.m_onRightClick = m_containerGrid.m_onRightClick = OnRightClickItem;
        m_tabCraft.onClick.AddListener(OnTabCraftPressed);
        m_tabUpgrade.onClick.AddListener(OnTabUpgradePressed);
    }

    public static bool IsVisible() => instance != null && instance.m_inventoryRoot.activeSelf;

    public void Show(CraftingStation station) => Show(null, station);

    public void Show(Container container, CraftingStation station)
    {
        Hud.HidePieceSelection();
        m_currentContainer = container;
        m_currentStation = station;
        m_inventoryRoot.SetActive(true);
        m_container.SetActive(container != null);
        if (container != null) m_containerName.text = Localization.instance.Localize(container.GetHoverName());
        m_craftingStationName.text = station != null ? Localization.instance.Localize(station.m_name) : "Crafting";
        SetActiveGroup(m_uiGroups[0], false);
        UpdateGrids();
        OnTabCraftPressed();
    }

    public void Hide()
    {
        m_inventoryRoot.SetActive(false);
        m_currentContainer = null;
        m_currentStation = null;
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
        m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory());
        if (m_currentContainer != null) m_containerGrid.UpdateInventory(m_currentContainer.GetInventory());
    }

    // Right-click on an item: the player's own are used, a container's are taken.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item)
    {
        var player = Player.m_localPlayer;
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

    public void OnTabCraftPressed() => SetTab(true);
    public void OnTabUpgradePressed() => SetTab(false);

    private void SetTab(bool craft)
    {
        m_tabCraft.interactable = !craft;
        m_tabUpgrade.interactable = craft;
        UpdateCraftingPanel(true);
    }

    public void SetActiveGroup(UIGroup group, bool playSound)
    {
        foreach (var g in m_uiGroups) g.m_active = g == group;
    }

    // The station's enabled recipes (Craft tab), or those of the items the player carries (Upgrade tab).
    public void UpdateCraftingPanel(bool focusView = false)
    {
        var recipes = ObjectDB.instance.m_recipes.FindAll(recipe => recipe.m_enabled
            && (m_currentStation == null ? recipe.m_craftingStation == null : recipe.m_craftingStation?.m_name == m_currentStation.m_name)
            && (InCraftTab() || Player.m_localPlayer.GetInventory().CountItems(recipe.m_item.m_itemData.m_shared.m_name) > 0));
        UpdateRecipeList(recipes);
        if (focusView) m_recipeListRoot.anchoredPosition = new Vector2(m_recipeListRoot.anchoredPosition.x, 0f);
    }

    // A row per recipe under the list root, m_recipeListSpace apart.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (var pair in m_availableRecipes)
            if (pair.InterfaceElement != null) { pair.InterfaceElement.transform.SetParent(null, false); Destroy(pair.InterfaceElement); }
        m_availableRecipes.Clear();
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
            name.text = Localization.instance.Localize(item.m_shared.m_name) + (recipe.m_amount > 1 ? " x" + recipe.m_amount : "");
            name.color = HaveRequirements(recipe) ? Color.white : new Color(0.6f, 0.6f, 0.6f);
            element.transform.Find("icon").GetComponent<Image>().sprite = item.GetIcon();
            element.GetComponent<Button>().onClick.AddListener(() => OnSelectRecipe(recipe));
            m_availableRecipes.Add(new RecipeDataPair { Recipe = recipe, InterfaceElement = element });
        }
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_recipeListBaseSize, recipes.Count * m_recipeListSpace));
        OnSelectRecipe(recipes.Contains(m_selectedRecipe) ? m_selectedRecipe : recipes.Count > 0 ? recipes[0] : null);
    }

    private static bool HaveRequirements(Recipe recipe)
    {
        var player = Player.m_localPlayer;
        if (player.NoCostCheat() || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)) return true;
        foreach (var req in recipe.m_resources)
            if (player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(1)) return false;
        return true;
    }

    private void OnSelectRecipe(Recipe recipe)
    {
        m_selectedRecipe = recipe;
        foreach (var pair in m_availableRecipes)
            if (pair.InterfaceElement != null) pair.InterfaceElement.transform.Find("selected").gameObject.SetActive(pair.Recipe == recipe);
    }

    // Once a frame while shown; the plug-in adds its gamepad keys here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipeGamepadInput() { }
}
