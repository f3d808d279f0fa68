using System.Collections.Generic;

namespace BetterBuildMenu;

// Fallback names for pieces whose localization key the game doesn't provide; the key matches
// the piece's name token.
internal static class MissingNames
{
    private static readonly Dictionary<string, string> Fallbacks = new()
    {
        { "piece_darkwoodbeam67", "Darkwood Beam 67°" },
    };

    /// <summary>
    /// Before localization exists there is nothing to patch; the SetupLanguage postfix covers that
    /// later.
    /// </summary>
    public static void ApplyIfLoaded()
    {
        if (Localization.m_instance != null) Apply(Localization.m_instance);
    }

    public static void Apply(Localization localization)
    {
        bool changedText = false;
        foreach (var pair in Fallbacks)
        {
            // Keys the game already provides are left untouched.
            if (localization.m_translations.ContainsKey(pair.Key)) continue;
            localization.m_translations[pair.Key] = pair.Value;
            changedText = true;
        }
        if (!changedText) return;

        // Cached texts and the search index may hold the old names, so both are dropped.
        localization.m_cache.EvictAll();
        SearchIndex.Clear();
    }
}
