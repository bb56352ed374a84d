/*
 * Builds the katakana equivalent of the hiragana toggle tables, each mapping a character to the
 * next one in its cycle. Two-way pairs such as ア↔ァ and カ↔ガ go into SmallLetters and Dakuten.
 * Three-step cycles go into SmallAndDakuten (ウ→ゥ→ヴ→ウ, ツ→ッ→ヅ→ツ) and BothDakutenHandakuten
 * (ハ→バ→パ→ハ). All tables are filled once by the constructor.
 */
using System.Collections.Generic;


namespace RalreNor.Screens.Components.Keyboards.Japan.Dakuten
{
	public class DakutenKatakana : IDakuten
	{
		public Dictionary<string, string> BothDakutenHandakuten { get; set; }
		public Dictionary<string, string> SmallLetters { get; set; }
		public Dictionary<string, string> Dakuten { get; set; }
		public Dictionary<string, string> SmallAndDakuten { get; set; }

		public DakutenKatakana()
		{
			BothDakutenHandakuten = new Dictionary<string, string>();
			SmallLetters = new Dictionary<string, string>();
			Dakuten = new Dictionary<string, string>();
			SmallAndDakuten = new Dictionary<string, string>();
			// The dictionaries are assigned first, because InsertCharacters writes into them.
			InsertCharacters();
		}

		private void InsertCharacters()
		{
			//Маленькие буквы
			PutS("ア", "ァ");
			PutS("イ", "ィ");
			// ウ belongs to the three-step table because its small form ァ-style ゥ continues on to ヴ
			// before returning to ウ.
			PutX("ウ", "ゥ");
			PutS("エ", "ェ");
			PutS("オ", "ォ");

			PutS("ァ", "ア");
			PutS("ィ", "イ");
            PutX("ゥ", "ヴ");
			PutS("ェ", "エ");
			PutS("ォ", "オ");

            PutX("ヴ", "ウ");


			PutD("カ", "ガ");
			PutD("キ", "ギ");
			PutD("ク", "グ");
			PutD("ケ", "ゲ");
			PutD("コ", "ゴ");
			PutD("ガ", "カ");
			PutD("ギ", "キ");
			PutD("グ", "ク");
			PutD("ゲ", "ケ");
			PutD("ゴ", "コ");

			PutD("サ", "ザ");
			PutD("シ", "ジ");
			PutD("ス", "ズ");
			PutD("セ", "ゼ");
			PutD("ソ", "ゾ");
			PutD("ザ", "サ");
			PutD("ジ", "シ");
			PutD("ズ", "ス");
			PutD("ゼ", "セ");
			PutD("ゾ", "ソ");

			PutD("タ", "ダ");
			PutD("チ", "ヂ");
			PutX("ツ", "ッ");
			PutD("テ", "デ");
			PutD("ト", "ド");
			PutD("ダ", "タ");
			PutD("ヂ", "チ");
			PutX("ッ", "ヅ");
			PutD("デ", "テ");
			PutD("ド", "ト");

			PutX("ヅ", "ツ");

			// Each of the fifteen entries from here on has exactly one successor, so every one of
			// ハ to ホ cycles through three states.
			Put3("ハ", "バ");
			Put3("ヒ", "ビ");
			Put3("フ", "ブ");
			Put3("ヘ", "ベ");
			Put3("ホ", "ボ");
			Put3("バ", "パ");
			Put3("ビ", "ピ");
			Put3("ブ", "プ");
			Put3("ベ", "ペ");
			Put3("ボ", "ポ");
			Put3("パ", "ハ");
			Put3("ピ", "ヒ");
			Put3("プ", "フ");
			Put3("ペ", "ヘ");
			Put3("ポ", "ホ");

			PutS("ヤ", "ャ");
			PutS("ユ", "ュ");
			PutS("ヨ", "ョ");

			PutS("ャ", "ヤ");
			PutS("ュ", "ユ");
			PutS("ョ", "ヨ");

			PutS("ワ", "ヮ");
			PutS("ヮ", "ワ");
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a duplicate key, so adding a character twice
		/// to one table breaks construction.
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
