// Stand-in for the game's world loading: helpers that make the item and piece prefabs, tools, recipes, stations, containers, wards and the player.
using System.Collections.Generic;
using UnityEngine;

public static class GameWorld
{
    private static Transform s_prefabRoot;

    // Prefabs live under an inactive holder, as assets outside the running scene.
    public static Transform PrefabRoot
    {
        get
        {
            if (s_prefabRoot == null)
            {
                var go = new GameObject("_Prefabs");
                go.SetActive(false);
                s_prefabRoot = go.transform;
            }
            return s_prefabRoot;
        }
    }

    // Clears the game's static state (input, visibility flags, language, placeholders); call after Engine.Reset.
    public static void ResetStatics()
    {
        s_prefabRoot = null;
        Player.m_localPlayer = null;
        ZInput.ResetStatics();
        PlayerController.ResetStatics();
        UnifiedPopup.SetVisible(false);
        Console.SetVisible(false);
        TextInput.SetVisible(false);
        Localization.ResetStatics();
        GameUi.ResetStatics();
    }

    // Game (with the player's profile), ZoneSystem (global keys) and ObjectDB.
    public static void CreateSystems(long playerId = 1, string playerName = "Player")
    {
        var go = new GameObject("_GameMain");
        var game = go.AddComponent<Game>();
        game.m_playerProfile.m_playerID = playerId;
        game.m_playerProfile.m_playerName = playerName;
        go.AddComponent<ZoneSystem>();
        go.AddComponent<ObjectDB>();
    }

    // The prefab registry, woken with every prefab made so far (later ones register themselves).
    public static ZNetScene CreateScene()
    {
        var go = new GameObject("_NetScene");
        go.SetActive(false);
        var scene = go.AddComponent<ZNetScene>();
        foreach (Transform prefab in PrefabRoot) scene.m_prefabs.Add(prefab.gameObject);
        go.SetActive(true);
        return scene;
    }

    private static GameObject NewPrefab(string prefabName)
    {
        var go = new GameObject(prefabName);
        go.transform.SetParent(PrefabRoot, false);
        return go;
    }

    private static void Register(GameObject prefab)
    {
        if (ZNetScene.instance != null) ZNetScene.instance.AddPrefab(prefab);
    }

    public static ItemDrop CreateItem(string prefabName, string token, ItemDrop.ItemData.ItemType type, int maxStackSize = 1)
    {
        var go = NewPrefab(prefabName);
        var item = go.AddComponent<ItemDrop>();
        var shared = item.m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStackSize;
        shared.m_icons = new[] { GameUi.Placeholder(prefabName) };
        item.m_itemData.m_dropPrefab = go;
        if (ObjectDB.instance != null && !ObjectDB.instance.m_items.Contains(go)) ObjectDB.instance.m_items.Add(go);
        Register(go);
        return item;
    }

    public static Piece.Requirement Cost(ItemDrop item, int amount, int amountPerLevel = 1)
        => new Piece.Requirement { m_resItem = item, m_amount = amount, m_amountPerLevel = amountPerLevel };

    public static Piece CreatePiece(string prefabName, string token, Piece.PieceUsage usage, params Piece.Requirement[] cost)
    {
        var go = NewPrefab(prefabName);
        go.AddComponent<ZNetView>();
        var piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_usage = usage;
        piece.m_icon = GameUi.Placeholder(prefabName);
        piece.m_resources = cost ?? new Piece.Requirement[0];
        Register(go);
        return piece;
    }

    public static WearNTear SetMaterial(Piece piece, WearNTear.MaterialType material)
    {
        var wear = piece.GetComponent<WearNTear>() ?? piece.gameObject.AddComponent<WearNTear>();
        wear.m_materialType = material;
        return wear;
    }

    // A crafting station prefab (also a piece, so a tool can build it).
    public static CraftingStation CreateStation(string prefabName, string token)
    {
        var piece = CreatePiece(prefabName, token, Piece.PieceUsage.Crafting);
        var station = piece.gameObject.AddComponent<CraftingStation>();
        station.m_name = token;
        return station;
    }

    // What a build tool offers; set it as the tool item's m_shared.m_buildPieces.
    public static PieceTable CreatePieceTable(string name, IEnumerable<Piece> pieces)
    {
        var go = NewPrefab(name);
        var table = go.AddComponent<PieceTable>();
        foreach (var piece in pieces) table.m_pieces.Add(piece.gameObject);
        return table;
    }

    public static Recipe CreateRecipe(ItemDrop item, CraftingStation station, int amount = 1, params Piece.Requirement[] cost)
    {
        var recipe = new Recipe
        {
            name = "Recipe_" + item.name,
            m_item = item,
            m_craftingStation = station,
            m_amount = amount,
            m_resources = cost ?? new Piece.Requirement[0],
        };
        if (ObjectDB.instance != null) ObjectDB.instance.m_recipes.Add(recipe);
        return recipe;
    }

    // A container standing in the world; the player points at it with Player.SetHoverObject(container.gameObject).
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

    // A ward of another player.
    public static PrivateArea CreateWard(string name, long ownerId, Vector3 position, float radius)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var ward = go.AddComponent<PrivateArea>();
        ward.m_ownerId = ownerId;
        ward.m_radius = radius;
        return ward;
    }

    public static Player CreatePlayer(string name = "Player")
    {
        var player = new GameObject(name).AddComponent<Player>();
        Player.m_localPlayer = player;
        return player;
    }
}
