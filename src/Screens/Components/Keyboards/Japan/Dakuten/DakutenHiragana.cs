/*
 * Builds four hiragana lookup tables, each mapping a character to the next one in its toggle
 * cycle, grouped by which changes the character allows. SmallLetters and Dakuten hold two-way
 * pairs such as あ↔ぁ and か↔が. SmallAndDakuten and BothDakutenHandakuten hold three-step cycles such
 * as う→ぅ→ゔ→う and は→ば→ぱ→は, so repeated lookups come back to the start. The constructor fills all
 * four tables once through InsertCharacters.
 */
using System.Collections.Generic;


namespace RalreNor.Screens.Components.Keyboards.Japan.Dakuten
{
	public class DakutenHiragana : IDakuten
	{
		public Dictionary<string, string> BothDakutenHandakuten { get; set; }
		public Dictionary<string, string> SmallLetters { get; set; }
		public Dictionary<string, string> Dakuten { get; set; }
		public Dictionary<string, string> SmallAndDakuten { get; set; }

		public DakutenHiragana()
		{
			BothDakutenHandakuten = new Dictionary<string, string>();
			SmallLetters = new Dictionary<string, string>();
			Dakuten = new Dictionary<string, string>();
			SmallAndDakuten = new Dictionary<string, string>();
			// Must run after all four dictionaries exist, because each Put helper adds straight
			// into one of them.
			InsertCharacters();
		}

		private void InsertCharacters()
		{
			//Маленькие буквы
			PutS("あ", "ぁ");
			PutS("い", "ぃ");
			// う goes to SmallAndDakuten rather than SmallLetters because its small form leads on
			// to ゔ, giving a three-step cycle.
			PutX("う", "ぅ");
			PutS("え", "ぇ");
			PutS("お", "ぉ");

			PutS("ぁ", "あ");
			PutS("ぃ", "い");
			PutX("ぅ", "ゔ");
			PutS("ぇ", "え");
			PutS("ぉ", "お");

			PutX("ゔ", "う");


			PutD("か", "が");
			PutD("き", "ぎ");
			PutD("く", "ぐ");
			PutD("け", "げ");
			PutD("こ", "ご");
			PutD("が", "か");
			PutD("ぎ", "き");
			PutD("ぐ", "く");
			PutD("げ", "け");
			PutD("ご", "こ");

			PutD("さ", "ざ");
			PutD("し", "じ");
			PutD("す", "ず");
			PutD("せ", "ぜ");
			PutD("そ", "ぞ");
			PutD("ざ", "さ");
			PutD("じ", "し");
			PutD("ず", "す");
			PutD("ぜ", "せ");
			PutD("ぞ", "そ");

			PutD("た", "だ");
			PutD("ち", "ぢ");
			// つ follows the same three-step pattern as う: つ→っ→づ→つ.
			PutX("つ", "っ");
			PutD("て", "で");
			PutD("と", "ど");
			PutD("だ", "た");
			PutD("ぢ", "ち");
			PutX("っ", "づ");
			PutD("で", "て");
			PutD("ど", "と");

			PutX("づ", "つ");

			Put3("は", "ば");
			Put3("ひ", "び");
			Put3("ふ", "ぶ");
			Put3("へ", "べ");
			Put3("ほ", "ぼ");
			Put3("ば", "ぱ");
			Put3("び", "ぴ");
			Put3("ぶ", "ぷ");
			Put3("べ", "ぺ");
			Put3("ぼ", "ぽ");
			Put3("ぱ", "は");
			Put3("ぴ", "ひ");
			Put3("ぷ", "ふ");
			Put3("ぺ", "へ");
			Put3("ぽ", "ほ");

			PutS("や", "ゃ");
			PutS("ゆ", "ゅ");
			PutS("よ", "ょ");

			PutS("ゃ", "や");
			PutS("ゅ", "ゆ");
			PutS("ょ", "よ");

			PutS("わ", "ゎ");
			PutS("ゎ", "わ");
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so a character may be registered only once in
		/// each table.
		/// </summary>
		private void Put3(string input, string output)
		{
			BothDakutenHandakuten.Add(input, output);
		}
		private void PutS(string input, string output)
		{
			SmallLetters.Add(input, output);
		}
		private void PutD(string input, string output)
		{
			Dakuten.Add(input, output);
		}

		private void PutX(string input, string output)
		{
			SmallAndDakuten.Add(input, output);
		}
	}
}
