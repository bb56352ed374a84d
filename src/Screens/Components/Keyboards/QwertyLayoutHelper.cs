/*
 * Builds the list of on-screen keyboard layouts that a keyboard cycles through. Each layout holds
 * upper- and lower-case screens of key rows, its own labels and the labels of the layout after it.
 * InitializeLayoutCollection makes every candidate layout, keeps some of them in an order chosen
 * by the keyboard type, and resets SelectedLayout to 0, so LayoutCollection is only usable after
 * it runs. BuildLayoutScreensFromChars splits a flat character list into screens of rows for the
 * charset-dependent and symbol layouts, while the letter, QWERTY and number screens are written
 * out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static RalreNor.Engine;
using RalreNor.Helpers;

namespace RalreNor.Screens.Components.Keyboards
{
    /// <summary>
    /// Keeps the layout list and the index of the selected one as public fields that a keyboard
    /// reads and changes directly.
    /// </summary>
    public class QwertyLayoutHelper
    {
        public List<Layout> LayoutCollection = new List<Layout>();
        /// <summary>
        /// Index into LayoutCollection; it is only meaningful after InitializeLayoutCollection,
        /// which sets it back to 0.
        /// </summary>
        public int SelectedLayout = 0;

        /// <summary>
        /// Rebuilds LayoutCollection from scratch on every call. The type argument only decides
        /// which letter layout is included and in what order the optional layouts appear.
        /// </summary>
        public void InitializeLayoutCollection(Engine.TextKeyboardType type)
        {
            // Lower- and upper-case lists from the charset feed an optional extra layout whose
            // screens are cut by BuildLayoutScreensFromChars.
            var letters = Operations.GetDiaLetters(Charset.SmallLetters);
            var biggerLetters = Operations.GetDiaLetters(Charset.LargeLetters);
            Layout l0 = null;
            // The layout is built when either case has letters; if only one case has any, the
            // other case gets a single empty screen from BuildLayoutScreensFromChars.
            if (letters.Count > 0 || biggerLetters.Count > 0)
            {
                l0 = new Layout();
                var smallerScreens = BuildLayoutScreensFromChars(letters);
                var biggerScreens = BuildLayoutScreensFromChars(biggerLetters);
                l0.SmallScreens = smallerScreens;
                l0.BigScreens = biggerScreens;
                // A label is the first three letters at most, joined together, so a one-letter
                // list gives a one-character label.
                for (int i = 0; i < Math.Min(letters.Count, 3); i++) l0.SmallLabel += letters[i];
                for (int i = 0; i < Math.Min(biggerLetters.Count, 3); i++) l0.BigLabel += biggerLetters[i];
                // OneUse is set on this layout only; every other layout keeps the default false.
                l0.OneUse = true;
                l0.Type = GenericKeyboard.LayoutType.Alternative;
            }

            // ABC
            var l1_1 = new List<string[]>()
            {
                new string[] { "A", "B", "C", "D", "E" },
                new string[] { "F", "G", "H", "I", "J" },
                new string[] { "K", "L", "M", "N", "O" }
            };
            // Every hand-written screen has three rows of five keys, and punctuation after Z fills
            // the last row so both screens are full.
            var l1_2 = new List<string[]>()
            {
                new string[] { "P", "Q", "R", "S", "T" },
                new string[] { "U", "V", "W", "X", "Y" },
                new string[] { "Z", ".", ",", "!", "?" }
            };
            var l1_3 = new List<string[]>()
            {
                new string[] { "a", "b", "c", "d", "e" },
                new string[] { "f", "g", "h", "i", "j" },
                new string[] { "k", "l", "m", "n", "o" }
            };
            var l1_4 = new List<string[]>()
            {
                new string[] { "p", "q", "r", "s", "t" },
                new string[] { "u", "v", "w", "x", "y" },
                new string[] { "z", ".", ",", "!", "?" }
            };
            // Upper-case screens go to BigScreens and lower-case screens to SmallScreens, two
            // screens each.
            var l1 = new Layout();
            l1.BigScreens.Add(l1_1);
            l1.BigScreens.Add(l1_2);
            l1.SmallScreens.Add(l1_3);
            l1.SmallScreens.Add(l1_4);
            l1.BigLabel = "ABC";
            l1.SmallLabel = "abc";
            l1.Type = GenericKeyboard.LayoutType.ABC;

            // QWERTY
            string yBig = "Y"; string ySmall = "y"; string zBig = "Z"; string zSmall = "z";
            // For Czech the keys at the Y and Z positions are swapped, giving a QWERTZ arrangement
            // in both cases' screens below.
            if (Lang.GetLoadedLanguage() == LanguageHelper.LanguageName.Czech)
            {
                yBig = "Z"; ySmall = "z"; zBig = "Y"; zSmall = "y";
            }
            // The QWERTY rows are split across two screens: the left five columns go on the first
            // and the right five on the second, with punctuation in the spare places.
            var l2_1 = new List<string[]>()
            {
                new string[] { "Q", "W", "E", "R", "T" },
                new string[] { "A", "S", "D", "F", "G" },
                new string[] { ".", zBig, "X", "C", "V" },
            };
            var l2_2 = new List<string[]>()
            {
                new string[] { yBig, "U", "I", "O", "P" },
                new string[] { "H", "J", "K", "L", "!" },
                new string[] { "B", "N", "M", ",", "?" }
            };

            var l2_3 = new List<string[]>()
            {
                new string[] { "q", "w", "e", "r", "t" },
                new string[] { "a", "s", "d", "f", "g" },
                new string[] { ".", zSmall, "x", "c", "v" },
            };
            var l2_4 = new List<string[]>()
            {
                new string[] { ySmall, "u", "i", "o", "p" },
                new string[] { "h", "j", "k", "l", "!" },
                new string[] { "b", "n", "m", ",", "?" }
            };

            var l2 = new Layout();
            l2.BigScreens.Add(l2_1);
            l2.BigScreens.Add(l2_2);
            l2.SmallScreens.Add(l2_3);
            l2.SmallScreens.Add(l2_4);
            // Uses the same ABC/abc labels as the alphabetical layout, so the next-label of the
            // layout before it reads ABC either way.
            l2.BigLabel = "ABC";
            l2.SmallLabel = "abc";
            l2.Type = GenericKeyboard.LayoutType.ABC;

            // .,!?
            var l3_chars = new List<string> { ":", ";", "/", "-", "_", "(", ")", "'", "\"", "~", "#", "$", "%", "^", "&", "*", "+", "[", "]", "|", "{", "}", "<", ">" };
            // With 24 symbols, more than 18, two screens result: 15 symbols in rows of 5, then 9
            // in rows of 5 and 4. The number layout below appends these same screens.
            var l3 = BuildLayoutScreensFromChars(l3_chars);
            var l3_layout = new Layout();
            l3_layout.SmallScreens = l3;
            l3_layout.BigScreens = l3;
            l3_layout.SmallLabel = ".,!?";
            l3_layout.BigLabel = ".,!?";
            l3_layout.Type = GenericKeyboard.LayoutType.Alternative;

            // 123
            var l4_1 = new List<string[]>()
            {
                new string[] { "1", "2", "3", ",", "?" },
                new string[] { "4", "5", "6", ".", "!" },
                new string[] { "7", "8", "9", "0", "@" }
            };

            // The digit screen comes first and the symbol screens follow. Both cases share the
            // same screen lists, so shift changes nothing here.
            var layout4 = new Layout();
            layout4.BigScreens.Add(l4_1);
            layout4.SmallScreens.Add(l4_1);
            layout4.BigLabel = "123";
            layout4.SmallLabel = "123";

            layout4.BigScreens.AddRange(l3);
            layout4.SmallScreens.AddRange(l3);
            layout4.Type = GenericKeyboard.LayoutType.Numbers;

            Layout lAlt = null;
            // Built only when the charset declares an alternative letter layout. The four
            // punctuation marks are appended before splitting, so they land at the end of the last
            // screen.
            if (Charset.HasABCAlternativeLayout)
            {
                var smallerLetters = Operations.GetLetters(Charset.ABCAlternativeSmallButtons);
                var biggerLetters_ = Operations.GetLetters(Charset.ABCAlternativeLargeButtons);
                smallerLetters.AddRange(new List<string> { ".", ",", "!", "?" });
                biggerLetters_.AddRange(new List<string> { ".", ",", "!", "?" });
                lAlt = new Layout();
                var smallerScreens = BuildLayoutScreensFromChars(smallerLetters);
                var biggerScreens = BuildLayoutScreensFromChars(biggerLetters_);
                lAlt.SmallScreens = smallerScreens;
                lAlt.BigScreens = biggerScreens;
                for (int i = 0; i < Math.Min(smallerLetters.Count, 3); i++) lAlt.SmallLabel += smallerLetters[i];
                for (int i = 0; i < Math.Min(biggerLetters_.Count, 3); i++) lAlt.BigLabel += biggerLetters_[i];
                lAlt.Type = GenericKeyboard.LayoutType.Alternative;
            }

            // A new list is assigned instead of clearing the old one, so code still holding the
            // old list keeps the previous layouts.
            LayoutCollection = new List<Layout>();
            // The new list can be shorter than the old one; an index left at 3 with only two
            // layouts would point past the end.
            SelectedLayout = 0; //IMPORTANT
            // QWERTY puts its letter layout first, then the optional layouts. Other types put the
            // alternative layout, if any, before the alphabetical one. The number layout is added
            // last in both cases.
            if (type == Engine.TextKeyboardType.QWERTY)
            {
                LayoutCollection.Add(l2);
                if (l0 != null) LayoutCollection.Add(l0);
                if (Charset.HasABCAlternativeLayout) LayoutCollection.Add(lAlt);
            }
            else
            {
                if (Charset.HasABCAlternativeLayout) LayoutCollection.Add(lAlt);
                LayoutCollection.Add(l1);
                if (l0 != null) LayoutCollection.Add(l0);
            }
            LayoutCollection.Add(layout4);

            // Set labels
            for (int i = 0; i < LayoutCollection.Count; i++)
            {
                // Each layout stores the labels of the layout after it, wrapping from last to
                // first. For example, QWERTY with no optional layouts gives [QWERTY, numbers]:
                // QWERTY's next label is 123 and the number layout's is ABC.
                int nextIndex = i + 1;
                if (nextIndex == LayoutCollection.Count) nextIndex = 0;
                LayoutCollection[i].NextBigLabel = LayoutCollection[nextIndex].BigLabel;
                LayoutCollection[i].NextSmallLabel = LayoutCollection[nextIndex].SmallLabel;
            }
        }

        /// <summary>
        /// Returns screens, each a list of rows. Empty input gives one empty screen rather than
        /// none, so a caller reading the first screen still finds one. Up to 18 characters, unless
        /// generateSmall is true, go on one screen in rows of 6; 14 characters give rows of 6, 6
        /// and 2.
        /// </summary>
        private List<List<string[]>> BuildLayoutScreensFromChars(List<string> letters, bool generateSmall = false)
        {
            if (letters.Count == 0)
            {
                var empty = new List<List<string[]>>();
                empty.Add(new List<string[]>());
                return empty;
            }

            if (letters.Count <= 18 && !generateSmall)
            {
                var screen = new List<string[]>();
                for (int i = 0; i < letters.Count; i += 6)
                {
                    int end = Math.Min(i + 6, letters.Count);
                    screen.Add(letters.GetRange(i, end - i).ToArray());
                }
                var container = new List<List<string[]>>();
                container.Add(screen);
                return container;
            }

            // Otherwise every 15 characters form a screen of up to three rows of five. The break
            // ends a screen once the characters run out: 20 characters give one full screen and a
            // second with a single row of 5.
            var layoutScreens = new List<List<String[]>>();
            for (int i = 0; i < letters.Count; i += 15)
            {
                var screen = new List<string[]>();
                for (int j = i; j < (i + 15); j += 5)
                {
                    int end = Math.Min(j + 5, letters.Count);
                    if (j >= end) break;
                    screen.Add(letters.GetRange(j, end - j).ToArray());
                }
                layoutScreens.Add(screen);
            }

            return layoutScreens;
        }

        /// <summary>
        /// One layout: its screens for each case, its labels, the labels of the following layout
        /// and the OneUse flag, filled in by InitializeLayoutCollection.
        /// </summary>
        public class Layout : ILayoutType
        {
            public GenericKeyboard.LayoutType Type { get; set; }
            public List<List<string[]>> BigScreens = new List<List<string[]>>();
            public List<List<string[]>> SmallScreens = new List<List<string[]>>();
            public int SelectedScreen = 0;
            public string BigLabel = "";
            public string SmallLabel = "";
            public string NextBigLabel = "";
            public string NextSmallLabel = "";
            public bool OneUse = false;
        }
    }
}
