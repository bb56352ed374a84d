/*
 * Builds the full-keyboard layouts for a sliding or landscape text keyboard and chains them so a
 * switch key can cycle through them. InitializeLayoutCollection creates every candidate layout
 * from Engine's charset and selected keyboard layout. It then keeps a subset in a fixed order
 * chosen by the keyboard type, and for any other type the collection stays empty. Flat letter
 * lists are cut into rows by BuildLayoutFromChars. Finally each layout copies the labels of the
 * layout after it, wrapping round to the first.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using RalreNor.Helpers;
using RalreNor.Screens.Components.Keyboards.Japan;

namespace RalreNor.Screens.Components.Keyboards
{
	public class SlidingLayoutHelper
	{
	    public int SelectedLayout;

	    public List<Layout> LayoutCollection = new List<Layout>();

	    public void InitializeLayoutCollection(Engine.TextKeyboardType type, bool drawDotComma = false)
		{
		    var diacriticalLayout = CreateDiacriticalLayout();
		    var abcLayout = CreateAbcLayout();

		    List<string> smallLetters;
		    List<string> bigLetters;
		    // Both lists come back empty unless Engine.SelectedLayout is QwertY, QwertZ, AZerty or
		    // RussianCyrilic. The QWERTY, landscape and kana layouts all read the same two lists.
		    GetQwertyLetters(drawDotComma, out smallLetters, out bigLetters);

		    var qwertyLayout = CreateQwertyLayout(smallLetters, bigLetters);
		    var landscapeLayout = CreateLandscapeLayout(smallLetters, bigLetters);
		    var kanaLayout = CreateKanaLayout(smallLetters);

		    var slidingNumericLayout = CreateSlidingNumericLayout();
		    var numericLayout = CreateNumericLayout();
			// This layout is built only when the charset offers it, and the same flag guards each
			// Add below, so a null never enters the collection.
			var alternativeAbcLayout = Engine.Charset.HasABCAlternativeLayout ? CreateAbcAlternativeLayout() : null;

			// Each call starts a fresh collection and selects its first layout.
			LayoutCollection = new List<Layout>();
		    SelectedLayout = 0;

		    // SlidingQWERTY gives qwerty, diacritics, alternative, numbers, and SlidingABCDEF
		    // gives alternative, abc, diacritics, numbers. LandscapeQwerty gives kana (only when
		    // Activity1.IS_JAPAN is set), landscape letters, numbers. Diacritical and alternative
		    // entries appear only when available.
		    if (type == Engine.TextKeyboardType.SlidingQWERTY)
			{
			    LayoutCollection.Add(qwertyLayout);
			    if (diacriticalLayout != null) LayoutCollection.Add(diacriticalLayout);

				if( Engine.Charset.HasABCAlternativeLayout)
				{
					LayoutCollection.Add(alternativeAbcLayout);
				}
				
				LayoutCollection.Add(slidingNumericLayout);
			}
		    else if (type == Engine.TextKeyboardType.SlidingABCDEF)
			{
				if( Engine.Charset.HasABCAlternativeLayout)
				{
					LayoutCollection.Add(alternativeAbcLayout);
				}

			    LayoutCollection.Add(abcLayout);

			    if (diacriticalLayout != null) LayoutCollection.Add(diacriticalLayout);
			    
				LayoutCollection.Add(slidingNumericLayout);
			}
		    else if (type == Engine.TextKeyboardType.LandscapeQwerty)
		    {
		        if (Activity1.IS_JAPAN)
		        {
		            LayoutCollection.Add(kanaLayout);
		        }

		        LayoutCollection.Add(landscapeLayout);

		        LayoutCollection.Add(numericLayout);
			}

			//set the "next layout" labels
			for (var i = 0; i < LayoutCollection.Count; i++)
		    {
		        // With three layouts, 0 shows 1's labels, 1 shows 2's, and 2 wraps round to 0's. A
		        // single layout points to itself.
		        var nextLayout = i + 1; // this should be the next layout
				if (nextLayout == LayoutCollection.Count)
		        {
		            nextLayout = 0; //it went over the list, lets start back at the first one
				}

		        LayoutCollection[i].NextBigLabel = LayoutCollection[nextLayout].BigLabel;
		        LayoutCollection[i].NextSmallLabel = LayoutCollection[nextLayout].SmallLabel;
		    }
		}

	    /// <summary>
	    /// Splits letters into at most three rows of equal width, with the last row taking what
	    /// remains. An empty list gives no rows.
	    /// </summary>
	    List<string[]> BuildLayoutFromChars(List<string> letters)
	    {
	        if (letters.Count == 0) return new List<string[]>();

	        // This is the ceiling of count/3: 30 letters give 10 per row, 36 give 12, and 31 give
	        // 11, so the rows hold 11, 11 and 9. Small counts give fewer rows; for example, 4
	        // letters give 2 per row and two rows.
	        var itemsPerRow = letters.Count/3;
	        if (itemsPerRow * 3 < letters.Count) itemsPerRow++;

	        var newLayout = new List<string[]>();
	        var letterNo = 0;

	        while (letterNo < letters.Count)
	        {
	            var last = Java.Lang.Math.Min(letterNo + itemsPerRow, letters.Count);

	            // GetRange and ToArray copy the slice, so later edits to a row leave the input
	            // list and any other layout built from it unchanged.
	            newLayout.Add(letters.GetRange(letterNo, last - letterNo).ToArray());

	            letterNo += itemsPerRow;
	        }

	        return newLayout;
	    }

	    /// <summary>
	    /// Returns null when the charset has no diacritical letters in either case. Otherwise each
	    /// label is the first three letters or fewer, and this is the only layout here marked
	    /// OneUse.
	    /// </summary>
	    private Layout CreateDiacriticalLayout()
	    {
	        var smallDiacriticalChars
	            = Operations.GetDiaLetters(Engine.Charset.SmallLetters);

	        var largeDiacriticalChars
	            = Operations.GetDiaLetters(Engine.Charset.LargeLetters);

	        if (smallDiacriticalChars.Count <= 0 && largeDiacriticalChars.Count <= 0) return null;

	        var diacriticalLayout = new Layout();

	        diacriticalLayout.SmallScreen = BuildLayoutFromChars(smallDiacriticalChars);

            diacriticalLayout.BigScreen = BuildLayoutFromChars(largeDiacriticalChars);

	        for (var i = 0; i < Java.Lang.Math.Min(smallDiacriticalChars.Count, 3); i++)
	            diacriticalLayout.SmallLabel += smallDiacriticalChars[i];

	        for (var i = 0; i < Java.Lang.Math.Min(largeDiacriticalChars.Count, 3); i++)
	            diacriticalLayout.BigLabel += largeDiacriticalChars[i];

	        diacriticalLayout.OneUse = true;
	        diacriticalLayout.Type = GenericKeyboard.LayoutType.Alternative;

	        return diacriticalLayout;
	    }

	    /// <summary>
	    /// QwertY and QwertZ share one list with y and z swapped. Every list has 30 keys (three
	    /// rows of 10), except Russian with 36 (three rows of 12).
	    /// </summary>
	    private void GetQwertyLetters(bool drawDotComma, out List<string> small, out List<string> big)
	    {
	        small = new List<string>();
	        big = new List<string>();

	        if (Engine.SelectedLayout == Engine.LayoutKeyboardType.QwertY || Engine.SelectedLayout == Engine.LayoutKeyboardType.QwertZ)
	        {
	            var topBig = "Y";
	            var topSmall = "y";
	            var bottomBig = "Z";
	            var bottomSmall = "z";

	            if (Engine.SelectedLayout == Engine.LayoutKeyboardType.QwertZ)
	            {
	                topBig = "Z";
	                topSmall = "z";
	                bottomBig = "Y";
	                bottomSmall = "y";
	            }

	            small = new List<string> {"q", "w", "e", "r", "t", topSmall, "u", "i", "o", "p", "a", "s", "d", "f", "g", "h", "j", "k", "l", ",", ".", bottomSmall, "x", "c", "v", "b", "n", "m", "!", "?"};
	            big = new List<string> {"Q", "W", "E", "R", "T", topBig, "U", "I", "O", "P", "A", "S", "D", "F", "G", "H", "J", "K", "L", ",", ".", bottomBig, "X", "C", "V", "B", "N", "M", "!", "?"};

	            // Replaces the last two keys, "!" and "?", with "," and ".". This happens only for
	            // QwertY and QwertZ.
	            if (drawDotComma)
	            {
	                small[small.Count - 2] = ",";
	                small[small.Count - 1] = ".";
	                big[big.Count - 2] = ",";
	                big[big.Count - 1] = ".";
	            }
	        }
	        else if (Engine.SelectedLayout == Engine.LayoutKeyboardType.AZerty)
	        {
	            small = new List<string> {"a", "z", "e", "r", "t", "y", "u", "i", "o", "p", "q", "s", "d", "f", "g", "h", "j", "k", "l", "m", "!", "w", "x", "c", "v", "b", "n", "?", ",", "."};
	            big = new List<string> {"A", "Z", "E", "R", "T", "Y", "U", "I", "O", "P", "Q", "S", "D", "F", "G", "H", "J", "K", "L", "M", "!", "W", "X", "C", "V", "B", "N", "?", ",", "."};
	        }
	        else if (Engine.SelectedLayout == Engine.LayoutKeyboardType.RussianCyrilic)
	        {
	            small = new List<string> {"й", "ц", "у", "к", "е", "н", "г", "ш", "щ", "з", "х", "ъ", "ф", "ы", "в", "а", "п", "р", "о", "л", "д", "ж", "э", "ё", "!", "я", "ч", "с", "м", "и", "т", "ь", "б", "ю", ",", "."};
	            big = new List<string> {"Й", "Ц", "У", "К", "Е", "Н", "Г", "Ш", "Щ", "З", "Х", "Ъ", "Ф", "Ы", "В", "А", "П", "Р", "О", "Л", "Д", "Ж", "Э", "Ё", "!", "Я", "Ч", "С", "М", "И", "Т", "Ь", "Б", "Ю", ",", "."};
	        }
	    }

	    private Layout CreateQwertyLayout(List<string> small, List<string> big)
	    {
	        var qwertyLayout = new Layout();

	        qwertyLayout.SmallScreen = BuildLayoutFromChars(small);
	        qwertyLayout.BigScreen = BuildLayoutFromChars(big);

	        qwertyLayout.BigLabel = "ABC";
	        qwertyLayout.SmallLabel = "abc";

	        qwertyLayout.Type = GenericKeyboard.LayoutType.ABC;
	        return qwertyLayout;
	    }

	    private Layout CreateLandscapeLayout(List<string> small, List<string> big)
	    {
	        var landscapeLayout = new Layout();

	        landscapeLayout.SmallScreen = BuildLayoutFromChars(small);
	        // Index [2][0] is the first key of the bottom row: "." on QWERTY and QWERTZ, "!" on
	        // AZERTY and Russian. On both screens it becomes a ":)" key.
	        landscapeLayout.SmallScreen[2][0] = ":)";
	        landscapeLayout.BigScreen = BuildLayoutFromChars(big);
	        landscapeLayout.BigScreen[2][0] = ":)";

	        landscapeLayout.BigLabel = "ABC";
	        landscapeLayout.SmallLabel = "abc";

	        landscapeLayout.Type = GenericKeyboard.LayoutType.ABC;
	        return landscapeLayout;
	    }

	    private Layout CreateKanaLayout(List<string> small)
	    {
	        var kanaLayout = new Layout();

	        kanaLayout.SmallScreen = BuildLayoutFromChars(small);
	        kanaLayout.SmallScreen[2][0] = "?!";
	        // BigScreen is also built from the lowercase list, as a separate copy, so the "?!"
	        // edit is made on each screen.
	        kanaLayout.BigScreen = BuildLayoutFromChars(small);
	        kanaLayout.BigScreen[2][0] = "?!";

	        kanaLayout.BigLabel = "JP";
	        kanaLayout.SmallLabel = "JP";

	        kanaLayout.Type = GenericKeyboard.LayoutType.JapanHiragana;
	        return kanaLayout;
	    }

	    private Layout CreateAbcLayout()
	    {
	        //abc layout
	        var abcLayout = new Layout();

	        // Each list has 30 keys, giving three rows of 10 in alphabetical order.
	        var small = new List<string> {"a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z", ".", ",", "!", "?"};
	        var big = new List<string> { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", ".", ",", "!", "?" };

	        abcLayout.SmallScreen = BuildLayoutFromChars(small);
	        abcLayout.BigScreen = BuildLayoutFromChars(big);

	        abcLayout.BigLabel = "ABC";
	        abcLayout.SmallLabel = "abc";

	        abcLayout.Type = GenericKeyboard.LayoutType.ABC;
	        return abcLayout;
	    }

	    private Layout CreateSlidingNumericLayout()
	    {
	        var big = new List<string[]>
	        {
	            new[] {"1", "2", "3", ",", "?", ":", ";", "/", "-", "_", "*", "+", "|"},
	            new[] {"4", "5", "6", ".", "!", "(", ")", "'", "\"", "~", "{", "}", "["},
	            new[] {"7", "8", "9", "0", "@", "#", "$", "%", "^", "&", "<", ">", "]"}
	        };

	        // One 13-column table serves both screens as the same list object.
	        var numericLayout = new Layout
	        {
	            BigScreen = big,
	            SmallScreen = big,
	            BigLabel = "123",
	            SmallLabel = "123",
	            Type = GenericKeyboard.LayoutType.Numbers
	        };

	        return numericLayout;
	    }

	    private Layout CreateNumericLayout()
	    {
	        var numericLayout = new Layout();
	        List<string[]> big;
            List<string[]> small;

	        // Russian gets 12 keys per row, as wide as its letter rows, and the other layouts get
	        // 10, like their 30-letter rows. Empty strings fill unused slots.
	        if (Engine.SelectedLayout != Engine.LayoutKeyboardType.RussianCyrilic)
	        {
	            big = new List<string[]>
	            {
	                new[] {"1", "2", "3", "4", "5", "6", "7", "8", "9", "0"},
	                new[] {"@", "#", "$", "%", "+", "-", "*", "=", "/", ""},
	                new[] {"'", "\"", ":", ";", "(", ")", "!", "?", ",", "."}
	            };
	                    
	            small = big;
	        }
	        else
	        {
	            big = new List<string[]>
	            {
	                new[] {"1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "|", "_"},
	                new[] {"@", "#", "$", "%", "+", "-", "*", "=", "&", "<", ">", "/"},
	                new[] {"'", "\"", ":", ";", "(", ")", "!", "?", "^", "~", "", ""}
	            };

	            small = big;
            }

	        numericLayout.BigScreen = big;
	        numericLayout.SmallScreen = small;

	        numericLayout.BigLabel = "123";
	        numericLayout.SmallLabel = "123";

	        numericLayout.Type = GenericKeyboard.LayoutType.Numbers;
	        return numericLayout;
	    }

		private Layout CreateAbcAlternativeLayout()
		{
			// Follows the same scheme as the diacritical layout, but the four punctuation marks
			// are always appended and the layout is not marked OneUse.
			var smallCharset = Operations.GetLetters(Engine.Charset.ABCAlternativeSmallButtons);
			var bigCharset = Operations.GetLetters(Engine.Charset.ABCAlternativeLargeButtons);
			
			smallCharset.AddRange(new[] { ".", ",", "!", "?" });
			bigCharset.AddRange(new[] { ".", ",", "!", "?" });
			
			var diacriticalLayout = new Layout();

			diacriticalLayout.SmallScreen = BuildLayoutFromChars(smallCharset);
			diacriticalLayout.BigScreen = BuildLayoutFromChars(bigCharset);

			for( var i = 0; i < Java.Lang.Math.Min(smallCharset.Count, 3); i++)
				diacriticalLayout.SmallLabel += smallCharset[i];

			for( var i = 0; i < Java.Lang.Math.Min(bigCharset.Count, 3); i++)
				diacriticalLayout.BigLabel += bigCharset[i];

			diacriticalLayout.Type = GenericKeyboard.LayoutType.Alternative;

			return diacriticalLayout;
		}
	}
}
