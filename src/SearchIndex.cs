using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BetterBuildMenu
{
    static class SearchIndex
    {
        /// <summary>
        /// Singular and plural forms are tried against the same haystack, so this only has to find
        /// word starts inside one string.
        /// </summary>
        private static readonly Regex CamelBoundary = new Regex("(?<=[a-z])(?=[A-Z])", RegexOptions.Compiled);
        /// <summary>
        /// Entries hold localized text, so the cache must be emptied whenever the language changes.
        /// </summary>
        private static readonly Dictionary<Piece, Entry> Cache = new Dictionary<Piece, Entry>();

        private sealed class Entry
        {
            public string Name;
            public string Terms;
            public string All;
        }

        // The rank Rank() gives a piece that the query does not match at all
        public const int VanillaOnly = 3;

        public static void Init()
        {
            Localization.OnLanguageChange += Clear;
        }

        public static void Clear()
        {
            Cache.Clear();
        }

        // The piece counts when every word of the query meets the start of a word
        // in its haystack
        public static bool Matches(Piece piece, string query)
        {
            if (piece == null)
                return false;
            return AllWordsIn(Get(piece).All, query);
        }

        // Where a search stands for ordering, with 0 the better: a hit on the
        // localized name, then on the name and search terms, then on anything
        // including the description
        public static int Rank(Piece piece, string query)
        {
            if (piece == null)
                return VanillaOnly;
            Entry entry = Get(piece);
            if (AllWordsIn(entry.Name, query))
                return 0;
            if (AllWordsIn(entry.Terms, query))
                return 1;
            if (AllWordsIn(entry.All, query))
                return 2;
            return VanillaOnly;
        }

        // What the search reads for a piece, for my own logging
        public static string Haystack(Piece piece)
        {
            return Get(piece).All;
        }

        private static Entry Get(Piece piece)
        {
            Synonyms.ReloadIfChanged();

            Entry cached;
            if (Cache.TryGetValue(piece, out cached))
                return cached;

            string prefab = piece.gameObject.name;

            var words = new StringBuilder(" ", 256);
            // Every word is preceded by a space, so a query word only matches at the
            // start of a word and never in the middle of one
            Append(words, Localize(piece.m_name));
            // Name is taken before more words are added, so Terms extends Name and All extends
            // Terms; a hit on Name is also a hit on the two after it.
            string name = words.ToString();

            Append(words, CamelBoundary.Replace(prefab, " "));
            Append(words, piece.m_name);
            Append(words, piece.m_category.ToString());
            Append(words, Terms.For(piece));
            Append(words, Synonyms.For(prefab, piece.m_name));
            string terms = words.ToString();

            // The setting is read only when an entry is built, so changing it needs Clear before
            // cached pieces follow it.
            if (Plugin.SearchDescriptions.Value)
                Append(words, Localize(piece.m_description));

            var entry = new Entry
            {
                Name = name,
                Terms = terms,
                All = words.ToString(),
            };
            Cache[piece] = entry;
            return entry;
        }

        private static bool AllWordsIn(string haystack, string query)
        {
            // An empty or blank query matches nothing, so Rank gives every piece VanillaOnly.
            if (string.IsNullOrWhiteSpace(query))
                return false;
            bool any = false;
            foreach (string word in Words(query))
            {
                // Singular returns null for words that do not look plural, and HasWordStart treats
                // null as no hit.
                if (!HasWordStart(haystack, word) && !HasWordStart(haystack, Singular(word)))
                    return false;
                any = true;
            }
            // Stays false when the query has no letters or digits, such as "--", so such a query
            // matches nothing.
            return any;
        }

        // a word counts from its first letter rather than by containment
        private static bool HasWordStart(string haystack, string word)
        {
            return word != null && haystack.IndexOf(" " + word, System.StringComparison.Ordinal) >= 0;
        }

        // The singular of a plural query word, so "lanterns" also finds a piece
        // whose words hold "lantern"; null when the word does not look plural
        private static string Singular(string word)
        {
            // "benches" gives "bench", "berries" gives "berry", "tables" gives "table"; "bus" (too
            // short) and "glass" (ends in "ss") give null.
            if (word.Length <= 3 || word[word.Length - 1] != 's' || word.EndsWith("ss"))
                return null;
            if (word.EndsWith("ies"))
                return word.Substring(0, word.Length - 3) + "y";
            if (word.EndsWith("ches") || word.EndsWith("shes") || word.EndsWith("xes"))
                return word.Substring(0, word.Length - 2);
            return word.Substring(0, word.Length - 1);
        }

        private static IEnumerable<string> Words(string text)
        {
            int start = -1;
            // Runs one step past the end, so a word that reaches the end of the text is still
            // yielded.
            for (int i = 0; i <= text.Length; i++)
            {
                bool wordChar = i < text.Length && char.IsLetterOrDigit(text[i]);
                if (wordChar && start < 0)
                    start = i;
                else if (!wordChar && start >= 0)
                {
                    // Query and haystack both pass through here, so the ordinal comparison sees
                    // lowercase on both sides.
                    yield return text.Substring(start, i - start).ToLowerInvariant();
                    start = -1;
                }
            }
        }

        // m_name and m_description are mostly localization tokens; null when there
        // is nothing to localize or no localization yet
        private static string Localize(string token)
        {
            if (string.IsNullOrEmpty(token) || Localization.instance == null)
                return null;
            return Localization.instance.Localize(token);
        }

        private static void Append(StringBuilder sb, string part)
        {
            if (string.IsNullOrEmpty(part))
                return;
            foreach (string word in Words(part))
                sb.Append(word).Append(' ');
        }
    }
}
