/*
 * Builds all keyboard letter lists once, for the UI language read when the object is made. The
 * two-letter language code picks a string of accent groups and, for some languages, an alphabet of
 * their own. The accent groups feed both the per-letter accented lists (SmallLetters/LargeLetters,
 * one entry per group, in the group string's order) and the keypad buttons, where each key's
 * letters are followed by their accented forms. The uppercase lists come from the same letters
 * through the culture's ToUpper. A language with neither entry gets plain Latin keys and empty
 * accent lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using RalreNor.Screens.Components.Keyboards;

namespace RalreNor.Helpers
{
    /// <summary>
    /// Letters of the keyboards for the phone's language. Keypad lists are indexed by key: 0 space, 1 punctuation,
    /// 2-9 letters (abc ... wxyz, each followed by the language's accented forms of them); ABCNumeric has 0-9, 10 *, 11 0, 12 #.
    /// Languages with an alphabet of their own get it as the alternative layout.
    /// </summary>
    public class CharsetHelper
    {
        public class LetterGroup
        {
            public List<string> Accented;
        }

        //each group: a base letter followed by its accented forms
        private static readonly Dictionary<string, string> accents = new Dictionary<string, string>
        {
            { "cs", "aá cč dď eéě ií nň oó rř sš tť uúů yý zž" },
            { "sk", "aáä cč dď eé ií lĺľ nň oóô rŕ sš tť uú yý zž" },
            { "pl", "aą cć eę lł nń oó sś zźż" },
            { "de", "aä oö sß uü" },
            { "fr", "aàâæ cç eéèêë iîï oôœ uùûü yÿ" },
            { "es", "aá eé ií nñ oó uúü" },
            { "gl", "aá eé ií nñ oó uúü" },
            { "pt", "aáâãà cç eéê ií oóôõ uú" },
            { "it", "aà eèé iì oò uù" },
            { "ro", "aăâ iî sș tț" },
            { "hu", "aá eé ií oóöő uúüű" },
            { "hr", "cčć dđ sš zž" },
            { "sr", "cčć dđ sš zž" },
            { "sl", "cč sš zž" },
            { "tr", "cç gğ iı oö sş uü" },
            { "da", "aæå oø" },
            { "nb", "aæå oø" },
            { "nn", "aæå oø" },
            { "no", "aæå oø" },
            { "sv", "aåä oö" },
            { "fi", "aåä oö" },
            { "nl", "eéë iï" },
            { "lv", "aā cč eē gģ iī kķ lļ nņ sš uū zž" },
            { "lt", "aą cč eęė iį sš uųū zž" },
            { "el", "αά εέ ηή ιίϊΐ οό υύϋΰ ωώ" }
        };

        //letters of keys 2-9 of the alternative layout
        private static readonly Dictionary<string, string> alphabets = new Dictionary<string, string>
        {
            { "ru", "абвг деёжз ийкл мноп рсту фхцч шщъы ьэюя" },
            { "uk", "абвгґ деєжз иіїйкл мноп рсту фхцч шщь юя" },
            { "bg", "абвг дежз ийкл мноп рсту фхцч шщъ ьюя" },
            { "sr", "абвг дђежз ијкл љмнњ опрс тћуф хцчџ ш" },
            { "el", "αβγ δεζ ηθι κλμ νξο πρσς τυφ χψω" },
            { "he", "דהו אבג מםנן יכךל זחט רשת צץק סעפף" }
        };

        private static readonly string[] latin = { "abc", "def", "ghi", "jkl", "mno", "pqrs", "tuv", "wxyz" };
        private static readonly string[] punctuation = { ".", ",", "!", "?", "-", "'", "\"", ":", ";", "(", ")", "@", "/", "_" };

        public string LoadedCulture;
        public bool HasABCAlternativeLayout;
        public List<LetterGroup> SmallLetters;
        public List<LetterGroup> LargeLetters;
        public List<ABCLetterGroup> ABCSmallButtons;
        public List<ABCLetterGroup> ABCLargeButtons;
        public List<ABCLetterGroup> ABCAlternativeSmallButtons;
        public List<ABCLetterGroup> ABCAlternativeLargeButtons;
        public List<ABCLetterGroup> ABCNumeric;

        /// <summary>
        /// Read from the creating thread when the object is made, so a later change of UI culture
        /// needs a new instance.
        /// </summary>
        private CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
        private string[] accentGroups;

        public CharsetHelper()
        {
            // The region is dropped, so "cs-CZ" and any other Czech culture both look up "cs".
            LoadedCulture = culture.TwoLetterISOLanguageName;

            string groups;
            // On a miss groups stays null, and ?? "" makes Split return an empty array. This
            // leaves SmallLetters/LargeLetters empty and adds no accented letters to any key.
            accents.TryGetValue(LoadedCulture, out groups);
            accentGroups = (groups ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Substring(1) drops the base letter, so "cč" gives ["č"].
            SmallLetters = accentGroups.Select(g => new LetterGroup { Accented = Letters(g.Substring(1), false) }).ToList();
            LargeLetters = accentGroups.Select(g => new LetterGroup { Accented = Letters(g.Substring(1), true) }).ToList();

            ABCSmallButtons = Buttons(latin, false);
            ABCLargeButtons = Buttons(latin, true);

            string alphabet;
            HasABCAlternativeLayout = alphabets.TryGetValue(LoadedCulture, out alphabet);
            if (HasABCAlternativeLayout)
            {
                // The accent groups also apply here: for "el" the key "αβγ" gets ά from the group
                // "αά". Serbian Cyrillic letters match none of its Latin groups, so they get
                // nothing added.
                ABCAlternativeSmallButtons = Buttons(alphabet.Split(' '), false);
                ABCAlternativeLargeButtons = Buttons(alphabet.Split(' '), true);
            }

            // "*+" and "#+" give keys labelled "*" and "#" whose letters add "+". Every other key
            // holds only its digit.
            ABCNumeric = "0 1 2 3 4 5 6 7 8 9 *+ 0 #+".Split(' ')
                .Select(key => new ABCLetterGroup(key.Substring(0, 1)) { GroupOfLetters = Letters(key, false) }).ToList();
        }

        private List<ABCLetterGroup> Buttons(string[] keys, bool large)
        {
            var buttons = new List<ABCLetterGroup>
            {
                new ABCLetterGroup(" ") { GroupOfLetters = new List<string> { " " } },
                new ABCLetterGroup(".,!?") { GroupOfLetters = punctuation.ToList() }
            };
            foreach (string key in keys)
            {
                // Example for "cs" and key "abc": 'a' finds "aá" and gives "á", 'b' finds no
                // group, so ?. gives null and Concat treats it as empty, and 'c' gives "č". The
                // letters become "abcáč". Only the first group starting with a letter is used.
                string letters = key + string.Concat(key.Select(c => accentGroups.FirstOrDefault(g => g[0] == c)?.Substring(1)));
                // The label is the key itself, uppercased with the culture for large buttons, so
                // Turkish "ghi" shows as "GHİ".
                buttons.Add(new ABCLetterGroup(large ? key.ToUpper(culture) : key) { GroupOfLetters = Letters(letters, large) });
            }
            return buttons;
        }

        private List<string> Letters(string letters, bool large)
        {
            // Distinct keeps the first of any repeat and its order. Repeats can appear after
            // uppercasing: Greek "πρσς" becomes Π, Ρ, Σ, because both σ and ς map to Σ.
            return letters.Select(c => large ? c.ToString().ToUpper(culture) : c.ToString()).Distinct().ToList();
        }
    }
}
