// Stand-in for the game's item classes: item prefabs and their data, inventories, recipes, stations, the object database and the prefab registry.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes, WoodCutting, Crossbows, Farming, Blocking
    }
}

// Inventories hold clones of an item prefab's ItemData that share its SharedData.
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs, TwoHandedWeapon, Torch, Misc, Shoulder,
            Utility, Tool, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket, Trophy
        }

        public enum AnimationState { Unarmed, OneHanded, Bow, Knives, Greatsword }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public bool m_teleportable = true;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public Skills.SkillType m_skillType;
            public AnimationState m_animationState;
            public string m_ammoType = "";
            public PieceTable m_buildPieces;
            public ItemDrop m_appendToolTip;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public Vector2i m_gridPos;
        public bool m_equipped;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        // Each quality level above the first adds 50.
        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * 50f;
        public float GetDurabilityPercentage() => Mathf.Clamp01(m_durability / GetMaxDurability());
    }
}

public class Inventory
{
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(int width, int height) { m_width = width; m_height = height; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public int NrOfItems() => m_inventory.Count;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (var item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        return count;
    }

    // Tops up stacks of the same item, then takes a free slot. False when not all of it fitted.
    public bool AddItem(ItemDrop.ItemData item)
    {
        int max = Mathf.Max(1, item.m_shared.m_maxStackSize);
        foreach (var other in m_inventory)
        {
            if (other == item || other.m_shared.m_name != item.m_shared.m_name || other.m_quality != item.m_quality) continue;
            int moved = Mathf.Clamp(max - other.m_stack, 0, item.m_stack);
            other.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack <= 0) return true;
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (AddItem(item, x, y)) return true;
        return false;
    }

    public bool AddItem(ItemDrop.ItemData item, int x, int y)
    {
        if (x < 0 || y < 0 || x >= m_width || y >= m_height || GetItemAt(x, y) != null) return false;
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
        return true;
    }

    // Adds `amount` of the item prefab in stacks of its stack size.
    public bool AddItem(ItemDrop prefab, int amount)
    {
        var shared = prefab.m_itemData.m_shared;
        while (amount > 0)
        {
            var item = prefab.m_itemData.Clone();
            item.m_stack = Mathf.Min(Mathf.Max(1, shared.m_maxStackSize), amount);
            item.m_quality = 1;
            item.m_durability = item.GetMaxDurability();
            item.m_dropPrefab = prefab.gameObject;
            amount -= item.m_stack;
            if (!AddItem(item)) return false;
        }
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
    }

    // Removes `amount` of the named item, from as many stacks as it takes.
    public void RemoveItem(string name, int amount)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            var item = m_inventory[i];
            if (item.m_shared.m_name != name) continue;
            int taken = Mathf.Min(item.m_stack, amount);
            amount -= taken;
            RemoveItem(item, taken);
        }
    }
}

public class Recipe
{
    public string name = "";
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_noCraftOnlyUpgrade;
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;
}

// The registry of every prefab by name; the last of a name counts.
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.FindLast(p => p != null && p.name == name);
}

public class ZNetView : MonoBehaviour
{
    /// <summary>
    /// The game's ZNetView counts as valid only when it holds a valid network object (ZDO); this
    /// stub instead reports whether the component is still alive and active in the hierarchy.
    /// </summary>
    public bool IsValid() => this != null && gameObject.activeInHierarchy;
}

public static class Utils
{
    // The name without a "(Clone)" suffix.
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int i = name.IndexOf("(Clone)");
        return (i >= 0 ? name.Substring(0, i) : name).Trim();
    }
}
