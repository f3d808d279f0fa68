// Stand-in for the game's item classes: item prefabs and their data, inventories, recipes, stations, the object database and the prefab registry.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x}, {y})";
}

public class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed,
        Pickaxes, WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, Ride, All = 999
    }
}

// A component on every item prefab; its ItemData is what inventories hold (as clones sharing the SharedData).
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands, Trophy,
            TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket
        }

        public enum AnimationState
        {
            Unarmed, OneHanded, TwoHandedClub, Bow, Shield, Torch, LeftTorch, Atgeir, TwoHandedAxe, FishingRod, Crossbow,
            Knives, Staves, Greatsword, MagicItem, DualAxes
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_teleportable = true;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public AnimationState m_animationState = AnimationState.Unarmed;
            public string m_ammoType = "";
            public PieceTable m_buildPieces;
            public ItemDrop m_appendToolTip;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public Vector2i m_gridPos;
        public bool m_equipped;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        // A copy that shares the SharedData, as an inventory stack of the same item.
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public Sprite GetIcon()
        {
            var icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        public float GetDurabilityPercentage()
        {
            float max = GetMaxDurability();
            return max <= 0f ? 1f : Mathf.Clamp01(m_durability / max);
        }

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon: case ItemType.Bow: case ItemType.Shield: case ItemType.Helmet: case ItemType.Chest:
                case ItemType.Ammo: case ItemType.Legs: case ItemType.Hands: case ItemType.TwoHandedWeapon: case ItemType.Torch:
                case ItemType.Shoulder: case ItemType.Utility: case ItemType.Tool: case ItemType.Attach_Atgeir:
                case ItemType.TwoHandedWeaponLeft: case ItemType.Trinket:
                    return true;
                default:
                    return false;
            }
        }

        // Items that go in the hands share one slot; every other equipable type has a slot of its own.
        public bool IsHandItem()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon: case ItemType.Bow: case ItemType.TwoHandedWeapon: case ItemType.Torch:
                case ItemType.Tool: case ItemType.Attach_Atgeir: case ItemType.TwoHandedWeaponLeft:
                    return true;
                default:
                    return false;
            }
        }
    }
}

// A grid of item stacks.
public class Inventory
{
    private readonly string m_name;
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, int width, int height)
    {
        m_name = name;
        m_width = width;
        m_height = height;
    }

    public string GetName() => m_name;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public int NrOfItems() => m_inventory.Count;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (var item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality))
                count += item.m_stack;
        return count;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (var item in m_inventory)
            if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        return null;
    }

    public bool HaveEmptySlot() => FindEmptySlot(out _);

    private bool FindEmptySlot(out Vector2i pos)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) { pos = new Vector2i(x, y); return true; }
        pos = new Vector2i(-1, -1);
        return false;
    }

    // Puts the stack at a free slot, first topping up stacks of the same item. False when it didn't all fit; what fitted stays.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack <= 0) return false;
        int max = Mathf.Max(1, item.m_shared.m_maxStackSize);
        foreach (var other in m_inventory)
        {
            if (item.m_stack <= 0) break;
            if (other == item || other.m_shared.m_name != item.m_shared.m_name || other.m_quality != item.m_quality || other.m_stack >= max) continue;
            int moved = Mathf.Min(max - other.m_stack, item.m_stack);
            other.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack <= 0) return true;
        if (!FindEmptySlot(out var pos)) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        return true;
    }

    // Puts the stack at the given slot (replacing nothing: false if the slot is taken or outside the grid).
    public bool AddItem(ItemDrop.ItemData item, int x, int y)
    {
        if (item == null || x < 0 || y < 0 || x >= m_width || y >= m_height || GetItemAt(x, y) != null) return false;
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
        return true;
    }

    // Adds `amount` of the item prefab, in stacks of its stack size. False when not all of it fitted.
    public bool AddItem(ItemDrop prefab, int amount, int quality = 1)
    {
        if (prefab == null) return false;
        int max = Mathf.Max(1, prefab.m_itemData.m_shared.m_maxStackSize);
        while (amount > 0)
        {
            var item = prefab.m_itemData.Clone();
            item.m_stack = Mathf.Min(max, amount);
            item.m_quality = quality;
            item.m_durability = item.GetMaxDurability();
            item.m_equipped = false;
            item.m_dropPrefab = prefab.gameObject;
            amount -= item.m_stack;
            if (!AddItem(item)) return false;
        }
        return true;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        return m_inventory.Remove(item);
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Mathf.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    // Removes `amount` of the item with that shared name, from as many stacks as it takes.
    public void RemoveItem(string name, int amount)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            var item = m_inventory[i];
            if (item.m_shared.m_name != name) continue;
            int taken = Mathf.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0) m_inventory.RemoveAt(i);
        }
    }

    public void RemoveAll() => m_inventory.Clear();
}

public class Recipe
{
    public string name = "";
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_noCraftOnlyUpgrade;
    public override string ToString() => name;
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public float m_rangeBuild = 20f;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetItemPrefab(string name)
    {
        foreach (var item in m_items)
            if (item != null && item.name == name) return item;
        return null;
    }

    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        foreach (var recipe in m_recipes)
            if (recipe != null && recipe.m_item != null && recipe.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name) return recipe;
        return null;
    }
}

// The registry of every prefab by name.
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs) Register(prefab);
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    public void AddPrefab(GameObject prefab)
    {
        if (prefab == null) return;
        if (!m_prefabs.Contains(prefab)) m_prefabs.Add(prefab);
        Register(prefab);
    }

    private void Register(GameObject prefab)
    {
        if (prefab != null) m_namedPrefabs[prefab.name] = prefab;
    }

    public GameObject GetPrefab(string name)
    {
        if (name != null && m_namedPrefabs.TryGetValue(name, out var prefab) && prefab != null) return prefab;
        return ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
    }
}

public class ZNetView : MonoBehaviour
{
    public bool IsValid() => this != null && gameObject.activeInHierarchy;
}

public static class Utils
{
    // A clone's name without its "(Clone)" suffix.
    public static string GetPrefabName(GameObject gameObject) => gameObject == null ? "" : GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        if (name == null) return "";
        int i = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (i >= 0 ? name.Substring(0, i) : name).Trim();
    }
}
