/*
 * Abstract base for the on-screen keyboards. Subclasses implement the layout, input and drawing
 * hooks, and the virtual defaults return nothing useful (0 or ""). The shared static helpers work
 * in a pipeline. UpdateQwertyButtonPositions fills three parallel rectangle arrays (visible, touch
 * and pressed) from a list of key rows, and FixKeyboardForExtraLayouts rewrites row 1 for AZERTY.
 * DrawQwertyButtons then reads those arrays and draws each key as a stretched button plus a
 * centred label. The bottom-row textures are static fields, so every keyboard instance shares one
 * set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.Content;
using RalreNor.Helpers;
using System.Collections.Generic;
using RalreNor.Helpers.FontHelpers;

namespace RalreNor.Screens.Components.Keyboards
{
	public abstract class GenericKeyboard 
	{
		public enum LayoutType { ABC, Numbers, Alternative, JapanHiragana, JapanKatakana };
		//http://www.lexilogos.com/clavier/azerty_qwerty_qwertz.htm

		public LayoutType SelectedLayout;

		/// <summary>
		/// Starts true. While it is set, DrawBottomThreeButtons draws the third bottom key (aA)
		/// with the pressed texture and the inverted label colour.
		/// </summary>
		public bool ShiftActive = true;

		public abstract void DeselectButtons();

		public abstract void ResetLayout();

		public abstract void RemoveLastCharButtonPressed();

		public abstract void Initialize();

		public abstract void LoadContent();

		public abstract void Draw (SpriteBatch spriteBatch, int keyPos);

		public virtual void Update(GameTime gameTime) { }

		public virtual void SetKeyboardLayout(LayoutType layoutType) 
		{
			SelectedLayout = layoutType;
		}

		public virtual void LoadKeyboardLayout() { }

		public virtual int GetLastActiveLettersCount()
		{
			return 0;
		}

		public virtual string GetGroupKeyIDLabel(int keyID)
		{
			return "";
		}

		/// <summary>
		/// Only forwards to the subclass's RemoveLastCharButtonPressed and changes no field here,
		/// ShiftActive included.
		/// </summary>
		public void SetShiftSettings()
		{
			RemoveLastCharButtonPressed();
		}

		public virtual void ReleasedKey() { }

		public virtual void PressedOutsideKeyboard() { }

		#region Shared
		/// <summary>
		/// Shared by all instances. LoadContentBottomButtons fills these seven fields and
		/// DrawBottomThreeButtons draws with them.
		/// </summary>
		static Texture2D txButton;
		static Texture2D txPressedButton;
		static Texture2D txDarkButton;
		static Texture2D txSpace;
		static Texture2D txSpacePressed;
		static Texture2D txShift;
		static Texture2D txShiftPressed;

		protected void LoadContentBottomButtons()
		{
			txButton = Engine.Sprites.LoadTexture("dialer-button", ref txButton, false, false);
			txPressedButton = Engine.Sprites.LoadTexture("dialer-pressed", ref txPressedButton, false, false);
			txDarkButton = Engine.Sprites.LoadTexture("dialer-dark", ref txDarkButton, false, false);
			txSpace = Engine.Sprites.LoadTexture("key_space", ref txSpace, false, false);
			txSpacePressed = Engine.Sprites.LoadTexture("key_space_pressed", ref txSpacePressed, false, false);
			txShift = Engine.Sprites.LoadTexture("shift", ref txShift, false, false);
			txShiftPressed = Engine.Sprites.LoadTexture("shift_pressed", ref txShiftPressed, false, false);
		}

		/// <summary>
		/// All three arrays must be at least layoutScreen.Count by the longest row length, or
		/// indexing throws. Example: btnWidth 40, btnHeight 50, yStart 100. Each column steps 42
		/// and each row steps 52, so row 1 column 3 gets x = 2 + 126 + 21 = 149 and y = 152.
		/// </summary>
		public static void UpdateQwertyButtonPositions(int yStart, int btnHeight, int width, float btnWidth, 
			List<string[]> layoutScreen, Rectangle[,] btnRectangles, Rectangle[,] touchRectangles, Rectangle[,] pressedRectangles)
		{
			var extraWidth = btnWidth + 2f;
			for (int r = 0; r < layoutScreen.Count; r++)
			{
				for (int c = 0; c < layoutScreen[r].Length; c++)
				{
					int x = 2 + (int)(c * (btnWidth + 2f));
					int y = yStart + r * (btnHeight + 2);
					// Row 1 is indented by half a key step, (int)(42 * 0.5) = 21 in the example.
					// Its first key is widened by the same amount instead, so no gap opens on the
					// left.
					if (r == 1 && c != 0)
						x += (int)(extraWidth * 0.5f);

					float sizeX = btnWidth;
					if (r == 1 && c == 0)
						sizeX += (int)(extraWidth * 0.5f);

					// The last key of rows 0 and 3, and the second-to-last key of row 1, run to
					// the right edge (width - x). Their rounding leftovers are absorbed there.
					if (r == 0 && c == layoutScreen[r].Length - 1)
						sizeX = width - x;

					if (r == 1 && c == layoutScreen[r].Length - 2)
						sizeX = width - x;

					if (r == 3 && c == layoutScreen[r].Length - 1)
						sizeX = width - x;

					btnRectangles[r, c] = new Rectangle(x, y, (int)sizeX, btnHeight);
					// The touch area is 2 px larger in both directions so it covers the gap to the
					// next key. The pressed rectangle is the same size shifted 2 px down.
					touchRectangles[r, c] = new Rectangle(x, y, (int)sizeX + 2, btnHeight + 2);
					pressedRectangles[r, c] = new Rectangle(x, y + 2, (int)sizeX, btnHeight);
				}
			}
		}

		/// <summary>
		/// For AZERTY, row 1 drops the half-key indent. Each row-1 rectangle is rebuilt from row
		/// 0's rectangle at the same column, combined via Plus with an offset of one row step
		/// (btnHeight + 2) in Y. Row 1 must be no longer than the arrays' second dimension.
		/// </summary>
		public static void FixKeyboardForExtraLayouts(int btnHeight, List<string[]> layoutScreen, 
			Rectangle[,] btnRectangles, Rectangle[,] touchRectangles, Rectangle[,] pressedRectangles)
		{
			if (Engine.SelectedLayout == Engine.LayoutKeyboardType.AZerty)
			{
				var zertyOffset = new Rectangle(0, btnHeight + 2, 0, 0);
				for (int i = 0; i < layoutScreen[1].Length; i++)
				{
					btnRectangles[1, i] = btnRectangles[0, i].Plus(zertyOffset);
					touchRectangles[1, i] = touchRectangles[0, i].Plus(zertyOffset);
					pressedRectangles[1, i] = pressedRectangles[0, i].Plus(zertyOffset);
				}
			}
		}

		public static void DrawQwertyButtons(SpriteBatch spriteBatch, float alpha, 
			ref Texture2D txSmallPressedButton, ref Texture2D txSmallButton, int[,] btnWidths,
			List<string[]> layoutScreen, Rectangle[,] btnRectangles, Rectangle[,] pressedRectangles,
			Point? pressedPoint, bool drawLastTwoButtons = true)
		{
			for (int r = 0; r < layoutScreen.Count; r++)
			{
				// Capping at the arrays' column count keeps a row longer than the rectangle arrays
				// from indexing past them.
				for (int c = 0; c < Math.Min(layoutScreen[r].Length, btnRectangles.GetLength(1)); c++)
				{
					if (!drawLastTwoButtons && (r == 2) &&
						(c == layoutScreen[r].Length - 2 ||
						 c == layoutScreen[r].Length - 1))
						continue;

					// Outside AZERTY the last key of row 1 is never drawn. Its rectangle is not
					// stretched in UpdateQwertyButtonPositions.
					if (r == 1 && c == layoutScreen[r].Length - 1 && Engine.SelectedLayout != Engine.LayoutKeyboardType.AZerty)
						continue;

					var buttonWidth = btnWidths[r, c] + 2;
					var textIncrement = new Vector2(-2f, -1f);
					// Outside AZERTY, the label of row 1's widened first key moves right and the
					// label of its second-to-last key moves left. The shift is 0.18 of the key
					// width with the last two keys shown, else 0.25. Example: btnWidths[1,0] = 61
					// gives 63 * 0.18 = 11, so X = -2 + 11 = 9.
					if (Engine.SelectedLayout != Engine.LayoutKeyboardType.AZerty)
					{
						float textMove = 0.25f;
						if (drawLastTwoButtons)
							textMove = 0.18f;
						//Move Left Row str
						if (r == 1 && c == 0)
							textIncrement.X += (int)(buttonWidth * textMove);
						//Move Right Row str (Z, M, )
						if (r == 1 && c == layoutScreen[r].Length - 2)
							textIncrement.X -= (int)(buttonWidth * textMove);
					}
						


					// Here the Point holds the row in X and the column in Y. DrawSmallButtons uses
					// the reverse order.
					if (pressedPoint.HasValue && 
						pressedPoint == new Point(r, c))
					{
						DrawButtonByRectangleWidth(spriteBatch, ref txSmallPressedButton, pressedRectangles[r, c], alpha, 51);
						DrawABCOverlay(spriteBatch, layoutScreen[r][c], pressedRectangles[r, c], 0, true, 0, textIncrement, alpha: alpha);
					}
					else
					{
						DrawButtonByRectangleWidth(spriteBatch, ref txSmallButton, btnRectangles[r, c], alpha, 51);
						DrawABCOverlay(spriteBatch, layoutScreen[r][c], btnRectangles[r, c], 0, false, 0, textIncrement, alpha: alpha);
					}
				}
			}
		}

		protected void DrawSmallButtons(SpriteBatch spriteBatch, int keyPos,
			int smallW, int smallH, List<string[]> layoutScr, bool oneUse, float alpha, float xMoveCoef,
			ref Texture2D txSmallButton, ref Texture2D txSmallDarkButton, ref Texture2D txSmallPressedButton, 
			int? pressedTouchID, Point? lastPressedKeyIndex, Vector2 startPos, Vector2 textIncrement)
		{
			for (int r = 0; r < layoutScr.Count; r++)
			{
				for (int c = 0; c < layoutScr[r].Length; c++)
				{
					// The pressed cell (lastPressedKeyIndex, with X as column and Y as row) is
					// skipped here only when a touch ID is also present. The later block then
					// draws it.
					if (pressedTouchID == null ||
						lastPressedKeyIndex == null ||
					    lastPressedKeyIndex.Value != new Point(c, r))
					{
						Vector2 p = new Vector2(c * smallW, r * smallH);

						if (!oneUse)
							Engine.Sprites.Draw(spriteBatch, ref txSmallButton, startPos+p, alpha: alpha, xMoveCoef: xMoveCoef);
						else
							Engine.Sprites.Draw(spriteBatch, ref txSmallDarkButton, startPos+p, alpha: alpha, xMoveCoef: xMoveCoef);
						

						Rectangle textRect = Rect.Get(p.X + 1, p.Y + smallH - 2, smallW - 2 - 4, 61);
						DrawABCOverlay(spriteBatch, layoutScr[r][c], textRect, keyPos, false, 0, textIncrement, alpha: alpha, xMoveCoef: xMoveCoef);
					}
				}
			}
				
			// The pressed key is drawn last, 2 px lower, with the pressed texture and inverted
			// label colour, so it appears on top of its neighbours.
			if (pressedTouchID != null && lastPressedKeyIndex != null)
			{
				Vector2 p = new Vector2(lastPressedKeyIndex.Value.X * smallW, lastPressedKeyIndex.Value.Y * smallH + 2);
				Engine.Sprites.Draw(spriteBatch, ref txSmallPressedButton, startPos+p, alpha: alpha, xMoveCoef: xMoveCoef);
				Rectangle textRect = Rect.Get(p.X + 1, p.Y + smallH - 2, smallW - 2 - 4, 61);
				DrawABCOverlay(spriteBatch, layoutScr[lastPressedKeyIndex.Value.Y][lastPressedKeyIndex.Value.X], textRect, keyPos, true, 0, textIncrement, alpha: alpha, xMoveCoef: xMoveCoef);
			}
		}

		public static void DrawABCOverlay(SpriteBatch spriteBatch, string label, Rectangle sourceRect, int keyPos, bool pressedState, int yIncrement, Vector2 textIncrement, float alpha = 1f, float xMoveCoef = 0f)
		{
			if (Engine.LargeFontActive)
				yIncrement += 8;
			// Example: rect (10, 100, 40, 50), keyPos 0, yIncrement 0, textIncrement (-2, -1),
			// normal font. This gives (10 + 20 + 2 - 2, 100 + 25 + 22 - 1) = (30, 146). A large
			// font adds 8 to Y.
			Vector2 position = new Vector2(sourceRect.X + (sourceRect.Width / 2f) +2, sourceRect.Y + (sourceRect.Height / 2f) + keyPos + 22 + yIncrement); 
			position += textIncrement;
			Color fontColor = Engine.GetFontColor();
			if (pressedState)
				fontColor = Engine.GetInverseFontColor();
			Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem), label, position, alpha, xMoveCoef, fontColor);
		}

		public static void DrawButtonByRectangleWidth(SpriteBatch spriteBatch, ref Texture2D tx, Rectangle rect, float alpha, int sourceButtonWidth = 51)
		{
			// This is a horizontal three-slice. A 10-px left cap comes from source x 0 and a 10-px
			// right cap from source x sourceButtonWidth - 10. Then a 6-px middle strip is
			// stretched across the gap. rect.Width should be at least 20 so the caps do not
			// overlap.
			var stretchBtnWidth = 10; //There is 5px trasparent in source image and 5px button start
			var dstB = Engine.Sprites.Draw(spriteBatch, ref tx, new Rectangle(rect.X, rect.Y, stretchBtnWidth, rect.Height),
										  new Rectangle(0, 0, stretchBtnWidth, rect.Height),
										  alpha: alpha);
			var dstE = Engine.Sprites.Draw(spriteBatch, ref tx, new Rectangle(rect.X + rect.Width - stretchBtnWidth, rect.Y, stretchBtnWidth, rect.Height),
										  new Rectangle(sourceButtonWidth - stretchBtnWidth, 0, stretchBtnWidth, rect.Height),
										  alpha: alpha);
			// Runs before the raw spriteBatch.Draw below, which uses tx directly instead of going
			// through Engine.Sprites.
			Engine.Sprites.LoadCachedTexture(ref tx);
			// The middle span is measured between the rectangles Engine.Sprites.Draw returned, so
			// it meets the caps where they were actually placed. Its source strip is given
			// multiplied by Engine.Scale, unlike the caps' source rectangles.
			var stretchRect = new Rectangle(dstB.X + dstB.Width, dstB.Y, dstE.X - dstB.X - dstB.Width, dstB.Height);
			var sourceStretchRect = new Rectangle((int)(stretchBtnWidth * Engine.Scale), 0, (int)(6 * Engine.Scale), stretchRect.Height);
			spriteBatch.Draw(tx, stretchRect, sourceStretchRect, Color.White * alpha);
		}

		public static void DrawButtonByRectangleHeight(SpriteBatch spriteBatch, ref Texture2D tx, Rectangle rect, float alpha, int sourceButtonHeight = 61)
		{
			// This is the vertical counterpart of DrawButtonByRectangleWidth. It uses 8-px top and
			// bottom caps, with the bottom cap taken from sourceButtonHeight - 8 and a 6-px middle
			// strip stretched between them.
			var stretchBtnHeight = 8;
			var dstB = Engine.Sprites.Draw(spriteBatch, ref tx, new Rectangle(rect.X, rect.Y, rect.Width, stretchBtnHeight),
										  new Rectangle(0, 0, rect.Width, stretchBtnHeight),
										  alpha: alpha);
			var dstE = Engine.Sprites.Draw(spriteBatch, ref tx, new Rectangle(rect.X, rect.Y + rect.Height - stretchBtnHeight, rect.Width, stretchBtnHeight),
										  new Rectangle(0, sourceButtonHeight - stretchBtnHeight, rect.Width, stretchBtnHeight),
										  alpha: alpha);
			Engine.Sprites.LoadCachedTexture(ref tx);
			var stretchRect = new Rectangle(dstB.X, dstB.Y + dstB.Height, dstB.Width, dstE.Y - dstB.Y - dstB.Height);
			var sourceStretchRect = new Rectangle(0, (int)(stretchBtnHeight * Engine.Scale), stretchRect.Width, (int)(6 * Engine.Scale));
			spriteBatch.Draw(tx, stretchRect, sourceStretchRect, Color.White * alpha);
		}

		protected void DrawBottomThreeButtons(SpriteBatch spriteBatch, int keyPos, int w, int h, 
			Vector2 centerIncr, int? funcButtonIndex,
			Vector2 startPos, string nextLabel)
		{
			// Draw bottom three buttons
			for (int r = 0; r < 3; r++)
			{
				// The fourth row (y = 3h) holds three cells. Index 0 is a dark key labelled
				// nextLabel, 1 is the space key, and 2 is the aA shift key. The cell in
				// funcButtonIndex is skipped here.
				if (funcButtonIndex == null || funcButtonIndex.Value != r)
				{
					Vector2 p = new Vector2(r * w, 3 * h);
					if (r == 0 || r == 2)
					{
						if (ShiftActive && r == 2)
							Engine.Sprites.Draw(spriteBatch, ref txPressedButton, startPos + p);
						else
							Engine.Sprites.Draw(spriteBatch, ref txDarkButton, startPos + p);
					}
					else
					{
						Engine.Sprites.Draw(spriteBatch, ref txButton, startPos + p);
					}

					if (r == 1)
					{
						Engine.Sprites.DrawCenter(spriteBatch, ref txSpace, startPos + p + centerIncr + new Vector2(0, 10), Vector2.One);
					}
					else if (r == 2)
					{
						Rectangle textRect = Rect.Get(p.X, p.Y + h, 104, 61);
						DrawABCOverlay(spriteBatch, "aA", textRect, keyPos, ShiftActive, 0, Vector2.Zero);
					}
					else
					{
						Rectangle textRect = Rect.Get(p.X, p.Y + h, 104, 61);
						DrawABCOverlay(spriteBatch, nextLabel, textRect, keyPos, false, 0, Vector2.Zero);
					}
				}
			}

			if (funcButtonIndex != null)
			{
				// The active function key is redrawn 2 px lower with the pressed texture, with a
				// pressed space icon or an inverted label.
				Vector2 p = new Vector2(funcButtonIndex.Value * w, 3 * h + 2);
				Engine.Sprites.Draw(spriteBatch, ref txPressedButton, startPos + p);

				if (funcButtonIndex == 1)
				{
					Engine.Sprites.DrawCenter(spriteBatch, ref txSpacePressed, startPos + p + centerIncr + new Vector2(0, 10), Vector2.One);
				}
				else if (funcButtonIndex == 2)
				{
					Rectangle textRect = Rect.Get(p.X, p.Y + h, 104, 61);
					DrawABCOverlay(spriteBatch, "aA", textRect, keyPos, true, 0, Vector2.Zero);
				}
				else
				{
					Rectangle textRect = Rect.Get(p.X, p.Y + h, 104, 61);
					DrawABCOverlay(spriteBatch, nextLabel, textRect, keyPos, true, 0, Vector2.Zero);
				}
			}
		}
		#endregion

		public virtual string GetLastLetterLabel(int keyID)
		{
			return "";
		}
	}
}
