/*
 * Builds four multitap key layouts (hiragana, katakana, ABC and numeric) from fixed string tables
 * and stores them in LayoutCollection in that order. Each table row becomes one key: its letters
 * are the row's entries, and its label is the first entry, or all entries joined for ABC. Some
 * labels are then overwritten by key index, so the tables must keep their row order and length.
 * Each call replaces LayoutCollection and leaves SelectedLayout untouched.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalreNor.Screens.Components.Keyboards.Japan
{
	public class JapanLayoutHelper
	{
		public List<JapanMultitapLayout> LayoutCollection = new List<JapanMultitapLayout>();
		public int SelectedLayout;

		public void InitializeLayoutCollection()
		{
			var hiraganaLayout = new JapanMultitapLayout()
			{
				BigScreen = new List<ABCLetterGroup>()
			};
			for( int i = 0; i < hiragana.Count; i++)
			{
				hiraganaLayout.BigScreen.Add( new ABCLetterGroup(hiragana[i][0])
				{
					GroupOfLetters = new List<string>( hiragana[i])
				});
			}
			// Row 11's label widens from its first mark to four punctuation marks, and row 9, the
			// empty key, keeps an empty label.
			hiraganaLayout.BigScreen[9].Label = "";
			hiraganaLayout.BigScreen[11].Label = "、。？！";
			hiraganaLayout.Type = GenericKeyboard.LayoutType.JapanHiragana;

			//Handle Katakana layout
			var katakanaLayout = new JapanMultitapLayout()
			{
				BigScreen = new List<ABCLetterGroup>()
			};
			for (var i = 0; i < katakana.Count; i++)
			{
				katakanaLayout.BigScreen.Add( new ABCLetterGroup(katakana[i][0])
				{
					GroupOfLetters = new List<string>( katakana[i])
				});
			}
			katakanaLayout.BigScreen[9].Label = "";
			katakanaLayout.BigScreen[11].Label = "、。？！";
			katakanaLayout.Type = GenericKeyboard.LayoutType.JapanKatakana;

			//Abc Layout
			var abcLayout = new JapanMultitapLayout()
			{
				SmallScreen = new List<ABCLetterGroup>(),
				BigScreen = new List<ABCLetterGroup>()
			};

			for( int i = 0; i < abcSmall.Count; i++)
			{
				// Concatenate joins a row into its label, so {"a","b","c"} gives "abc". Row 0
				// would give all nine symbols, which is cut back to ".,!?" below.
				abcLayout.SmallScreen.Add( new ABCLetterGroup(Concatenate(abcSmall[i]))
				{
					GroupOfLetters = new List<string>(abcSmall[i])
				});
			}

			for( int i = 0; i < abcBig.Count; i++)
			{
				abcLayout.BigScreen.Add( new ABCLetterGroup(Concatenate(abcBig[i]))
				{
					GroupOfLetters = new List<string>(abcBig[i])
				});
			}
			abcLayout.SmallScreen[0].Label = ".,!?";
			abcLayout.BigScreen[0].Label = ".,!?";

			// Index 9 is the ":)" row on both screens. Its label is replaced by a kanji text and
			// IsSmallLabel is set.
			abcLayout.BigScreen[9].Label = "顔文字";
			abcLayout.BigScreen[9].IsSmallLabel = true;
			abcLayout.SmallScreen[9].Label = "顔文字";
			abcLayout.SmallScreen[9].IsSmallLabel = true;

			// Row 10 would otherwise be labelled with all seven of its symbols joined.
			abcLayout.SmallScreen[10].Label = "-";
			abcLayout.BigScreen[10].Label = "-";
			abcLayout.Type = GenericKeyboard.LayoutType.ABC;

			//Numeric Layout
			var numericLayout = new JapanMultitapLayout()
			{
				BigScreen = new List<ABCLetterGroup>()
			};
			for( int i = 0; i < numeric.Count; i++)
			{
				numericLayout.BigScreen.Add( new ABCLetterGroup(numeric[i][0])
				{
					GroupOfLetters = new List<string>( numeric[i])
				});
			}
			numericLayout.BigScreen[9].Label = "顔文字";
			numericLayout.BigScreen[9].IsSmallLabel = true;
			numericLayout.Type = GenericKeyboard.LayoutType.Numbers;

			LayoutCollection = new List<JapanMultitapLayout>
			{
				hiraganaLayout,
				katakanaLayout,
				abcLayout,
				numericLayout
			};

			// Hiragana, katakana and numeric build only BigScreen, so their SmallScreen becomes
			// the same list object and an edit to either shows in both. ABC keeps separate lower
			// and upper case lists.
			foreach( var item in LayoutCollection.Where(layout => layout.SmallScreen == null))
			{
				item.SmallScreen = item.BigScreen;
			}
		}

		/// <summary>
		/// The fold starts from "", so an empty array gives an empty label.
		/// </summary>
		private string Concatenate(string[] items)
		{
			return items.Aggregate("", (current, t) => current + t);
		}

		#region Hiragana

		/// <summary>
		/// One row per key, in key order. The first entry is the key's label and the whole row is
		/// its tap cycle, with small kana after the base ones. Row 9 holds a single empty string.
		/// </summary>
		private readonly List<string[]> hiragana = new List<string[]>()
        {
        	new[] {"あ", "い", "う", "え", "お", "ぁ", "ぃ", "ぅ", "ぇ", "ぉ"},
			new[] {"か", "き", "く", "け", "こ"},
			new[] {"さ", "し", "す", "せ", "そ"},
			new[] {"た", "ち", "つ", "て", "と", "っ"},
			new[] {"な", "に", "ぬ", "ね", "の"},
			new[] {"は", "ひ", "ふ", "へ", "ほ"},
			new[] {"ま", "み", "む", "め", "も"},
			new[] {"や", "（", "ゆ", "）", "よ", "ゃ", "ゅ", "ょ"},
			new[] {"ら", "り", "る", "れ", "ろ"},
			new[] {""},
			new[] {"わ", "を", "ん", "ー", "～", "ゎ"},
			new[] {"、", "。", "？", "！", "・"}
        };

		#endregion

		#region Katakana

		/// <summary>
		/// Mirrors the hiragana table row for row, so the index-based label edits hit the same
		/// keys. Row 11 adds a full-width space at its end.
		/// </summary>
		private readonly List<string[]> katakana = new List<string[]>
		{
			new[] { "ア", "イ", "ウ", "エ", "オ", "ァ", "ィ", "ゥ", "ェ", "ォ" },
			new[] { "カ", "キ", "ク", "ケ", "コ" },
			new[] { "サ", "シ", "ス", "セ", "ソ" },
			new[] { "タ", "チ", "ツ", "テ", "ト", "ッ" },
			new[] { "ナ", "ニ", "ヌ", "ネ", "ノ" },
			new[] { "ハ", "ヒ", "フ", "ヘ", "ホ" },
			new[] { "マ", "ミ", "ム", "メ", "モ" },
			new[] { "ヤ", "（", "ユ", "）", "ヨ", "ャ", "ュ", "ョ" },
			new[] { "ラ", "リ", "ル", "レ", "ロ" },
			new[] { "" },
			new[] { "ワ", "ヲ", "ン", "ー", "～", "ヮ" },
			new[] { "、", "。", "？", "！", "・", "\u3000" }
		};

		#endregion

		#region ABC

		/// <summary>
		/// abcSmall and abcBig differ only in letter case. They must keep the same rows, since both
		/// screens have their labels changed at indexes 0, 9 and 10.
		/// </summary>
		private readonly List<string[]> abcSmall = new List<string[]>
		{
			new[]{".", ",", "!", "?", "@", "/", "_", "'", "\""},
			new[]{"a", "b", "c"},
			new[]{"d", "e", "f"},
			new[]{"g", "h", "i"},
			new[]{"j", "k", "l"},
			new[]{"m", "n", "o"},
			new[]{"p", "q", "r", "s"},
			new[]{"t", "u", "v"},
			new[]{"w", "x", "y", "z"},
			new[]{":)"},
			new[]{"-", ":", ";", "(", ")", "[", "]"},
			new[]{"aA"}
		};

		private readonly List<string[]> abcBig = new List<string[]>
		{
			new[]{".", ",", "!", "?", "@", "/", "_", "'", "\""},
			new[]{"A", "B", "C"},
			new[]{"D", "E", "F"},
			new[]{"G", "H", "I"},
			new[]{"J", "K", "L"},
			new[]{"M", "N", "O"},
			new[]{"P", "Q", "R", "S"},
			new[]{"T", "U", "V"},
			new[]{"W", "X", "Y", "Z"},
			new[]{":)"},
			new[]{"-", ":", ";", "(", ")", "[", "]"},
			new[]{"aA"}
		};

		#endregion

		#region 123

		/// <summary>
		/// One entry per key, so each label is that key's only character.
		/// </summary>
		private readonly List<string[]> numeric = new List<string[]>
		{
			new[]{"1"},
			new[]{"2"},
			new[]{"3"},
			new[]{"4"},
			new[]{"5"},
			new[]{"6"},
			new[]{"7"},
			new[]{"8"},
			new[]{"9"},
			new[]{":)"},
			new[]{"0"},
			new[]{"#"}
		};

		#endregion
	}
}
