// Stand-in for the game's world loading: helpers that make the item and piece prefabs, tools, recipes, stations, containers, wards and the player.
using System.Collections.Generic;
using UnityEngine;

public static class GameWorld
{
    private static Transform s_prefabRoot;

    // Prefabs live under an inactive holder, as assets outside the running scene.
    private static Transform PrefabRoot
    {
        get
        {
            if (s_prefabRoot == null)
            {
                s_prefabRoot = new GameObject("_Prefabs").transform;
                s_prefabRoot.gameObject.SetActive(false);
            }
            return s_prefabRoot;
        }
    }

    // Clears the game's static state; call after Engine.Reset.
    public static void ResetStatics()
    {
        s_prefabRoot = null;
        Player.m_localPlayer = null;
        Game.instance = null; ZoneSystem.instance = null; ObjectDB.instance = null; ZNetScene.instance = null;
        Hud.instance = null; MessageHud.instance = null; Minimap.instance = null; KeyHints.instance = null;
        Menu.instance = null; TextViewer.instance = null; InventoryGui.instance = null;
        ZInput.ResetStatics();
        PlayerController.ResetStatics();
        UnifiedPopup.SetVisible(false);
        Console.SetVisible(false);
        TextInput.SetVisible(false);
        Localization.ResetStatics();
        GameUi.ResetStatics();
    }

    // Game (with the player's id), ZoneSystem (global keys) and ObjectDB.
    public static void CreateSystems(long playerId, string playerName)
    {
        var go = new GameObject("_GameMain");
        go.AddComponent<Game>().m_playerProfile.m_playerID = playerId;
        go.AddComponent<ZoneSystem>();
        go.AddComponent<ObjectDB>();
    }

    // The prefab registry, woken with every prefab made so far (later ones register themselves).
    public static void CreateScene()
    {
        var go = new GameObject("_NetScene");
        go.SetActive(false);
        var scene = go.AddComponent<ZNetScene>();
        foreach (Transform prefab in PrefabRoot) scene.m_prefabs.Add(prefab.gameObject);
        go.SetActive(true);
    }

    private static GameObject NewPrefab(string prefabName)
    {
        var go = new GameObject(prefabName);
        go.transform.SetParent(PrefabRoot, false);
        if (ZNetScene.instance != null) ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    public static ItemDrop CreateItem(string prefabName, string token, ItemDrop.ItemData.ItemType type, int maxStackSize)
    {
        var go = NewPrefab(prefabName);
        var item = go.AddComponent<ItemDrop>();
        var shared = item.m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStackSize;
        shared.m_icons = new[] { GameUi.Placeholder(prefabName) };
        return item;
    }

    public static Piece.Requirement Cost(ItemDrop item, int amount) => new Piece.Requirement { m_resItem = item, m_amount = amount };

    public static Piece CreatePiece(string prefabName, string token, Piece.PieceUsage usage)
    {
        var go = NewPrefab(prefabName);
        go.AddComponent<ZNetView>();
        var piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_usage = usage;
        piece.m_icon = GameUi.Placeholder(prefabName);
        return piece;
    }

    public static void SetMaterial(Piece piece, WearNTear.MaterialType material) => piece.gameObject.AddComponent<WearNTear>().m_materialType = material;

    // A crafting station prefab, also a piece so that a tool can build it.
    public static CraftingStation CreateStation(string prefabName, string token)
    {
        var station = CreatePiece(prefabName, token, Piece.PieceUsage.Crafting).gameObject.AddComponent<CraftingStation>();
        station.m_name = token;
        return station;
    }

    // What a build tool offers; set it as the tool item's m_shared.m_buildPieces.
    public static PieceTable CreatePieceTable(string name, IEnumerable<Piece> pieces)
    {
        var table = NewPrefab(name).AddComponent<PieceTable>();
        foreach (var piece in pieces) table.m_pieces.Add(piece.gameObject);
        return table;
    }

    public static Recipe CreateRecipe(ItemDrop item, CraftingStation station, int amount, params Piece.Requirement[] cost)
    {
        var recipe = new Recipe { name = "Recipe_" + item.name, m_item = item, m_craftingStation = station, m_amount = amount, m_resources = cost };
        ObjectDB.instance.m_recipes.Add(recipe);
        return recipe;
    }

    // A container standing in the world; the player points at it with Player.SetHoverObject.
    public static Container CreateContainer(string name, string token, int width, int height, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var view = go.AddComponent<ZNetView>();
        var container = go.AddComponent<Container>();
        container.m_nview = view;
        container.m_name = token;
        container.m_width = width;
        container.m_height = height;
        return container;
    }

    // Another player's ward.
    public static void CreateWard(string name, long ownerId, Vector3 position, float radius)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var ward = go.AddComponent<PrivateArea>();
        ward.m_ownerId = ownerId;
        ward.m_radius = radius;
    }

    public static Player CreatePlayer(string name) => Player.m_localPlayer = new GameObject(name).AddComponent<Player>();
}
