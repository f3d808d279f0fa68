using System.Collections.Generic;

namespace BetterBuildMenu;

// The words that say what a piece is, beside its name: the fields PieceDump writes next to it.
internal static class Terms
{
    public static string For(Piece piece)
    {
        var parts = new List<string>();
        // Usage tags read like "Building, Wall"; a piece with no usage has none to add.
        if (piece.m_usage != 0) parts.Add(piece.m_usage.ToString());
        if (piece.m_comfortGroup != Piece.ComfortGroup.None) parts.Add(piece.m_comfortGroup.ToString());
        WearNTear wnt = piece.GetComponent<WearNTear>();
        if (wnt != null) parts.Add(wnt.m_materialType.ToString());
        if (piece.m_craftingStation != null && Localization.instance != null)
            parts.Add(Localization.instance.Localize(piece.m_craftingStation.m_name));
        return string.Join(" ", parts);
    }
}
