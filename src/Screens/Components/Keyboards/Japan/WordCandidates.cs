/*
 * Lays out a list of candidate strings as rows of touch buttons that fill baseWidth, tracks a
 * press on them and draws them. SetCandidates measures each string with the current font and hands
 * the list to FillGeneratedCandidatesByAdepts. That method packs the strings greedily into at most
 * linesCount rows, adds arrow buttons on the last row, stretches each row to full width and sets
 * every button's rectangle. In large mode, the candidates left over after a full page are kept, so
 * the down arrow can build the next page. Pages already built are cached by screenIndex so the
 * arrows can move back and forth. TouchPressed remembers the button under a touch, and
 * TouchConfirmed acts on it only if the release lands on the same button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;


namespace RalreNor.Screens.Components.Keyboards.Japan
{
	public class WordCandidates
	{
		#region consts
		private const int SOURCE_BTN_WIDTH = 46;
		public const string DOWN_ARROW = "▾";
		public const string UP_ARROW = "▴";
		private const float BTN_GAP = 2f;
		/// <summary>
		/// Arrow buttons get their glyph width plus this many margins; with margin at 0.2 of the
		/// width of あ, that is 1.6 times that glyph's width of padding.
		/// </summary>
		private const float MARGIN_COEF = 8.0f;
		#endregion


		/// <summary>
		/// Word is the default for plain candidates; the other values mark arrow buttons, which
		/// TouchConfirmed routes to other actions.
		/// </summary>
		private enum CandidateType
		{
			Word,
			LargeButton,
			SmallButton,
			ChangeScreenLarge,
			ChangeScreenSmall
		}

		/// <summary>
		/// BuildWidth is the layout width, which the row stretching later enlarges; Rect is the hit
		/// and draw rectangle in unscaled coordinates.
		/// </summary>
		private class Candidate
		{
			public string Text = "";
			public Rectangle Rect;
			public float BuildWidth;
			public Vector2 Position = Vector2.Zero;
			public int LineIndex;
			public CandidateType Type;
			/// <summary>
			/// Marks fixed-width arrow buttons, which keep their width when the word buttons in the
			/// same row share the spare space.
			/// </summary>
			public bool ForceWidth;

			public Candidate(string text, float buildWidth)
			{
				Text = text;
				BuildWidth = buildWidth;
			}
		}

		private int baseWidth = 320;
		private Vector2 basePosition = Vector2.Zero;
		private List<List<Candidate>> candidates = new List<List<Candidate>>();
		private Action<string> candidatePressed;
		private Action makeLargeButtonPressed;
		private Action makeSmallButtonPressed;
		private Action makeChangeScreenLargePressed;
		private Action makeChangeScreenSmallPressed;

		/// <summary>
		/// Widths are measured with the font set when SetCandidates runs, so SetTinyText or SetText
		/// should be chosen before laying out.
		/// </summary>
		private FontParam fontParam = new FontParam(FontHelper.Type.SmallItem, false, false, 0f);
		private static Texture2D txButton = null;
		private static Texture2D txPressedButton = null;
		private static Texture2D txDarkButton = null;

		private Candidate pressedCandidate = null;

		private bool isDarkColor = false;

		/// <summary>
		/// screenIndex selects the page, and generatedCandidates caches each built page's rows
		/// (gaps are null). newAdepts and its two counters hold what is needed to build the page
		/// after the last one.
		/// </summary>
		private int screenIndex = 0;
		private List<List<List<Candidate>>> generatedCandidates = new List<List<List<Candidate>>>();
		private List<Candidate> newAdepts = new List<Candidate>();
		private int newAdeptsLinesCount = 0;
		private int newAdeptsYMoveLines = 0;
		private int linesCount = 0;

		public void Init(int baseWidth, Vector2 basePosition, bool isDarkColor)
		{
			this.baseWidth = baseWidth;
			this.basePosition = basePosition;
			this.isDarkColor = isDarkColor;
		}

		public void SetEvents(Action<string> candidatePressed, Action makeLargeButtonPressed, Action makeSmallButtonPressed, Action makeChangeScreenLargePressed = null, Action makeChangeScreenSmallPressed = null)
		{
			this.candidatePressed = candidatePressed;
			this.makeLargeButtonPressed = makeLargeButtonPressed;
			this.makeSmallButtonPressed = makeSmallButtonPressed;
			this.makeChangeScreenLargePressed = makeChangeScreenLargePressed;
			this.makeChangeScreenSmallPressed = makeChangeScreenSmallPressed;
		}

		public int SetCandidates(List<string> candidateList, int linesCount, bool isSmallCandidates = true, bool isLargeCandidates = false, bool allowOneCandidate = false, int yMoveLines = 0, bool isLandscapeKeyboard = false)
		{
			// The field keeps the full line count for the empty-line drawing in DrawCandidates,
			// while the local loses yMoveLines rows; for example, 3 lines with yMoveLines 1 lays
			// out 2 rows.
			this.linesCount = linesCount;
			linesCount -= yMoveLines;
			if (linesCount == 0)
			{
				candidates = new List<List<Candidate>>();
				return 0;
			}

			// A fresh candidate list always starts again at page zero with an empty page cache.
			generatedCandidates = new List<List<List<Candidate>>>();
			newAdepts = new List<Candidate>();
			newAdeptsLinesCount = 0;
			screenIndex = 0;

			// Each candidate gets this margin on both sides; for example, if あ is 30 wide the
			// margin is 6, so a 60-wide string becomes 72.
			float margin = Engine.Fonts.GetBaseStringSize(fontParam, "あ").X * 0.2f;

			List<Candidate> adepts = new List<Candidate>();

			foreach (string cand in candidateList)
			{
				adepts.Add(new Candidate(cand, Engine.Fonts.GetBaseStringSize(fontParam, cand).X + 2 * margin));
			}

			FillGeneratedCandidatesByAdepts(adepts, linesCount, isSmallCandidates, isLargeCandidates, allowOneCandidate, yMoveLines, isLandscapeKeyboard);

			// This can be 0 even with candidates, because a single lone candidate is dropped
			// unless allowOneCandidate is set.
			return candidates.Count;
		}

		private void FillGeneratedCandidatesByAdepts(List<Candidate> adepts, int linesCount, bool isSmallCandidates, bool isLargeCandidates, bool allowOneCandidate = false, int yMoveLines = 0, bool isLandscapeKeyboard = false)
		{
			// Set when large mode produced a page that should be cached for paging.
			bool go = false;

			float margin = Engine.Fonts.GetBaseStringSize(fontParam, "あ").X * 0.2f;

			candidates = new List<List<Candidate>>();

			List<Candidate> group = new List<Candidate>();
			float lineWidth = 0;
			int lineIndex = 0;

			while (adepts.Count > 0)
			{
				// When the next candidate does not fit, later candidates that do fit are pulled
				// into this row out of order before it is closed. The scan window is the first six
				// entries of the shrinking list, so each one taken lets a later candidate slide
				// into view.
				if (lineWidth + adepts[0].BuildWidth > baseWidth)
				{
//scan candidayte
					for (int i = 0; i < Math.Min(6, adepts.Count); i++)
					{
						//смотрим 6 следующих
						if (lineWidth + adepts[i].BuildWidth > baseWidth)
						{
							continue;
						}

						adepts[i].LineIndex = lineIndex;
						group.Add(adepts[i]);
						lineWidth += adepts[i].BuildWidth + BTN_GAP;
						adepts.RemoveAt(i);
						i--;
					}

					// Only the last allowed row gets arrows. Small mode adds a down arrow if
					// anything is left over. Large mode adds fixed-width down and up arrows when
					// more remain, otherwise only the up arrow.
					if (lineIndex + 1 == linesCount)
					{
						if (isSmallCandidates)
						{
							if (adepts.Count > 0)
							{
								AddSpecialButton(DOWN_ARROW, margin, lineIndex, group, ref lineWidth, adepts, CandidateType.LargeButton);
							}
						}
						if (isLargeCandidates)
						{
							if (adepts.Count > 0)
							{
								AddSpecialButton(DOWN_ARROW, margin, lineIndex, group, ref lineWidth, adepts, CandidateType.ChangeScreenLarge, true);
								AddSpecialButton(UP_ARROW, margin, lineIndex, group, ref lineWidth, adepts, GetSmallButtonType(), true);
								go = true;
							}
							else
							{
								AddSpecialButton(UP_ARROW, margin, lineIndex, group, ref lineWidth, adepts, GetSmallButtonType());
							}
						}
					}

					lineIndex++;
					lineWidth = 0;

					candidates.Add(group);
					group = new List<Candidate>();

					// Candidates still in adepts stay there, and become the next page in large
					// mode.
					if (lineIndex >= linesCount)
					{
						break;
					}
				}
				else
				{
					adepts[0].LineIndex = lineIndex;
					group.Add(adepts[0]);
					lineWidth += adepts[0].BuildWidth + BTN_GAP;
					adepts.RemoveAt(0);
				}
			}



			// A candidate wider than baseWidth can never fit, so it leaves empty rows until
			// linesCount is reached; those rows are removed here.
			for (int i = 0; i < candidates.Count; i++)
			{
				if (candidates[i].Count == 0)
				{
					candidates.RemoveAt(i);
					i--;
				}
			}

			// When every candidate has been placed in large mode, an up arrow is added to the open
			// row if it fits, or else starts a new row.
			if ((adepts.Count == 0) & isLargeCandidates)
			{
				float szStopDown = Engine.Fonts.GetBaseStringSize(fontParam, UP_ARROW).X + MARGIN_COEF * margin;
				if (lineWidth + szStopDown <= baseWidth)
				{
					AddSpecialButton(UP_ARROW, margin, lineIndex, group, ref lineWidth, adepts, GetSmallButtonType());
				}
				else
				{
					lineIndex++;
					lineWidth = 0;

					candidates.Add(group);
					group = new List<Candidate>();

					AddSpecialButton(UP_ARROW, margin, lineIndex, group, ref lineWidth, adepts, GetSmallButtonType());
				}
				go = true;
			}

			if (group.Count > 0)
			{
				candidates.Add(group);
			}


			//uniforming lines width
			for (int j = 0; j < candidates.Count; j++)
			{
				lineWidth = 0f;

				List<Candidate> notForceWiids = candidates[j].Where(it => !it.ForceWidth).ToList();
				List<Candidate> forceWiids = candidates[j].Where(it => it.ForceWidth).ToList();

				float notForceWidthSum = notForceWiids.Sum(it => it.BuildWidth + BTN_GAP) - BTN_GAP;
				float forcedWidthSum = forceWiids.Sum(it => it.BuildWidth + BTN_GAP);

				if (notForceWiids.Count >= 1)
				{
					// Spare width is split evenly among the word buttons. For example, with
					// baseWidth 320, words 100 and 80 and a forced arrow 50: word sum 182, forced
					// sum 52, delta 43. The words become 143 and 123, and the arrow ends exactly
					// at 320.
					float deltaWidth = (baseWidth - forcedWidthSum - notForceWidthSum) / notForceWiids.Count;
					foreach (Candidate cand in notForceWiids)
					{
						cand.BuildWidth += deltaWidth;
					}
				}

				// A row holding only arrows stretches the arrows themselves instead.
				if (notForceWiids.Count == 0 && forceWiids.Count > 0)
				{
					float deltaWidth = (baseWidth - forcedWidthSum) / forceWiids.Count;
					foreach (Candidate cand in forceWiids)
					{
						cand.BuildWidth += deltaWidth;
					}
				}

				// Rows are 51 apart and buttons are 49 high, which leaves a 2-unit gap.
				float lineHeight = j * 51;

				foreach (Candidate cand in candidates[j])
				{
					cand.Position = basePosition + new Vector2(lineWidth, lineHeight);
					if (isLandscapeKeyboard & isSmallCandidates)
					{
						// In landscape small mode, rows move down 55 for each row fewer than two,
						// so a single row sits in the second slot.
						cand.Position.Y += (2 - candidates.Count) * 55;
					}
					else if(yMoveLines > 0)
					{
						cand.Position.Y += yMoveLines * 55;
					}
					cand.Rect = Rect.Get(cand.Position.X, cand.Position.Y, cand.BuildWidth, 49);

					lineWidth += cand.BuildWidth + BTN_GAP;
				}

				// Rect coordinates are truncated to ints, so each word's width is reset to reach
				// the next word's X minus the gap; the last word keeps its computed width.
				for (int i = 0; i < notForceWiids.Count - 1; i++)
				{
					//это надо для правильного определения нажатых кнопок + если мы заранее не растянули цандидаты
					notForceWiids[i].Rect.Width = notForceWiids[i + 1].Rect.X - notForceWiids[i].Rect.X - (int)BTN_GAP;
				}
			}
			//uniforming lines width

			if (candidates.Count == 1 && candidates[0].Count == 1 && !allowOneCandidate)
			{
				candidates = new List<List<Candidate>>();
			}

			if (go)
			{
				// Pads with nulls so screenIndex is a valid index before the page is stored.
				while (screenIndex >= generatedCandidates.Count)
				{
					generatedCandidates.Add(null);
				}

				// Only the first build of a page is cached, together with the leftover candidates
				// and row settings needed for the following page.
				if (generatedCandidates[screenIndex] == null)
				{
					generatedCandidates[screenIndex] = candidates.ToList();
					newAdepts = adepts.ToList();
					newAdeptsLinesCount = linesCount;
					newAdeptsYMoveLines = yMoveLines;
				}
			}
		}

		/// <summary>
		/// The up arrow steps back a page once past the first page; on the first page it fires the
		/// SmallButton callback instead.
		/// </summary>
		private CandidateType GetSmallButtonType()
		{
			if (screenIndex <= 0)
			{
				return CandidateType.SmallButton;
			}

			return CandidateType.ChangeScreenSmall;
		}

		/// <summary>
		/// Shows the cached next page if one exists; otherwise it builds the next page in large
		/// mode from the saved leftovers.
		/// </summary>
		private void ChangeScreenLargePressed()
		{
			if (screenIndex + 1 < generatedCandidates.Count)
			{
				screenIndex++;
				candidates = generatedCandidates[screenIndex].ToList();
				return;
			}

			if (newAdepts.Count > 0)
			{
				screenIndex++;
				FillGeneratedCandidatesByAdepts(newAdepts, newAdeptsLinesCount, false, true, allowOneCandidate: false, yMoveLines: newAdeptsYMoveLines);
			}
		}

		/// <summary>
		/// Moves one page back and shows that page's cached rows; the up arrow gets this type only
		/// when screenIndex is above zero.
		/// </summary>
		private void ChangeScreenSmallPressed()
		{
			if (screenIndex - 1 >= generatedCandidates.Count)
			{
				return;
			}

			screenIndex--;
			candidates = generatedCandidates[screenIndex].ToList();
		}

		public void Clear()
		{
			candidates = new List<List<Candidate>>();
		}

        /// <summary>
        /// The arrow width is its glyph plus MARGIN_COEF margins, or the shared forced width. While
        /// it does not fit, the last word in the row is pushed back to the front of adepts. An
        /// arrow already at the end is skipped, so adding the up arrow keeps the down arrow. Words
        /// are removed from the end and inserted at the front, which keeps their original order.
        /// </summary>
        private void AddSpecialButton(string nextCandStr, float margin, int lineIndex, List<Candidate> group, ref float lineWidth, List<Candidate> adepts, CandidateType type, bool forceWidth = false)
        {
			float trueWidth = Engine.Fonts.GetBaseStringSize(fontParam, nextCandStr).X + MARGIN_COEF * margin;

			if (forceWidth)
			{
				trueWidth = GetForcedWidth(margin);
			}

			Candidate specialCand = new Candidate(nextCandStr, trueWidth) { LineIndex = lineIndex };
			specialCand.Type = type;
			specialCand.ForceWidth = forceWidth;

			while (group.Count > 0 && lineWidth + trueWidth > baseWidth)
			{
				int specialIndexToReplace = group.Count - 1;
				if (group[specialIndexToReplace].Text == UP_ARROW || group[specialIndexToReplace].Text == DOWN_ARROW)
				{
					if (group.Count > 1)
						specialIndexToReplace = group.Count - 2;
				}

				lineWidth -= group[specialIndexToReplace].BuildWidth;

				adepts.Insert(0, group[specialIndexToReplace]);
				group.RemoveAt(specialIndexToReplace);
			}

			group.Add(specialCand);
			lineWidth += trueWidth;
		}

		private float GetForcedWidth(float margin)
		{
			// Forced arrows all share one width: the width of X plus 7.84 margins (8 × 0.98),
			// whatever their glyph.
			return Engine.Fonts.GetBaseStringSize(fontParam, "X").X + MARGIN_COEF * margin *0.98f;
		}

		public void LoadContent()
		{
			// The textures are static, so all instances share whatever was loaded last.
			txButton = Engine.Sprites.LoadTexture("qwerty-button-small_QWERTY", ref txButton);
			txPressedButton = Engine.Sprites.LoadTexture("qwerty-button-small-glow_QWERTY", ref txPressedButton);
			txDarkButton = Engine.Sprites.LoadTexture("qwerty-button-small_QWERTY_dark", ref txDarkButton);
		}

		public string TouchPressed(Vector2 touch)
		{
			// Touches are divided by Engine.Scale to match the unscaled rectangles, and the first
			// button hit wins. Arrows return their glyph as text, and a miss returns null.
			Vector2 basePos = touch / Engine.Scale;
			pressedCandidate = null;

			for (int i = 0; i < candidates.Count; i++)
			{
				foreach (Candidate cand in candidates[i].Where(cand => cand.Rect.Contains(basePos)))
				{
					pressedCandidate = cand;

					return pressedCandidate.Text;
				}
			}

			return null;
		}

		public bool TouchConfirmed(Vector2 touch)
		{
			if (pressedCandidate == null)
			{
				return false;
			}

			Vector2 basePos = touch / Engine.Scale;

			// The press is not cleared here; TouchReleased or TouchDeactivated does that.
			if (pressedCandidate.Rect.Contains(basePos))
			{
				if (pressedCandidate.Type == CandidateType.LargeButton)
				{
					makeLargeButtonPressed();
				}
				else if (pressedCandidate.Type == CandidateType.SmallButton)
				{
					makeSmallButtonPressed();
				}
				else if (pressedCandidate.Type == CandidateType.ChangeScreenLarge && makeChangeScreenLargePressed != null)
				{
					ChangeScreenLargePressed();
				}
				else if (pressedCandidate.Type == CandidateType.ChangeScreenSmall && makeChangeScreenSmallPressed != null)
				{
					ChangeScreenSmallPressed();
				}
				else
				{
					candidatePressed(pressedCandidate.Text);
				}
				// Runs after whichever action was taken, for arrows as well as words.
				Container.PressKey();
				return true;
			}

			return false;
		}

		public void TouchReleased(Vector2 touch)
		{
			TouchDeactivated();
		}

		public void TouchDeactivated()
		{
			pressedCandidate = null;
		}

		/// <summary>
		/// The FontParam is rebuilt only when the font type actually changes.
		/// </summary>
		public void SetTinyText()
		{
			if (fontParam.FontType != FontHelper.Type.TinyHelperText)
				fontParam = new FontParam(FontHelper.Type.TinyHelperText, false, false, 0f);
		}

		public void SetText()
		{
			if (fontParam.FontType != FontHelper.Type.SmallItem)
				fontParam = new FontParam(FontHelper.Type.SmallItem, false, false, 0f);
		}

		public void Draw(SpriteBatch spriteBatch, bool drawFirstCandidateYellow = false, bool drawCandidateViolet = false, int selectedVioletIndex = 0, bool drawEmptyLinesToMaxLinesCount = false)
		{
			int candCount = candidates.Count;
			DrawCandidates(spriteBatch,
				startIndex: 0,
				endIndex: candCount,
				drawFirstCandidateYellow: drawFirstCandidateYellow,
				drawCandidateViolet: drawCandidateViolet,
				selectedVioletIndex: selectedVioletIndex,
				drawEmptyLinesToMaxLinesCount: drawEmptyLinesToMaxLinesCount);
		}

		public void DrawFirstTwoLines(SpriteBatch spriteBatch)
		{
			DrawCandidates(spriteBatch, 0, Math.Min(2, candidates.Count));
		}

		public void DrawFirstLine(SpriteBatch spriteBatch)
		{
			DrawCandidates(spriteBatch, 0, Math.Min(1, candidates.Count));
		}

		public void DrawOtherLines(SpriteBatch spriteBatch, int startLine, float alpha)
		{
			if (candidates.Count <= startLine)
			{
				return;
			}
			DrawCandidates(spriteBatch, startLine, candidates.Count, alpha);
		}

		private void DrawCandidates(SpriteBatch spriteBatch, int startIndex, int endIndex, float alpha = 1f, bool drawFirstCandidateYellow = false, bool drawCandidateViolet = false, int selectedVioletIndex = 0, bool drawEmptyLinesToMaxLinesCount = false)
		{
			// Counts every drawn button across rows in order, arrows included, and
			// selectedVioletIndex and the yellow first-candidate check compare against it.
			int nonSystemCandidateCount = 0;

			for (int i = startIndex; i < endIndex; i++)
			{
				for (int j = 0; j < candidates[i].Count; j++)
				{
					Candidate cand = candidates[i][j];
					Rectangle rect = cand.Rect;

					bool pressedState = (cand == pressedCandidate);

					DrawButtonBackground(spriteBatch, rect, pressedState, alpha);

					// The text sits 20 below the centre, 7 more with the large font, 2 more when
					// pressed to follow the shifted background, and 5 less for tiny text.
					Vector2 textPos = new Vector2(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f + 20);
					if (Engine.LargeFontActive)
					{
						textPos += new Vector2(0, 7f);
					}
					if (cand == pressedCandidate)
					{
						textPos.Y += 2;
					}

					Color drawColor = Engine.GetFontColor();

					if (pressedState)
					{
						drawColor = Engine.GetInverseFontColor();
					}

					if (this.fontParam.FontType == FontHelper.Type.TinyHelperText)
					{
						textPos.Y -= 5;
					}

                    // Violet takes precedence over yellow and is never applied to the ▾ arrow.
                    if (drawCandidateViolet && selectedVioletIndex == nonSystemCandidateCount && cand.Text != "▾")
					{
						drawColor = Engine.GetTextVioletColor();
					}
					else if (drawFirstCandidateYellow && nonSystemCandidateCount == 0)
					{
						drawColor = Engine.GetYellowColor();
					}
					nonSystemCandidateCount++;

					Engine.Fonts.DrawStringCenter(spriteBatch, this.fontParam, cand.Text, textPos, alpha, 0f, drawColor);
				}
			}

			// When fewer rows than linesCount were drawn, one empty bar is drawn directly under
			// the first row, spanning its first to last button.
			if (drawEmptyLinesToMaxLinesCount && endIndex < linesCount)
			{
				if (candidates.Count > 0 && candidates[0].Count > 0)
				{
					Rectangle rect = candidates[0][0].Rect;

					Rectangle rect1 = candidates[0][candidates[0].Count - 1].Rect;

					var width = rect1.X + rect1.Width - rect.X;
					Rectangle fullCLine = new Rectangle(
						rect.X,
						rect.Y + rect.Height + 2,
						width,
						rect.Height);

					GenericKeyboard.DrawButtonByRectangleWidth(spriteBatch, ref txButton, fullCLine, alpha, SOURCE_BTN_WIDTH);
				}
			}
		}

		void DrawButtonBackground(SpriteBatch spriteBatch, Rectangle rect, bool pressedState, float alpha)
		{
			if (!pressedState)
			{
				if (isDarkColor)
				{
					GenericKeyboard.DrawButtonByRectangleWidth(spriteBatch, ref txDarkButton, rect, alpha, SOURCE_BTN_WIDTH);
				}
				else
				{
					GenericKeyboard.DrawButtonByRectangleWidth(spriteBatch, ref txButton, rect, alpha, SOURCE_BTN_WIDTH);
				}
			}
			else
			{
				// A pressed button uses the glow texture shifted 2 down; the dark texture is used
				// only for unpressed buttons.
				rect.Y += 2;
				GenericKeyboard.DrawButtonByRectangleWidth(spriteBatch, ref txPressedButton, rect, alpha, SOURCE_BTN_WIDTH);
			}
		}
	}
}
