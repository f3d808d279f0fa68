// Stand-in for the game's build-piece classes: pieces, piece tables (what a build tool offers), wear, and the world's global keys.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    // The menu's usage tags; a tag's id is the bit's index. FullStack marks a piece that takes a whole stack.
    [Flags]
    public enum PieceUsage
    {
        None = 0,
        Misc = 1 << 0, Crafting = 1 << 1, Building = 1 << 2, Floor = 1 << 3, Wall = 1 << 4, Roof = 1 << 5,
        Architecture = 1 << 6, Furniture = 1 << 7, Lighting = 1 << 8, Decor = 1 << 9, Storage = 1 << 10,
        Transport = 1 << 11, Food = 1 << 12, Meads = 1 << 13, Feasts = 1 << 14, Defense = 1 << 15, Stacks = 1 << 16,
        Stairs = 1 << 17, Doors = 1 << 18, Seasonal = 1 << 19, FullStack = 1 << 20
    }

    public enum PieceCategory { Misc, Crafting, Building, Furniture }

    public enum ComfortGroup { None, Fire, Bed }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int GetAmount(int qualityLevel) => m_amount;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public PieceUsage m_usage;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_repairPiece;
    public bool m_removePiece;
    public CraftingStation m_craftingStation;
    public int m_comfort;
    public ComfortGroup m_comfortGroup;

    public GlobalKeys FreeBuildKey() => GlobalKeys.NoBuildCost;
}

// What a build tool offers: its pieces, and those of them the local player may build.
public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public List<Piece> m_availablePieces = new List<Piece>();

    public bool HasPiece(Piece piece) => m_pieces.Exists(p => p != null && Utils.GetPrefabName(p) == Utils.GetPrefabName(piece.gameObject));

    public void UpdateAvailable(Player player)
    {
        m_availablePieces.Clear();
        foreach (var prefab in m_pieces)
            if (prefab != null && prefab.GetComponent<Piece>() is Piece piece && player.IsPieceKnown(piece) && !m_availablePieces.Contains(piece))
                m_availablePieces.Add(piece);
    }
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, HardWood }
    public MaterialType m_materialType;
}

public enum GlobalKeys { NoBuildCost, NoCraftCost, TeleportAll }

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() => instance = this;

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key.ToString().ToLowerInvariant());
    public void SetGlobalKey(string name) => m_globalKeys.Add(name.ToLowerInvariant());
}
