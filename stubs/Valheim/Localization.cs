// Stand-in for the game's localization: $tokens replaced from the loaded language's texts, with a cache.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

public class LocalizationCache
{
    private readonly Dictionary<string, string> m_entries = new Dictionary<string, string>();
    public int Count => m_entries.Count;
    public bool TryGet(string key, out string value) => m_entries.TryGetValue(key, out value);
    public void Put(string key, string value) => m_entries[key] = value;
    public void EvictAll() => m_entries.Clear();
}

public class Localization
{
    private static readonly Regex Token = new Regex(@"\$([A-Za-z0-9_]+)", RegexOptions.Compiled);

    // The language files: language -> key (without the $) -> text. Filled by the start program from the world file.
    public static readonly Dictionary<string, Dictionary<string, string>> m_languageTexts = new Dictionary<string, Dictionary<string, string>>();

    public static Localization m_instance;
    public static event Action OnLanguageChange;

    // Set up on first use with the default language.
    public static Localization instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new Localization();
                m_instance.SetupLanguage("English");
            }
            return m_instance;
        }
    }

    public Dictionary<string, string> m_translations = new Dictionary<string, string>();
    public LocalizationCache m_cache = new LocalizationCache();
    private string m_language = "English";

    public static void AddText(string key, string text, string language = "English")
    {
        if (!m_languageTexts.TryGetValue(language, out var texts)) m_languageTexts[language] = texts = new Dictionary<string, string>();
        texts[key.TrimStart('$')] = text;
    }

    public static void ResetStatics()
    {
        m_instance = null;
        m_languageTexts.Clear();
        OnLanguageChange = null;
    }

    public string GetSelectedLanguage() => m_language;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        bool found = m_languageTexts.TryGetValue(language, out var texts) || m_languageTexts.TryGetValue("English", out texts);
        if (texts != null)
            foreach (var pair in texts) m_translations[pair.Key] = pair.Value;
        m_cache.EvictAll();
        OnLanguageChange?.Invoke();
        return found;
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        if (m_cache.TryGet(text, out var cached)) return cached;
        string result = Token.Replace(text, m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : "[" + m.Groups[1].Value + "]");
        m_cache.Put(text, result);
        return result;
    }
}
