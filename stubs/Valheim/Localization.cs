// Stand-in for the game's localization: $tokens replaced from the loaded language's texts, with a cache.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

public class LocalizationCache : Dictionary<string, string>
{
    public void EvictAll() => Clear();
}

public class Localization
{
    // The language's texts by key (without the $), from the world file.
    private static readonly Dictionary<string, string> s_texts = new Dictionary<string, string>();

    public static Localization m_instance;
    public static event Action OnLanguageChange;

    // Set up on first use.
    public static Localization instance
    {
        get
        {
            if (m_instance == null) (m_instance = new Localization()).SetupLanguage("English");
            return m_instance;
        }
    }

    public Dictionary<string, string> m_translations = new Dictionary<string, string>();
    public LocalizationCache m_cache = new LocalizationCache();

    public static void AddText(string key, string text) => s_texts[key.TrimStart('$')] = text;

    public static void ResetStatics()
    {
        m_instance = null;
        s_texts.Clear();
        OnLanguageChange = null;
    }

    /// <summary>
    /// The language argument is ignored in this stub: every language gets the texts added through
    /// AddText, while the game loads the named language's own translations.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_translations = new Dictionary<string, string>(s_texts);
        m_cache.EvictAll();
        OnLanguageChange?.Invoke();
        return true;
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        if (!m_cache.TryGetValue(text, out var result))
            m_cache[text] = result = Regex.Replace(text, @"\$([A-Za-z0-9_]+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : "[" + m.Groups[1].Value + "]");
        return result;
    }
}
