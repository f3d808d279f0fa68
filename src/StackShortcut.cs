/*
 * Turns an inventory item into a build selection: the largest full-stack piece costing only that
 * item that the player can afford. TryPlace collects these pieces from every build tool in the
 * inventory through StackPieces and compares their costs with the carried count. It then either
 * passes the chosen prefab name to Pins.Select or shows a centre message about the cheapest piece.
 * It returns false only when the setting is off, an argument is null or no such piece exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BetterBuildMenu
{
    static class StackShortcut
    {
        public static bool TryPlace(Player player, ItemDrop.ItemData item)
        {
            if (!Plugin.StackShortcut.Value || player == null || item == null)
                return false;

            List<(string prefab, string name, int amount)> pieces = StackPieces(player, item);
            if (pieces.Count == 0)
                return false;

            int have = player.GetInventory().CountItems(item.m_shared.m_name);
            // With the no-cost cheat every piece counts as affordable.
            bool free = player.NoCostCheat();

            (string prefab, string name, int amount) buildable = pieces
                .Where(p => free || p.amount <= have)
                .OrderByDescending(p => p.amount)
                .FirstOrDefault();

            // When nothing is affordable, FirstOrDefault yields the default tuple, whose prefab is
            // null.
            if (buildable.prefab == null)
            {
                // nothing affordable: name the cheapest piece and what it needs
                (string prefab, string name, int amount) smallest = pieces.OrderBy(p => p.amount).First();
                player.Message(MessageHud.MessageType.Center, $"{Localization.instance.Localize(smallest.name)} needs {smallest.amount} " +
                    $"{Localization.instance.Localize(item.m_shared.m_name)} ({have}/{smallest.amount})");
                // The item still counts as handled when only the message is shown.
                return true;
            }

            Pins.Select(buildable.prefab);
            return true;
        }

        // every full-stack piece from the carried build tools whose only cost is
        // the given item, each prefab once
        private static List<(string prefab, string name, int amount)> StackPieces(Player player, ItemDrop.ItemData item)
        {
            var pieces = new List<(string prefab, string name, int amount)>();
            foreach (ItemDrop.ItemData source in player.GetInventory().GetAllItems())
            {
                PieceTable sourceTable = source.m_shared.m_buildPieces;
                if (sourceTable == null)
                    continue;

                foreach (GameObject pieceObject in sourceTable.m_pieces)
                {
                    Piece piece = pieceObject != null ? pieceObject.GetComponent<Piece>() : null;
                    // Only pieces flagged FullStack with exactly one requirement are kept.
                    if (piece == null || (piece.m_usage & Piece.PieceUsage.FullStack) == 0 || piece.m_resources.Length != 1)
                        continue;

                    Piece.Requirement req = piece.m_resources[0];
                    // Items are compared by shared name, so any stack of the same item matches.
                    if (req.m_resItem == null || req.m_resItem.m_itemData.m_shared.m_name != item.m_shared.m_name)
                        continue;

                    string prefab = Utils.GetPrefabName(pieceObject);
                    // A piece offered by several tools is listed once, with the cost from the
                    // first tool found.
                    if (pieces.All(p => p.prefab != prefab))
                        pieces.Add((prefab, piece.m_name, req.m_amount));
                }
            }
            return pieces;
        }
    }
}
