// Stand-in for the game's player classes: the local player (inventory, equipment, build selection), its controller, profile and the game's input layer.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using T = ItemDrop.ItemData.ItemType;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    // Prefab names of the pieces not learnt yet and of the favourites.
    public HashSet<string> m_unknownPieces = new HashSet<string>();
    public HashSet<string> m_favoritePieces = new HashSet<string>();
    public List<string> m_statusEffects = new List<string>();
    public bool m_noPlacementCost;
    public bool m_dead;
    public bool m_takeInput = true;
    public GameObject m_hovering;

    private readonly Inventory m_inventory = new Inventory(8, 4);
    private readonly Dictionary<string, ItemDrop.ItemData> m_equipment = new Dictionary<string, ItemDrop.ItemData>();
    private readonly Dictionary<PieceTable, Piece> m_selectedPieces = new Dictionary<PieceTable, Piece>();

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_localPlayer = this;
        m_dead = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (ZInput.GetButtonDown("GP") && TakeInput()) System.Console.WriteLine("Forsaken power used");
        if (ZInput.GetButtonDown("Use") && TakeInput() && m_hovering != null && m_hovering.GetComponentInParent<Hoverable>() is Container container)
            container.Interact(this);
    }

    // Hand items share one slot, other equipment has a slot per type; null when it can't be equipped.
    private static string Slot(ItemDrop.ItemData item) => item.m_shared.m_itemType switch
    {
        T.OneHandedWeapon or T.Bow or T.TwoHandedWeapon or T.Torch or T.Tool or T.TwoHandedWeaponLeft => "hand",
        T.Material or T.Consumable or T.Misc or T.AmmoNonEquipable => null,
        var type => type.ToString(),
    };

    public bool EquipItem(ItemDrop.ItemData item)
    {
        string slot = item != null && m_inventory.ContainsItem(item) ? Slot(item) : null;
        if (slot == null) return false;
        if (m_equipment.TryGetValue(slot, out var old)) old.m_equipped = false;
        m_equipment[slot] = item;
        item.m_equipped = true;
        GetBuildTool()?.UpdateAvailable(this);
        return true;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item.m_equipped && m_equipment.ContainsValue(item);

    // The equipped build tool's piece table; an item that left the inventory is no longer held.
    public ItemDrop.ItemData GetRightItem() =>
        m_equipment.TryGetValue("hand", out var item) && m_inventory.ContainsItem(item) ? item : null;

    public PieceTable GetBuildTool() => GetRightItem()?.m_shared.m_buildPieces;

    /// <summary>
    /// Unlike the game, which also takes a requirement mode and needs the piece's crafting station
    /// in range before it counts resources, this stub checks only the no-cost cheat, the free-build
    /// key and the carried amounts.
    /// </summary>
    public bool HaveRequirements(Piece piece)
    {
        if (NoCostCheat() || ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey())) return true;
        foreach (var req in piece.m_resources)
            if (req.m_resItem != null && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(0)) return false;
        return true;
    }

    public bool IsPieceKnown(Piece piece) => !m_unknownPieces.Contains(Utils.GetPrefabName(piece.gameObject));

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
        go = GetSelectedPiece();
        index = table != null ? table.m_availablePieces.IndexOf(go) : -1;
        count = table != null ? table.m_availablePieces.Count : 0;
        category = go != null ? go.m_category : Piece.PieceCategory.Misc;
    }

    public Piece GetSelectedPiece()
    {
        var tool = GetBuildTool();
        return tool != null && m_selectedPieces.TryGetValue(tool, out var piece) ? piece : null;
    }

    public bool NoCostCheat() => m_noPlacementCost;
    public void SetNoPlacementCost(bool value) => m_noPlacementCost = value;

    public GameObject GetHoverObject() => m_hovering;
    public void SetHoverObject(GameObject go) => m_hovering = go;
    public bool IsDead() => m_dead;

    // False while dead, with input off, just after a UI click, or while a window or a text field has the keyboard.
    public bool TakeInput()
    {
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        var field = selected != null ? selected.GetComponent<TMP_InputField>() : null;
        return m_takeInput && !m_dead && PlayerController.TakesInput() && !InventoryGui.IsVisible() && !Menu.IsVisible() && !Minimap.IsOpen()
            && !Console.IsVisible() && !TextInput.IsVisible() && !UnifiedPopup.IsVisible() && !TextViewer.instance.IsVisible() && (field == null || !field.isFocused);
    }

    /// <summary>
    /// The amount argument is ignored here, while the game passes it on to the message HUD together
    /// with the text and icon.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        string text = Localization.instance.Localize(msg);
        System.Console.WriteLine($"[{type}] {text}");
        MessageHud.instance?.ShowMessage(type, text, icon);
    }

    public void PlayButtonSound() { }

    // Equips or unequips the item, or eats it.
    public void UseItem(ItemDrop.ItemData item)
    {
        if (Slot(item) != null)
        {
            if (!IsItemEquiped(item)) EquipItem(item);
            else if (m_equipment.Remove(Slot(item))) item.m_equipped = false;
        }
        else if (item.m_shared.m_itemType == T.Consumable)
        {
            m_inventory.RemoveItem(item, 1);
            Message(MessageHud.MessageType.TopLeft, "Consumed " + item.m_shared.m_name);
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
    public long GetPlayerID() => m_playerID;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_playerProfile = new PlayerProfile();

    private void Awake() => instance = this;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
    public static long PlayerID() => instance != null ? instance.m_playerProfile.m_playerID : 0;
}

// The game's input over the engine's keyboard and mouse: named buttons, a gamepad switch and per-frame button resets.
public static class ZInput
{
    private static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
    {
        { "BuildMenu", KeyCode.Mouse1 }, { "GP", KeyCode.F }, { "Use", KeyCode.E },
    };

    private static bool s_gamepad;
    private static readonly HashSet<string> s_pressed = new HashSet<string>();
    private static readonly HashSet<string> s_reset = new HashSet<string>();

    public static Vector2 pointerPosition => Input.mousePosition;

    public static bool IsGamepadActive() => s_gamepad;
    public static void SetGamepadActive(bool active) => s_gamepad = active;

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);

    public static bool GetButtonDown(string name) =>
        !s_reset.Contains(name) && (s_pressed.Contains(name) || (Buttons.TryGetValue(name, out var key) && Input.GetKeyDown(key)));

    // The press is spent: GetButtonDown(name) is false for the rest of this frame.
    public static void ResetButtonStatus(string name) => s_reset.Add(name);

    // A gamepad button (e.g. "JoyDPadLeft") pressed this frame.
    public static void SetButtonDown(string name) => s_pressed.Add(name);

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
