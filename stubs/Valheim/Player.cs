// Stand-in for the game's player classes: the local player (inventory, equipment, build selection), its controller, profile and the game's input layer.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    // Prefab names of pieces this player hasn't learnt yet, and of the pieces marked as favourites.
    public HashSet<string> m_unknownPieces = new HashSet<string>();
    public HashSet<string> m_favoritePieces = new HashSet<string>();
    // Names of the status effects on the player, shown by the HUD.
    public List<string> m_statusEffects = new List<string>();
    public bool m_noPlacementCost;
    public bool m_dead;
    public bool m_takeInput = true;
    public GameObject m_hovering;

    private Inventory m_inventory = new Inventory("Inventory", 8, 4);
    private readonly Dictionary<string, ItemDrop.ItemData> m_equipment = new Dictionary<string, ItemDrop.ItemData>();
    private readonly Dictionary<PieceTable, Piece> m_selectedPieces = new Dictionary<PieceTable, Piece>();

    private void Awake() { if (m_localPlayer == null) m_localPlayer = this; }
    private void OnDestroy() { if (m_localPlayer == this) m_localPlayer = null; }

    public Inventory GetInventory() => m_inventory;
    public void SetInventory(Inventory inventory) => m_inventory = inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_localPlayer = this;
        m_dead = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (this != m_localPlayer) return;
        if (ZInput.GetButtonDown("GP") && TakeInput())
            System.Console.WriteLine("Forsaken power used");
        if (ZInput.GetButtonDown("Use") && TakeInput())
        {
            var hoverable = m_hovering != null ? m_hovering.GetComponentInParent<Hoverable>() : null;
            if (hoverable is Container container) container.Interact(this);
        }
    }

    // Equipment: hand items share one slot, others one slot per item type.
    private static string Slot(ItemDrop.ItemData item) => item.IsHandItem() ? "hand" : item.m_shared.m_itemType.ToString();

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.IsEquipable() || !m_inventory.ContainsItem(item)) return false;
        string slot = Slot(item);
        if (m_equipment.TryGetValue(slot, out var old) && old != null) old.m_equipped = false;
        m_equipment[slot] = item;
        item.m_equipped = true;
        GetBuildTool()?.UpdateAvailable(this);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        item.m_equipped = false;
        string slot = Slot(item);
        if (m_equipment.TryGetValue(slot, out var current) && current == item) m_equipment.Remove(slot);
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && item.m_equipped && m_equipment.ContainsValue(item);

    public ItemDrop.ItemData GetRightItem()
    {
        if (!m_equipment.TryGetValue("hand", out var item)) return null;
        // An item that left the inventory is no longer held.
        if (item != null && !m_inventory.ContainsItem(item)) { item.m_equipped = false; m_equipment.Remove("hand"); return null; }
        return item;
    }

    // The piece table of the equipped build tool, or null.
    public PieceTable GetBuildTool()
    {
        var item = GetRightItem();
        return item != null ? item.m_shared.m_buildPieces : null;
    }

    public bool IsPieceKnown(Piece piece) => piece != null && !m_unknownPieces.Contains(Utils.GetPrefabName(piece.gameObject));

    public bool SetSelectedPiece(Piece piece)
    {
        var tool = GetBuildTool();
        if (tool == null || piece == null || !tool.HasPiece(piece) || !IsPieceKnown(piece)) return false;
        m_selectedPieces[tool] = piece;
        return true;
    }

    public void GetBuildSelection(out Piece go, out int index, out int count, out Piece.PieceCategory category, out PieceTable table)
    {
        table = GetBuildTool();
        go = null;
        index = -1;
        count = table != null ? table.m_availablePieces.Count : 0;
        category = Piece.PieceCategory.Misc;
        if (table == null || !m_selectedPieces.TryGetValue(table, out var piece) || piece == null) return;
        go = piece;
        index = table.m_availablePieces.IndexOf(piece);
        category = piece.m_category;
    }

    public Piece GetSelectedPiece()
    {
        GetBuildSelection(out var piece, out _, out _, out _, out _);
        return piece;
    }

    public bool NoCostCheat() => m_noPlacementCost;
    public void SetNoPlacementCost(bool value) => m_noPlacementCost = value;

    public bool HaveRequirements(Piece piece)
    {
        if (piece == null) return false;
        if (NoCostCheat() || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()))) return true;
        foreach (var req in piece.m_resources)
            if (req.m_resItem != null && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(0)) return false;
        return true;
    }

    public GameObject GetHoverObject() => m_hovering;
    public void SetHoverObject(GameObject go) => m_hovering = go;

    public bool IsDead() => m_dead;

    // False while the player can't act: dead, input switched off, just after a UI click, or a menu or text field has the keyboard.
    public bool TakeInput()
    {
        if (!m_takeInput || IsDead() || !PlayerController.TakesInput()) return false;
        if (InventoryGui.IsVisible() || InventoryGui.HiddenThisFrame() || Menu.IsVisible() || Minimap.IsOpen() || Console.IsVisible() || TextInput.IsVisible()
            || UnifiedPopup.IsVisible() || (TextViewer.instance != null && TextViewer.instance.IsVisible())) return false;
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        var field = selected != null ? selected.GetComponent<TMP_InputField>() : null;
        return field == null || !field.isFocused;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        string text = Localization.instance.Localize(msg);
        System.Console.WriteLine($"[{type}] {text}");
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, text, amount, icon);
    }

    public void PlayButtonSound() { }

    // Using an item from the inventory: equip or unequip it, or eat it.
    public void UseItem(ItemDrop.ItemData item)
    {
        if (item == null || !m_inventory.ContainsItem(item)) return;
        if (item.IsEquipable())
        {
            if (IsItemEquiped(item)) UnequipItem(item);
            else EquipItem(item);
        }
        else if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            m_inventory.RemoveItem(item, 1);
            Message(MessageHud.MessageType.TopLeft, "Consumed " + item.m_shared.m_name, 1, item.GetIcon());
        }
    }
}

public class PlayerController : MonoBehaviour
{
    private static float s_inputDelayUntil;

    public static void SetTakeInputDelay(float delay) => s_inputDelayUntil = Mathf.Max(s_inputDelayUntil, Time.unscaledTime + delay);
    public static bool TakesInput() => Time.unscaledTime >= s_inputDelayUntil;
    public static void ResetStatics() => s_inputDelayUntil = 0f;
}

public class PlayerProfile
{
    public long m_playerID = 1;
    public string m_playerName = "Player";
    public long GetPlayerID() => m_playerID;
    public string GetName() => m_playerName;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_playerProfile = new PlayerProfile();

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

// The game's input layer over the engine's keyboard and mouse, with named buttons, a gamepad switch and per-frame button resets.
public static class ZInput
{
    private static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
    {
        { "BuildMenu", KeyCode.Mouse1 }, { "GP", KeyCode.F }, { "Use", KeyCode.E }, { "Inventory", KeyCode.Tab },
        { "Attack", KeyCode.Mouse0 }, { "Menu", KeyCode.Escape },
    };

    private static bool s_gamepad;
    private static readonly HashSet<string> s_pressed = new HashSet<string>();
    private static readonly HashSet<string> s_reset = new HashSet<string>();

    public static Vector2 pointerPosition
    {
        get { var p = Input.mousePosition; return new Vector2(p.x, p.y); }
    }

    public static bool IsGamepadActive() => s_gamepad;
    public static void SetGamepadActive(bool active) => s_gamepad = active;

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetMouseButton(int button) => Input.GetMouseButton(button);
    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);

    public static bool GetButtonDown(string name)
    {
        if (name == null || s_reset.Contains(name)) return false;
        if (s_pressed.Contains(name)) return true;
        return Buttons.TryGetValue(name, out var key) && Input.GetKeyDown(key);
    }

    public static bool GetButton(string name)
    {
        if (name == null || s_reset.Contains(name)) return false;
        if (s_pressed.Contains(name)) return true;
        return Buttons.TryGetValue(name, out var key) && Input.GetKey(key);
    }

    // The press is spent: GetButtonDown(name) is false for the rest of this frame.
    public static void ResetButtonStatus(string name) { if (name != null) s_reset.Add(name); }

    // A gamepad button (e.g. "JoyDPadLeft") pressed this frame.
    public static void SetButtonDown(string name) { if (name != null) s_pressed.Add(name); }

    public static void EndFrame()
    {
        s_pressed.Clear();
        s_reset.Clear();
    }

    public static void ResetStatics()
    {
        EndFrame();
        s_gamepad = false;
    }
}
