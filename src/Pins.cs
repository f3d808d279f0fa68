using System.Collections.Generic;
using System.Linq;

namespace BetterBuildMenu;

/// <summary>
/// Pinned building pieces, kept per character in the player's custom save data.
/// </summary>
internal static class Pins
{
    private const string Key = "BetterBuildMenu.Pins";
    public const int Max = 8;

    /// <summary>
    /// The comma-separated prefab names, for telling whether a rebuild is owed.
    /// </summary>
    public static string Raw(Player player) =>
        player.m_customData.TryGetValue(Key, out var value) ? value : "";

    /// <summary>
    /// An empty string splits into one empty name, which is dropped. Example: "a,,b" gives [a, b],
    /// and "" gives [].
    /// </summary>
    public static List<string> Names(Player player) =>
        Raw(player).Split(',').Where(name => name.Length > 0).ToList();

    /// <summary>
    /// Pins the piece if it isn't, unpinning it otherwise.
    /// </summary>
    public static void Toggle(Piece piece)
    {
        var player = Player.m_localPlayer;

        if (player == null || piece == null)
        {
            return;
        }

        var pins = Names(player);
        var name = Utils.GetPrefabName(piece.gameObject);
        var label = Localization.instance.Localize(piece.m_name);
        // Removal comes before the limit check, so unpinning still works with all 8 pins taken.
        var added = !pins.Remove(name);

        // Only a new pin is refused at the limit. Example: 8 pinned plus a 9th is refused.
        if (added && pins.Count >= Max)
        {
            player.Message(MessageHud.MessageType.TopLeft,
                           $"Can't pin {label}: {Max} pins is the limit", 0, piece.m_icon);
            return;
        }

        if (added)
        {
            pins.Add(name);
        }

        Save(player, pins);
        player.Message(MessageHud.MessageType.TopLeft,
                       added ? $"Pinned {label}" : $"Unpinned {label}", 0, piece.m_icon);
    }

    /// <summary>
    /// Selects the pinned piece, first equipping a build tool from the inventory that
    /// offers it if the held one doesn't, then closes the piece selection and the inventory.
    /// </summary>
    public static void Select(string name)
    {
        var player = Player.m_localPlayer;
        var piece = ZNetScene.instance?.GetPrefab(name)?.GetComponent<Piece>();

        if (player == null || piece == null)
        {
            return;
        }

        var label = Localization.instance.Localize(piece.m_name);

        if (!HasPiece(player.GetBuildTool(), name))
        {
            // The first inventory item whose build pieces include the name.
            var holder = player.GetInventory().GetAllItems()
                               .FirstOrDefault(item => HasPiece(item.m_shared.m_buildPieces, name));

            if (holder == null)
            {
                player.Message(MessageHud.MessageType.Center,
                               $"No build tool for {label} in your inventory");
                return;
            }

            player.EquipItem(holder);

            // If equipping didn't yield a tool that offers the piece, stop without a message.
            if (!HasPiece(player.GetBuildTool(), name))
            {
                return;
            }
        }

        // A false result means the tool offers the piece but it can't be selected.
        if (!player.SetSelectedPiece(piece))
        {
            player.Message(MessageHud.MessageType.Center, $"{label} isn't available yet");
            return;
        }

        player.PlayButtonSound();

        if (Hud.IsPieceSelectionVisible())
        {
            Hud.CloseBuildUi();
        }

        if (InventoryGui.IsVisible())
        {
            InventoryGui.instance.Hide();
        }
    }

    /// <summary>
    /// Matched by prefab name. Null entries in the table are skipped.
    /// </summary>
    private static bool HasPiece(PieceTable? table, string name) =>
        table != null && table.m_pieces.Any(prefab =>
            prefab != null && Utils.GetPrefabName(prefab) == name);

    public static void Unpin(string name)
    {
        if (Player.m_localPlayer is { } player)
        {
            var pins = Names(player);

            // Saves only if the name was pinned, so unknown names don't refresh the markers.
            if (pins.Remove(name))
            {
                Save(player, pins);
            }
        }
    }

    /// <summary>
    /// Stores the pins and tells the world markers to refresh.
    /// </summary>
    private static void Save(Player player, List<string> names)
    {
        if (names.Count == 0)
        {
            // No pins means no key, and Raw then reads "", the same as a character that never
            // pinned.
            player.m_customData.Remove(Key);
        }
        else
        {
            player.m_customData[Key] = string.Join(",", names);
        }

        PinMarker.RefreshAll();
    }
}
