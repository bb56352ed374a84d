/*
 * Word-wraps text into lines no wider than baseWidth for a font, measuring each candidate with
 * Engine.Fonts.GetBaseStringSize, and stores the lines in Tokens with a line height. It can also
 * re-wrap only from a cursor position onward, keeping the earlier lines of the previous result.
 * Words are split on spaces and newlines, and a word too wide for a line is cut character by
 * character. A one-character word left at the end of a full line is carried to the next line.
 */
using RalreNor.Helpers.FontHelpers;
using System;
using System.Collections.Generic;

namespace RalreNor.Helpers
{
    public class MessageParser
    {
        /// <summary>
        /// Lines closed at a width break keep one trailing space for the space that separated them;
        /// lines closed by a newline do not contain it.
        /// </summary>
        public List<string> Tokens = new List<string>();

        /// <summary>
        /// Height of "ABC" in the font, times 1.35 in hybrid font mode; it stays unchanged if
        /// neither font mode is on.
        /// </summary>
        public float TokenHeight;

        public float TokenGap;

        public void TokenizeMessage(string text, FontHelpers.FontParam param, float baseWidth)
        {
            // The two zeros make the private overload start a fresh Tokens list and wrap the whole
            // text.
            TokenizeMessage(text, param, baseWidth, 0, 0);
        }

        /// <summary>
        /// Walks the previous lines, adding their lengths while the next line plus one still ends
        /// before cursorIndex. It adds back a newline wherever the text has one right after a
        /// consumed line, so the offset stays in line with text. Example: lines "Hello " and
        /// "world" with cursor 10: "Hello " gives 7, below 10, and is consumed; "Hello world" gives
        /// 12 and stops the walk. Wrapping then restarts at offset 6 with useTokensCount 0.
        /// </summary>
        public void TokenizeMessage(string text, FontHelpers.FontParam param, float baseWidth, List<string> lastTokens, int cursorIndex)
        {
            string consumedText = "";
            int useTokensCount = 0;
            for (int i = 0; i < lastTokens.Count; i++)
            {
                if ((consumedText + lastTokens[i]).Length + 1 >= cursorIndex) //+1 for new added space
                {
                    break;
                }
                consumedText += lastTokens[i];
                if (text != null && consumedText.Length < text.Length && text[consumedText.Length] == '\n')
                {
                    consumedText += "\n";
                }
                useTokensCount = i;
            }
            TokenizeMessage(text, param, baseWidth, useTokensCount, consumedText.Length);
        }

        private void TokenizeMessage(string text, FontHelpers.FontParam param, float baseWidth, int useTokensCount, int startIndex)
        {
            // Keeps the first useTokensCount + 1 lines and appends the new ones after them; only a
            // null list, or both arguments zero, starts over.
            if (Tokens == null || (useTokensCount == 0 && startIndex == 0))
            {
                Tokens = new List<string>();
            }
            else
            {
                if (Tokens.Count > useTokensCount + 1)
                {
                    Tokens.RemoveRange(useTokensCount + 1, Tokens.Count - (useTokensCount + 1));
                }
            }

            if (Engine.Fonts.DrawMonogameFonts)
            {
                TokenHeight = Engine.Fonts.GetBaseStringSize(param, "ABC").Y;
            }
            if (Engine.Fonts.DrawHybridFonts)
            {
                TokenHeight = Engine.Fonts.GetBaseStringSize(param, "ABC").Y * 1.35f;
            }

            TokenGap = -1f;

            if (text == null)
            {
                text = "";
            }
            text = text.Substring(startIndex);

            // StringSplitOptions.None keeps empty words from consecutive spaces; an empty text
            // would still give one empty word, hence the empty list below.
            List<string> stringTokens = new List<string>(text.Split(new string[] { " " }, StringSplitOptions.None));
            if (text == "")
            {
                stringTokens = new List<string>();
            }

            string line1 = "";
            int token1 = 0;
            for (int i = 0; i < stringTokens.Count; i++)
            {
                // A word holding newlines is replaced in place by its pieces with a "\n" word
                // between them, so "a\nb" becomes "a", "\n", "b", and this pass carries on with
                // the first piece. A word that is already "\n" is left alone; otherwise it would
                // split again into empty pieces.
                string[] split2 = stringTokens[i].Split(new string[] { "\n" }, StringSplitOptions.None);
                if (split2.Length > 1 && stringTokens[i] != "\n")
                {
                    int k = i;
                    stringTokens.RemoveAt(i);
                    for (int m = 0; m < split2.Length - 1; m++)
                    {
                        stringTokens.Insert(k++, split2[m]);
                        stringTokens.Insert(k++, "\n");
                    }
                    stringTokens.Insert(k, split2[split2.Length - 1]);
                }
                // A newline closes the current line even when it is empty, which gives a blank
                // line.
                if (stringTokens[i] == "\n")
                {
                    Tokens.Add(line1);
                    line1 = "";
                    token1 = 0;
                }
                else
                {
                    string word = stringTokens[i];
                    string line2 = "";
                    if (line1 == "")
                    {
                        // An empty word at the start of a line becomes one space, so runs of
                        // spaces are kept.
                        line2 = ((word == "") ? " " : word);
                    }
                    else
                    {
                        line2 = line1 + " " + word;
                    }
                    // The candidate does not fit, so the current line is closed and the word is
                    // tried again on the next pass through i--.
                    if (Engine.Fonts.GetBaseStringSize(param, line2).X > baseWidth)
                    {
                        if (line1.Length >= 2 && line1[0] == ' ' && line1[1] == ' ')
                        {
                            line1 = line1.Substring(1);
                        }
                        if (token1 > 0)
                        {
                            // If the line ends in a one-character word, as in "go to a", the line
                            // is closed as "go to " and " a" is inserted before the overflowing
                            // word, so the next line starts with " a" followed by that word.
                            if (line1.Length >= 3 && line1[line1.Length - 1] != ' ' && line1[line1.Length - 2] == ' ' && line1[line1.Length - 3] != ' ')
                            {
                                Tokens.Add(line1.Substring(0, line1.Length - 2) + " ");
                                i--;
                                stringTokens.Insert(i, line1.Substring(line1.Length - 2));
                            }
                            else
                            {
                                Tokens.Add(line1 + " ");
                                i--;
                            }
                        }
                        else
                        {
                            // A single word wider than the line is cut by SplitWord. The first
                            // part becomes a line, and the rest replaces the word and is retried,
                            // unless it equals the word.
                            string firstPart = "";
                            string secondPart = "";
                            SplitWord(word, param, baseWidth, out firstPart, out secondPart);
                            Tokens.Add(firstPart);
                            stringTokens[i] = secondPart;
                            if (secondPart != word)
                            {
                                i--;
                            }
                        }
                        line1 = "";
                        token1 = 0;
                    }
                    else
                    {
                        line1 = line2;
                        token1++;
                    }
                }
            }
            // Flushes the last partial line, with the same trimming of one leading space.
            if (line1 != "")
            {
                if (line1.Length >= 2 && line1[0] == ' ' && line1[1] == ' ')
                {
                    line1 = line1.Substring(1);
                }
                Tokens.Add(line1);
            }
        }

        /// <summary>
        /// Grows a prefix one character at a time until it is wider than baseWidth, then cuts
        /// before the character that overflowed. The cut keeps at least one character, so a
        /// non-empty word always shrinks: if "abcd" overflows, "abcdef" gives "abc" and "def". A
        /// word that fits whole comes back with an empty second part.
        /// </summary>
        private void SplitWord(string word, FontParam param, float baseWidth, out string firstPart, out string secondPart)
        {
            string temp = "";
            for (int i = 0; i < word.Length; i++)
            {
                temp += word[i];
                if (Engine.Fonts.GetBaseStringSize(param, temp).X > baseWidth)
                {
                    firstPart = word.Substring(0, Math.Max(i, 1));
                    secondPart = word.Substring(Math.Max(i, 1));
                    return;
                }
            }
            firstPart = word;
            secondPart = "";
        }
    }
}
