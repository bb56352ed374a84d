/*
 * Lays out, draws and handles touches for a landscape on-screen keyboard that types into
 * Container.SelectedBig. A grid of character keys comes from the selected layout's small or big
 * screen, chosen by ShiftActive. Space, shift, layout switch, backspace, dot and comma (plus an
 * extra character key on Russian Cyrillic) are separate rectangles placed relative to that grid.
 * In Japanese hiragana mode the typed keys are also kept as a pending composition in
 * abcLetters/convertedLetters, retyped after every key, and shown with a candidate strip that
 * animates between a one-line and a large view. Initialize must run before LoadContent, touches
 * and Draw, and LoadKeyboardLayout must follow every change to ShiftActive or the selected layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RalreNor.Screens.Components.Keyboards;
using RalreNor.Screens.Components.Keyboards.Japan;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers;

namespace RalreNor.Screens.Components
{
	public class LandscapeKeyboard
	{
		/// <summary>
		/// Starts true, so the first letter typed is taken from the big screen; ReleaseChar turns
		/// it off after each character and back on at a sentence end.
		/// </summary>
		public bool ShiftActive = true;
		static Texture2D txSmallButton;
		static Texture2D txSmallPressedButton;
		static Texture2D txSmallDarkButton;
		
		SlidingLayoutHelper layoutHelper = new SlidingLayoutHelper ();
		
		/// <summary>
		/// Rows of key labels for the current screen; the rectangle arrays below are indexed [row,
		/// column] to match it.
		/// </summary>
		List<string[]> layoutScreen;
		string nextLabel = "";
		/// <summary>
		/// touchRectangles are hit-tested, btnRectangles drawn, and pressedRectangles used for the
		/// key in pressedPoint.
		/// </summary>
		Rectangle[,] btnRectangles, touchRectangles, pressedRectangles;
		/// <summary>
		/// Row and column of the grid key under the current touch, or null when a special key or
		/// nothing is pressed.
		/// </summary>
		Point? pressedPoint;
		
		static Texture2D txSpace;
		static Texture2D txSpacePressed;
		
		static Texture2D txShift;
		static Texture2D txShiftPressed;
		
		static Texture2D txBackspace;

		Rectangle spaceRectangle;
		Rectangle shiftRectangle;
		Rectangle layoutRectangle;
		Rectangle backRectangle;
		Rectangle dotRectangle;
		Rectangle commaRectangle;
		Rectangle specCharRectangle;
		
		bool spacePressed;
		bool shiftPressed;
		bool layoutPressed;
		bool backPressed;
		bool dotPressed;
		bool commaPressed;
		bool specCharPressed;
		
		Layout layout;

		int btnWidth;
		/// <summary>
		/// Per-key widths for the grid; SetButtonRectangles fills every entry with the same
		/// btnWidth.
		/// </summary>
		int [,] btnWidths;
		
		Rectangle touchDotRectangle;
		Rectangle touchLayoutRectangle;
		Rectangle touchShiftRectangle;
		Rectangle touchSpaceRectangle;
		Rectangle touchCommaRectangle;
		Rectangle touchBackRectangle;
        Rectangle touchSpecCharRectangle;
		
		WordCandidates wordCandidates = new WordCandidates();
		WordCandidates largeCandidates = new WordCandidates();
		
		/// <summary>
		/// Set to 5 in Initialize_JP.
		/// </summary>
		int largeLinesCount;

		#region CandidatesScrolling
		const float ANIM_TIME = 280f;
		/// <summary>
		/// bigCoef and animCoef are recomputed each frame in Update_JP from the candidate animator.
		/// </summary>
		float bigCoef = 0f;
		Rectangle bgRect;
		float animCoef;

		int maxSmallCandidatesCount;
		#endregion
		
		bool isChinese;

		/// <summary>
		/// NextButtonWillConfirm is entered after space has swapped in a conversion candidate; the
		/// next character key or backspace leaves it.
		/// </summary>
		enum ConversionType { Normal, NextButtonWillConfirm };
		ConversionType conversionType = ConversionType.Normal;

		bool candidateWasPressed = false;
		int linesCount;
		string firstHiraganaWord;
		
		EmojiHelper emojiHelper = new EmojiHelper ();
		List<string> abcLetters = new List<string> ();
		/// <summary>
		/// abcLetters holds the keys of the pending Japanese composition; convertedLetters is what
		/// is currently typed into the input for it, and its count is how many trailing characters
		/// get removed before retyping.
		/// </summary>
		List<string> convertedLetters = new List<string> ();
		
		/// <summary>
		/// Set when a Japanese touch lands above the candidate area; ClickedEvent_JP consumes and
		/// clears it.
		/// </summary>
		bool clickedOnTop;
		Rectangle candidatesHideRect;
		int candBaseWidth;
		Vector2 candBasePosition;

		Animator animCandidate = new Animator (ANIM_TIME);
		float smallCoef = 1;
		bool isCandidatePressed;

		const int WAIT_TIME_CANDIDATE = 600;
		/// <summary>
		/// Index of the next conversion candidate to apply; it is incremented after each one, so
		/// index minus one is the candidate currently shown.
		/// </summary>
		int chineseSelectedIndex = 0;
		List<string> chineseCandidates;

		/// <summary>
		/// lastCharWasSymbol makes the next character key confirm the composition first;
		/// specialCharPressed marks the symbol key for one PressedCharButton_JP call.
		/// </summary>
		bool lastCharWasSymbol = false;
		bool specialCharPressed = false;

		bool isSymbolsKeyboard = false;
		SymbolsHelper symbolsHelper = new SymbolsHelper();
		#region Loading
		
		public void Initialize ()
		{
			// LoadKeyboardLayout has to run before SetButtonRectangles because IsJapan, used
			// there, reads layout.
			layoutHelper.InitializeLayoutCollection (Engine.TextKeyboardType.LandscapeQwerty, false);
			
			LoadKeyboardLayout ();
			
			// An empty layout gets no rectangles; Draw checks the same count and returns early.
			if (layoutScreen.Count != 0)
				SetButtonRectangles ();
		}
		
		/// <summary>
		/// Selects the first layout whose Type matches; with no match the selection stays
		/// unchanged. It does not reload, so layout, layoutScreen and nextLabel keep their old
		/// values until LoadKeyboardLayout runs. In hiragana mode the pending composition is
		/// confirmed and the candidates are hidden first.
		/// </summary>
		public void SetKeyboardLayout (GenericKeyboard.LayoutType layoutType)
		{
			if (IsJapan ()) SetKeyboardLayout_JP ();
			
			for (int i = 0; i < layoutHelper.LayoutCollection.Count; i++) {
				if (layoutHelper.LayoutCollection [i].Type == layoutType) {
					layoutHelper.SelectedLayout = i;
					return;
				}
			}
		}
		
		public GenericKeyboard.LayoutType GetKeyboardLayout ()
		{
			return layout.Type;
		}
		
		/// <summary>
		/// Builds every key rectangle from the base height and the row length of the first row. For
		/// example, if Engine.GetBaseHeight returned 480 and row 0 had 10 keys, baseHeight is 402
		/// and btnWidth is (404 / 10) - 2 = 38 in integer arithmetic.
		/// </summary>
		void SetButtonRectangles ()
		{
			btnRectangles = new Rectangle [this.layoutScreen.Count, layoutScreen [0].Length];
			touchRectangles = new Rectangle [this.layoutScreen.Count, layoutScreen [0].Length];
			pressedRectangles = new Rectangle [this.layoutScreen.Count, layoutScreen [0].Length];
			btnWidths = new int [this.layoutScreen.Count, layoutScreen [0].Length];
			
			int baseHeight = Engine.GetBaseHeight() - 2 - 76;
			int btnHeight = Con.LANDSCAPEKEY_HEIGHT;
			
			btnWidth = (baseHeight + 2) / layoutScreen [0].Length - 2;
			
			int btnX = btnHeight;

			// With btnX = 50, endX is 320 - 208 + 1 = 113; startY ends up equal to endX, because
			// the -4 and +4 cancel.
			int endX = 320 - 4 * (btnX + 2) + 1;
			int startY = endX - 4;

			startY += 4;
			
			GenericKeyboard.UpdateQwertyButtonPositions (startY, btnX, baseHeight, btnWidth, layoutScreen, btnRectangles, touchRectangles, pressedRectangles);
			
			for (int i = 0; i < btnWidths.GetLength (0); i++)
				for (int j = 0; j < btnWidths.GetLength (1); j++)
					btnWidths [i, j] = btnWidth;

			// Moves a rectangle taken from row 1 down by two key rows, placing the special keys on
			// the bottom row under the character grid.
			Rectangle offset = new Rectangle (0, 2 * (btnX + 2), 0, 0);
			
			layoutRectangle = Helpers.Rect.Plus (btnRectangles [1, 0], offset);
			shiftRectangle = Helpers.Rect.Plus (btnRectangles [1, layoutScreen [1].Length - 2], offset);
			
			// Space starts under column 2 and spans five key widths plus four 2-pixel gaps;
			// Russian Cyrillic makes it one key and one gap wider.
			spaceRectangle = new Rectangle (btnRectangles [1, 2].X, shiftRectangle.Y, 
			                                5 * btnWidth + 8, layoutRectangle.Height);
			
			if (Engine.SelectedLayout == Engine.LayoutKeyboardType.RussianCyrilic) {
				spaceRectangle = Helpers.Rect.Plus(spaceRectangle, new Rectangle(0, 0, btnWidth + 2, 0));
			}

			// Backspace starts at the second-to-last key of row 0 and stretches to the right edge
			// at baseHeight.
			int backX = btnRectangles [0, layoutScreen [0].Length - 2].X;
			backRectangle = new Rectangle (backX, endX + 2 * (btnX + 2), 
			                               baseHeight - backX, layoutRectangle.Height);

			dotRectangle = Helpers.Rect.Plus(btnRectangles[1, 7], offset);
			commaRectangle = Helpers.Rect.Plus(btnRectangles[1, 1], offset);

			// Touch areas are derived from the drawn rectangles through Rect.Plus with this
			// offset. They are computed before FixKeyboardForExtraLayouts, so only the Russian dot
			// and extra key are recalculated afterwards.
			Rectangle touchOffset = new Rectangle (0, 0, 2, 2);

			touchDotRectangle = Helpers.Rect.Plus (dotRectangle, touchOffset);
			touchLayoutRectangle = Helpers.Rect.Plus (layoutRectangle, touchOffset);
			touchShiftRectangle = Helpers.Rect.Plus (shiftRectangle, touchOffset);
			touchSpaceRectangle = Helpers.Rect.Plus (spaceRectangle, touchOffset);
			touchCommaRectangle = Helpers.Rect.Plus (commaRectangle, touchOffset);
			touchBackRectangle = Helpers.Rect.Plus (backRectangle, touchOffset);
			
			GenericKeyboard.FixKeyboardForExtraLayouts (btnX, layoutScreen, btnRectangles, touchRectangles, pressedRectangles);

			// On Russian Cyrillic the dot moves to column 8 and the extra key uses column 9.
			// specCharRectangle is only set here, which is why touch and draw code also check the
			// layout before using it.
			if (Engine.SelectedLayout == Engine.LayoutKeyboardType.RussianCyrilic) {
				dotRectangle = Helpers.Rect.Plus(btnRectangles[1, 8], offset);
                specCharRectangle = Helpers.Rect.Plus(btnRectangles[1, 9], offset);
                
                touchDotRectangle = Helpers.Rect.Plus (dotRectangle, touchOffset);
                touchSpecCharRectangle = Helpers.Rect.Plus (specCharRectangle, touchOffset);
			}

			#region Candidates
			// The candidate strip is as wide as the first row, from the left of its first key to
			// the right of its last. It sits one key height plus 8 pixels above that row.
			Rectangle lastRect = btnRectangles [0, btnRectangles.GetLength (1) - 1];
			int wordWidth = lastRect.Left + lastRect.Width - btnRectangles [0, 0].Left;
			
			if (IsJapan ()) {
				Initialize_JP (wordWidth, lastRect.Y - 6 - 2 - btnHeight);
			}
			#endregion
		}
		
		/// <summary>
		/// Picks the layout at SelectedLayout and uses its big screen and big next-label when
		/// ShiftActive is set, otherwise the small ones.
		/// </summary>
		public void LoadKeyboardLayout ()
		{
			layout = layoutHelper.LayoutCollection [layoutHelper.SelectedLayout];
			
			layoutScreen = layout.SmallScreen;
			
			nextLabel = layout.NextSmallLabel;
			
			if (ShiftActive) {
				layoutScreen = layout.BigScreen;
				nextLabel = layout.NextBigLabel;
			}
		}
		
		public void LoadContent ()
		{
			txSmallButton = Engine.Sprites.LoadTexture ("qwerty-button-small_QWERTY", ref txSmallButton);
			txSmallPressedButton = Engine.Sprites.LoadTexture ("qwerty-button-small-glow_QWERTY", ref txSmallPressedButton);
			txSmallDarkButton = Engine.Sprites.LoadTexture ("qwerty-button-small_QWERTY_dark", ref txSmallDarkButton);
			txSpace = Engine.Sprites.LoadTexture ("key_space", ref txSpace);
			txSpacePressed = Engine.Sprites.LoadTexture ("key_space_pressed", ref txSpacePressed);
			
			txShift = Engine.Sprites.LoadTexture ("shift", ref txShift);
			txShiftPressed = Engine.Sprites.LoadTexture ("shift_pressed", ref txShiftPressed);

			txBackspace = Engine.Sprites.LoadTexture ("Piktogram_back", ref txBackspace, Engine.ThemeType.Dark);
			
			if (IsJapan ())
				LoadContent_JP ();			
		}
		#endregion
		
		/// <summary>
		/// Touch coordinates are divided by Engine.Scale before hit-testing. In hiragana mode the
		/// candidate handling may consume the touch first. A grid key returns immediately;
		/// otherwise the dot/comma/extra-key check and the shift/space/layout/back chain are tested
		/// independently.
		/// </summary>
		public void TouchPressed (Vector2 touch)
		{
			if (IsJapan ()) {
				if (TouchPressed_JP (touch))
					return;
			}
			
			Vector2 newPos = touch / Engine.Scale;
			
			for (int i = 0; i < layoutScreen.Count; i++)
				for (int j = 0; j < layoutScreen [i].Length; j++) {
					// The last two cells of row 2 and the last cell of row 1 are skipped in the
					// grid scan, except that AZerty keeps row 1's last cell. On Russian Cyrillic
					// that last row-1 label is reached through the extra character key instead.
					if (i == 2)
						if (j >= layoutScreen [i].Length - 2)
							continue;
					if (i == 1)
						if (j >= layoutScreen [i].Length - 1)
							if (Engine.SelectedLayout != Engine.LayoutKeyboardType.AZerty)
								continue;
					
					if (touchRectangles [i, j].Contains (newPos)) {
						
						string pressedChar = layoutScreen [i] [j];

						// In hiragana mode, row 2 column 0 acts as the symbol key. It types a
						// full-width question mark instead of its label, and its post-edit skips
						// prediction so the symbol candidates stay visible.
						if (IsJapan () && i == 2 && j == 0) {
							PressedSpecialCharButton_JP ();
							pressedChar = "？";
						} 

						// Hiragana order matters. PressedCharButton_JP removes the pending
						// composition from the input, PressedSmallButton types the key, and the
						// post-edit removes that character again and retypes the whole
						// composition. For example, with "ka" pending, pressing "i" leaves the
						// input ending in "kai".
						pressedPoint = new Point (i, j);
						
						if (IsJapan ()) {
							PressedCharButton_JP (pressedChar);
						}

						PressedSmallButton (pressedChar);
						
						if (IsJapan ())
							PressedCharButton_JP_PostEdit (pressedChar, !(i == 2 && j == 0)); 

						return;
					} else
						pressedPoint = null;
				}
			
			if (touchDotRectangle.Contains (newPos)) {
				PressedSmallButton (GetDotChar ());
				dotPressed = true;
			} else if (touchCommaRectangle.Contains (newPos)) {
				PressedSmallButton (GetCommaChar ());
				commaPressed = true;
			} else if (touchSpecCharRectangle.Contains(newPos) && Engine.SelectedLayout == Engine.LayoutKeyboardType.RussianCyrilic) {
                string pressedChar = layoutScreen[1][layoutScreen[1].Length - 1];
                PressedSmallButton(pressedChar);
                specCharPressed = true;
            }

			// On hiragana the shift position works as enter and confirms the composition;
			// elsewhere it toggles case.
			if (touchShiftRectangle.Contains (newPos)) {

				if (IsJapan ())
					EnterButtonPressed_JP ();
				else {
					ShiftActive = !ShiftActive;
					LoadKeyboardLayout ();
				}
				
				shiftPressed = true;
				
				Container.PressKey ();
			} else if (touchSpaceRectangle.Contains (newPos)) {
				if (IsJapan ())
					SpaceHenkanPressed_JP ();
				else
					Container.SelectedBig.Input_AddChar (" ");

				// A space that ends a sentence turns shift on for the next letter.
				if (Container.SelectedBig.Input_IsEndOfSentence ()) {
					ShiftActive = true;
					LoadKeyboardLayout ();
				}
				
				Container.PressKey ();
				
				spacePressed = true;
			} else if (touchLayoutRectangle.Contains (newPos)) {
			    if (IsJapan())
			        LayoutButtonPressed_JP();
			    
				// Cycles through the layouts and wraps back to index 0 after the last one.
				layoutHelper.SelectedLayout++;
				
				if (layoutHelper.SelectedLayout >= layoutHelper.LayoutCollection.Count)
					layoutHelper.SelectedLayout = 0;
				
				LoadKeyboardLayout ();
				Container.PressKey ();
				
				layoutPressed = true;
			} else if (touchBackRectangle.Contains (newPos))
				if (Container.SelectedBig.CanDeleteChars)
				    if (!Container.SelectedBig.Input_IsEmpty ())
				        if (Container.SelectedBig.ID.EndsWith ("_Landscape")) {
					
        					if (IsJapan ())
        						RemoveLastCharButtonPressed_JP ();

        					// In hiragana mode this removes one of the composed characters; the
        					// post-edit then removes the rest and retypes the composition minus
        					// its last key. For example, "kai" becomes "ka".
        					Container.SelectedBig.Input_RemoveLastChar ();


        					if(IsJapan()) RemoveLastCharButtonPressed_JP_PostEdit();

        					Container.LandKeyboard.SetShiftSettings ();
        
        					Container.keyPad.StartAutopressRedButton ();
        					TTS.TouchPressed ("");
        
        					Container.PressKey ();
        					backPressed = true;
					}
		}
		
		/// <summary>
		/// Shared by grid keys, dot, comma and the extra key; ReleaseChar at the end handles
		/// one-shot shift and one-use layouts.
		/// </summary>
		void PressedSmallButton (string pressedChar)
		{
			TTS.TouchPressed (pressedChar);
			Container.SelectedBig.Input_AddChar (pressedChar);
			Container.PressKey ();
			ReleaseChar ();
		}

		/// <summary>
		/// Shift is one-shot: any character turns it off, unless the input now ends a sentence. A
		/// layout marked OneUse falls back to layout 0 after a single character.
		/// </summary>
		public void ReleaseChar ()
		{
			if (ShiftActive) {
				ShiftActive = false;
				LoadKeyboardLayout ();
			}
			
			if (Container.SelectedBig.Input_IsEndOfSentence ()) {
				ShiftActive = true;
				LoadKeyboardLayout ();
			}
			
			if (layout.OneUse) {
				layoutHelper.SelectedLayout = 0;
				LoadKeyboardLayout ();
			}
		}
		
		/// <summary>
		/// Makes shift follow the input. It is on at a sentence end and off otherwise, and the
		/// empty-input check runs last so an empty field always starts with shift on.
		/// </summary>
		public void SetShiftSettings ()
		{
			if (Container.SelectedBig.Input_IsEndOfSentence () && !this.ShiftActive) {
				ShiftActive = true;
				LoadKeyboardLayout ();
			}
			
			if (!Container.SelectedBig.Input_IsEndOfSentence () && this.ShiftActive) {
				ShiftActive = false;
				LoadKeyboardLayout ();
			}

			if (Container.SelectedBig.Input_IsEmpty()) {
				ShiftActive = true;
				LoadKeyboardLayout ();
			}
		}

		public void TouchConfirmed (Vector2 touch)
		{
			if (IsJapan ())
				TouchConfirmed_JP (touch);
			
			Deactivate ();
		}
		
		public void TouchReleased (Vector2 touch)
		{
			if (IsJapan ())
				TouchReleased_JP (touch);
		}
		
		public void DeactivateButtons ()
		{
			TTS.TouchDeactivated();
			Deactivate ();
		}
		
		void Deactivate ()
		{
			pressedPoint = null;
			layoutPressed = false;
			shiftPressed = false;
			spacePressed = false;
			backPressed = false;
			dotPressed = false;
			commaPressed = false;
			specCharPressed = false;
		}
		
		public int GetLastActiveLettersCount ()
		{
			if (IsJapan ())
				return GetLastActiveLettersCount_JP ();
			
			return 0;
		}
	
		/// <summary>
		/// Returns false once after candidateWasPressed was set, then clears the flag, so only one
		/// click is vetoed.
		/// </summary>
		public bool ConfirmClick ()
		{
			bool result = !candidateWasPressed;
			
			candidateWasPressed = false;
			
			return result;
		}
		
		public void ClickedEvent ()
		{
			if (IsJapan ())
				ClickedEvent_JP ();
		}
		
		public void Update (GameTime gameTime)
		{
			if (IsJapan ()) {
				Update_JP (gameTime);
			}
		}
		
		/// <summary>
		/// Draw order is the grid, then the special-key backgrounds, then their labels and icons on
		/// top. Shift uses the pressed texture as its idle background while ShiftActive is on,
		/// except on hiragana, where the key is enter.
		/// </summary>
		public void Draw (SpriteBatch spriteBatch, Screen bigScreen, float alpha)
		{
			if (layoutScreen.Count == 0) {
				return;
			}
			
			GenericKeyboard.DrawQwertyButtons (spriteBatch, alpha, ref txSmallPressedButton, ref txSmallButton, btnWidths, layoutScreen, 
                                               btnRectangles, pressedRectangles, pressedPoint);
			
			DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallButton, spaceRectangle, spacePressed);
			DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallDarkButton, layoutRectangle, layoutPressed);
			DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallButton, backRectangle, backPressed);

			DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallButton, dotRectangle, dotPressed);
			DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallButton, commaRectangle, commaPressed);
 
            if(Engine.SelectedLayout == Engine.LayoutKeyboardType.RussianCyrilic)
                DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallButton, specCharRectangle, specCharPressed);
			
			if (ShiftActive && (layout.Type != GenericKeyboard.LayoutType.JapanHiragana)) {
				DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallPressedButton, 
				                            shiftRectangle, shiftPressed);
			} 
			else {
				DrawSpecialButtonBackground(spriteBatch, alpha, ref txSmallPressedButton, ref txSmallDarkButton, 
				                            shiftRectangle, shiftPressed);
			}
			
			Vector2 sideShift = new Vector2 (-2, -1);
			
			GenericKeyboard.DrawABCOverlay (spriteBatch, GetDotChar (), dotRectangle, 
			                                0, dotPressed, 0, sideShift, alpha);
			
			GenericKeyboard.DrawABCOverlay (spriteBatch, GetCommaChar (), commaRectangle, 
			                                0, commaPressed, 0, sideShift, alpha);


            if (Engine.SelectedLayout == Engine.LayoutKeyboardType.RussianCyrilic)
            {
                string pressedChar = layoutScreen[1][layoutScreen[1].Length - 1];

                GenericKeyboard.DrawABCOverlay(spriteBatch, pressedChar, specCharRectangle,
                    0, specCharPressed, 0, sideShift, alpha);
            }
			
			// The layout and space keys use the Japanese drawings whenever Activity1.IS_JAPAN is
			// set, even on ABC and Numbers layouts, where IsJapan is false.
			if (Activity1.IS_JAPAN) {
				DrawJapanChangeLayoutButton (spriteBatch, layoutRectangle, layoutPressed, alpha);
			} else {
				GenericKeyboard.DrawABCOverlay (spriteBatch, nextLabel, layoutRectangle, 
				                            0, layoutPressed, layoutPressed ? 2 : 0, sideShift, alpha);
			}
				
			if (Activity1.IS_JAPAN && (layout.Type == GenericKeyboard.LayoutType.JapanHiragana)) {
				DrawJapanEnterButton (spriteBatch, shiftRectangle, shiftPressed, alpha);
			} else
				GenericKeyboard.DrawABCOverlay (spriteBatch, "aA", shiftRectangle, 
				                            	0, shiftPressed || this.ShiftActive, 
				                            	shiftPressed ? 2 : 0, sideShift, alpha);
			
			// Centers the space icon horizontally in the key, 25 pixels down. The pressed icon is
			// drawn 2 pixels lower (9 against 7), matching the 2-pixel drop GetPressedRect gives
			// the background.
			Vector2 sideShift2 = new Vector2 (spaceRectangle.Width / 2f, 25);
			
			if (Activity1.IS_JAPAN)
				DrawJapanSpaceHenkanButton (spriteBatch, spaceRectangle, spacePressed, alpha);
			else {
				if (spacePressed)
					Engine.Sprites.DrawCenter (spriteBatch, ref txSpacePressed, 
					                           new Vector2 (spaceRectangle.X, spaceRectangle.Y) + sideShift2 + 
					                           new Vector2 (0, 9), Vector2.One, alpha);
				else
					Engine.Sprites.DrawCenter (spriteBatch, ref txSpace, new Vector2 (spaceRectangle.X, spaceRectangle.Y) + 
					                           sideShift2 + new Vector2 (0, 7), Vector2.One, alpha);
			}
			
			Vector2 sideShift3 = new Vector2 (backRectangle.Width / 2f, sideShift2.Y);

			// The pressed backspace icon is drawn 2 pixels lower and in the inverse font color.
			if (backPressed) {
				Engine.Sprites.DrawCenter (spriteBatch, ref txBackspace, 
				                           new Vector2 (backRectangle.X, backRectangle.Y) + sideShift3 + 
				                           new Vector2 (0, 2), Vector2.One, Engine.GetInverseFontColor (), alpha);
			} else {
				Color color = Engine.GetFontColor ();

				Engine.Sprites.DrawCenter (spriteBatch, ref txBackspace, 
				                           new Vector2 (backRectangle.X, backRectangle.Y) + sideShift3 + 
				                           new Vector2 (0, 0), Vector2.One, color, alpha);
			}
			
			if (IsJapan ())
				DrawCandidates_JP (spriteBatch, bigScreen, alpha);
		}
		
		/// <summary>
		/// A pressed key is drawn with txPressed in a rectangle moved 2 pixels down; otherwise tx
		/// is drawn in place.
		/// </summary>
		void DrawSpecialButtonBackground(SpriteBatch spriteBatch, float alpha, ref Texture2D txPressed, ref Texture2D tx, 
		                                 Rectangle rect, bool pressed)
		{
			if (pressed)
				GenericKeyboard.DrawButtonByRectangleWidth(spriteBatch, ref txPressed, GetPressedRect(rect), alpha, 104);
			else
				GenericKeyboard.DrawButtonByRectangleWidth(spriteBatch, ref tx, rect, alpha, 104);
		}
		
		Rectangle GetPressedRect (Rectangle rect)
		{
			return new Rectangle (rect.X, rect.Y + 2, rect.Width, rect.Height);
		}
		
		/// <summary>
		/// Hiragana types the ideographic full stop preceded by a space and U+200A; other layouts
		/// type a plain period.
		/// </summary>
		string GetDotChar ()
		{
			if (layout.Type == GenericKeyboard.LayoutType.JapanHiragana)
				return " \u200A。";
			
			return ".";
		}
		
		string GetCommaChar ()
		{
			if (layout.Type == GenericKeyboard.LayoutType.JapanHiragana)
				return " \u200A、";
			
			return ",";
		}
		
		#region Japan
		
		/// <summary>
		/// Places the one-line candidate list one key height above yPos and the large list 6 pixels
		/// below it. bgRect spans the full base height across and always ends at y = 320: its top
		/// is yPos + 4 and its height 320 - yPos - 4. The animator starts in the small state.
		/// </summary>
		public void Initialize_JP (int width, int yPos)
		{
			int smallHeight = Con.LANDSCAPEKEY_HEIGHT;
			
			candBaseWidth = width;
			candBasePosition = new Vector2(2, yPos);
			
			Vector2 bgPos = candBasePosition - new Vector2(0, smallHeight);
			Vector2 largePos = candBasePosition + new Vector2(0, 6);
			wordCandidates.Init (candBaseWidth, bgPos, true);
			wordCandidates.SetEvents (CandidatePressed, MakeLargeButtonPressed, MakeSmallButtonPressed);
			
			largeCandidates.Init (candBaseWidth, largePos, true);
			largeCandidates.SetEvents (CandidatePressed, MakeLargeButtonPressed, MakeSmallButtonPressed,
			                           MakeChangeScreenLargePressed, MakeChangeScreenSmallPressed);
			
			largeLinesCount = 5;
			bgRect = Rect.Get(0, largePos.Y - 2, Engine.GetBaseHeight(),
			                  320 - largePos.Y + 2);
			
			maxSmallCandidatesCount = 1;

			symbolsHelper.LoadFromXML();

			
			animCandidate = new Animator (ANIM_TIME);
			animCandidate.State = Animator.StateType.SmallScreen;
		}
		
		/// <summary>
		/// Only acts on GenericWriteTextScreen. Each candidate line takes 55 pixels, and the text
		/// area is made to end just above the candidate lines. For example, with candBasePosition.Y
		/// = 100, a key height of 50 and one line, startY is 95, the scroll end is 108 and the hide
		/// rectangle is y = 105 with height 51.
		/// </summary>
		void UpdateScrollableText ()
		{
			if (!(Container.SelectedBig is Small.Generic.GenericWriteTextScreen))
				return;
			
			Screens.Small.Generic.GenericWriteTextScreen screen = (Small.Generic.GenericWriteTextScreen)Container.SelectedBig;
			
			float candSize = linesCount * 55;

			float startY = candBasePosition.Y + Con.LANDSCAPEKEY_HEIGHT - candSize;
			
			screen.ScrollText.SetStartAndEnd (3, startY + 13);
			screen.ScrollText.AutoScrollToCursor ();
			
			candidatesHideRect = Rect.Get (0, startY + 10, 
			                               candBaseWidth, candSize - 4);
			
			// With no lines the rectangle keeps its Y but has no height, and TouchPressed_JP still
			// treats touches above that Y as touches on top.
			if (linesCount == 0)
				candidatesHideRect.Height = 0;
		}
		
		public void LoadContent_JP ()
		{
			wordCandidates.LoadContent ();
			largeCandidates.LoadContent ();
		}
		
		/// <summary>
		/// Confirms pending letters, clears the candidates and collapses the large list, so no
		/// composition survives a layout change.
		/// </summary>
		void SetKeyboardLayout_JP ()
		{
			if (convertedLetters.Count > 0)
				ConfirmActiveLetters ();
			
			HideCandidates ();
			
			if (animCandidate.State == Animator.StateType.BigScreen)
				MakeSmallButtonPressed ();
		}
		
		void EnterButtonPressed_JP ()
		{
			ConfirmActiveLetters ();
		}
		
		/// <summary>
		/// When conversion is available, each press applies the next candidate and leaves the
		/// candidates in NextButtonWillConfirm with violet highlighting. Otherwise the press
		/// confirms any composition, types a space and sets shift from the sentence state.
		/// </summary>
		void SpaceHenkanPressed_JP ()
		{
			if (IsConvertToHenkanButtonDisplayed ()) {
				// Candidates are fetched only on the first press of a conversion run; later
				// presses step through the same list.
				if (chineseSelectedIndex == 0)
					chineseCandidates = PredictCandidates (null, true);

				if (chineseCandidates.Count > chineseSelectedIndex) {
					ReplaceByCandidate (chineseCandidates, chineseSelectedIndex);
					
					conversionType = ConversionType.NextButtonWillConfirm;
					Container.SelectedBig.Input_SetHighlightMode (Screen.HighlightType.Violet);
					chineseSelectedIndex++;
				}
			} else {
				if (convertedLetters.Count > 0)
    				ConfirmActiveLetters ();

				Container.SelectedBig.Input_AddChar (" ");

				ShiftActive = (Container.SelectedBig.Input_IsEndOfSentence ());
				LoadKeyboardLayout ();
			}

			UpdateScrollableText ();
		}
		
		/// <summary>
		/// Replaces the composition with the chosen word. isCandidatePressed makes TouchReleased_JP
		/// collapse the large list and confirm the word, and the word is queued to TTS after
		/// WAIT_TIME_CANDIDATE.
		/// </summary>
		void CandidatePressed (string word)
		{
			ReplaceActiveLettersByWord (word);
			
			isCandidatePressed = true;
			Container.SelectedBig.Input_ShowCursorAgain ();
			
			UpdateScrollableText ();
			
			TTS.ResetLastSpeakWord ();
			TTS.StartWaitingToSpeakWord (word, WAIT_TIME_CANDIDATE);
		}
		
		void ReplaceByCandidate (List<string> candidates, int index)
		{
			ReplaceActiveLettersByWord (candidates [index]);
		}

		void LayoutButtonPressed_JP ()
		{
			ConfirmActiveLetters ();
			HideCandidates ();
		}

		void PressedSpecialCharButton_JP()
		{
			ConfirmActiveLetters ();

			specialCharPressed = true;
			lastCharWasSymbol = false;
		}
		
		/// <summary>
		/// Backspace ends a conversion run, so the next space starts again from the first
		/// candidate.
		/// </summary>
		void RemoveLastCharButtonPressed_JP ()
		{
			if (conversionType == ConversionType.NextButtonWillConfirm) {
				conversionType = ConversionType.Normal;
				chineseSelectedIndex = 0;
			}
		}
		
		void RemoveLastCharButtonPressed_JP_PostEdit ()
		{
			for (int i = 0; i < convertedLetters.Count - 1; i++) {
				if (!Container.SelectedBig.Input_IsEmpty ()) {
					Container.SelectedBig.Input_RemoveLastChar ();
				}
			}
			
			if (abcLetters.Count > 0)
				abcLetters.RemoveAt (abcLetters.Count - 1);
			
			ConvertAbcLetters ();
			
			UpdateWnnEngine ();

			PredictCandidatesByConvertedLetters ();
		}
		
		/// <summary>
		/// Confirms first when the previous key was a symbol or a conversion is pending; that
		/// clears convertedLetters, so the removal loop then removes nothing and the confirmed text
		/// stays. Otherwise it removes the pending composition so it can be retyped with the new
		/// key.
		/// </summary>
		void PressedCharButton_JP (string englishChar)
		{
			if (lastCharWasSymbol) {
				ConfirmActiveLetters ();
				lastCharWasSymbol = false;
			}
			if (conversionType == ConversionType.NextButtonWillConfirm) {
				ConfirmActiveLetters ();
				
				conversionType = ConversionType.Normal;
				chineseSelectedIndex = 0;
			}
			for (int i = 0; i < convertedLetters.Count; i++) {
				if (!Container.SelectedBig.Input_IsEmpty ()) {
					Container.SelectedBig.Input_RemoveLastChar ();
				}
			}
			if (specialCharPressed)
			{
				lastCharWasSymbol = true;
				PredictSymbolsCandidates();
				specialCharPressed = false;
			}
		}
		
		/// <summary>
		/// Removes the character PressedSmallButton just typed, adds the key to abcLetters and
		/// retypes the whole composition.
		/// </summary>
		void PressedCharButton_JP_PostEdit (string englishChar, bool predictCandidates = true)
		{
			if (!Container.SelectedBig.Input_IsEmpty ())
				Container.SelectedBig.Input_RemoveLastChar ();
			
			abcLetters.Add (englishChar);
			
			ConvertAbcLetters ();

			UpdateWnnEngine ();

			if (predictCandidates)
				PredictCandidatesByConvertedLetters ();
		}

		void PredictCandidatesByConvertedLetters ()
		{
			PredictCandidates (convertedLetters);
			
			UpdateScrollableText ();
		}

		/// <summary>
		/// convertedLetters becomes a copy of abcLetters, and the joined text is typed one
		/// character at a time.
		/// </summary>
		void ConvertAbcLetters ()
		{

			CopyFromTo (abcLetters, convertedLetters);

			string letters = "";
			letters = string.Join (string.Empty,	convertedLetters);
			
			for (int i = 0; i < letters.Length; i++)
				Container.SelectedBig.Input_AddChar (letters[i].ToString());
			
			Container.SelectedBig.Input_ShowCursorAgain ();
		}
		
		void UpdateWnnEngine ()
		{
			
		}
		
		void CopyFromTo (IEnumerable<string> old, List<string> newArray)
		{
			newArray.Clear ();
			
			newArray.AddRange (old);
		}
		
		bool ArrayValuesAreSame (List<string> old, List<string> newArray)
		{
			if (old == null && newArray == null)
				return true;
			
			if (old == null || newArray == null)
				return false;

			if (old.Count != newArray.Count)
				return false;
			
			for (int i = 0; i < old.Count; i++)
				if (old [i] != newArray [i])
					return false;
			
			return true;
		}
		
		/// <summary>
		/// Fills the one-line strip with symbols, marks symbol mode with yellow highlighting and
		/// clears isChinese.
		/// </summary>
		private void PredictSymbolsCandidates()
		{
			isChinese = false;
			Container.SelectedSmall.Input_SetHighlightMode(Screen.HighlightType.Yellow);
			isSymbolsKeyboard = true;
			
			List<string> candidates = symbolsHelper.GetSymbolsWithoutFirstTwo();
			
			wordCandidates.SetText ();
			largeCandidates.SetText();
			
			SetWordCandidates (candidates);
		}

		/// <summary>
		/// The composed text stays in the input; only its tracking is cleared, so later keys start
		/// a new composition. With nothing pending it hides the candidates instead.
		/// </summary>
		void ConfirmActiveLetters ()
		{
			if (convertedLetters.Count > 0) {
				abcLetters.Clear();
				convertedLetters.Clear();
				
				Container.SelectedBig.Input_ShowCursorAgain ();
				
				PredictCandidates (null);
			} else
				HideCandidates ();
			
			UpdateScrollableText ();
		}

		/// <summary>
		/// The word's characters become the new composition, so a further replacement or backspace
		/// applies to the whole word.
		/// </summary>
		void ReplaceActiveLettersByWord (string word)
		{
			for (int i = 0; i < convertedLetters.Count; i++)
				if (!Container.SelectedBig.Input_IsEmpty ())
					Container.SelectedBig.Input_RemoveLastChar ();

			for (int i = 0; i < word.Length; i++)
				Container.SelectedBig.Input_AddChar (word [i] + "");
			
			convertedLetters.Clear();
			
			for (int i = 0; i < word.Length; i++)
				convertedLetters.Add (word [i] + "");

			
		}
		
		List<string> PredictCandidates (List<string> firstHiraganaChars = null, bool convertToChinese = false)
		{
			List<string> candidates;
			
			candidates = new List<string> ();	
			
			return candidates;
		}
		
		public int GetLastActiveLettersCount_JP ()
		{
			return convertedLetters.Count;
		}
		
		/// <summary>
		/// Touches above the candidate area are consumed and remembered for ClickedEvent_JP.
		/// Otherwise the touch goes to whichever candidate list is showing, and its TouchConfirmed
		/// result decides whether the keys still handle it. While animating neither list is asked
		/// and the keys handle the touch.
		/// </summary>
		bool TouchPressed_JP (Vector2 touch)
		{
			Vector2 newPos = touch / Engine.Scale;
			
			clickedOnTop = newPos.Y < candidatesHideRect.Y;
			
			if (clickedOnTop)
				return true;
			
			bool preventStandardProcedure = false;

			if (animCandidate.State == Animator.StateType.SmallScreen) {
				wordCandidates.TouchPressed (touch);
				preventStandardProcedure = wordCandidates.TouchConfirmed (touch);
			} else if (animCandidate.State == Animator.StateType.BigScreen) {
				largeCandidates.TouchPressed (touch);
				preventStandardProcedure = largeCandidates.TouchConfirmed (touch);
			}
			
			return preventStandardProcedure;
		}
		
		void ClickedEvent_JP ()
		{
			if (clickedOnTop) {
				if (animCandidate.State == Animator.StateType.BigScreen)
					MakeSmallButtonPressed ();

				ConfirmActiveLetters ();
				
				clickedOnTop = false;
			}
		}

		void TouchConfirmed_JP (Vector2 touch)
		{

		}
		
		/// <summary>
		/// After a candidate press the large list collapses and the chosen word is confirmed. Both
		/// lists are released and deactivated whatever state is shown.
		/// </summary>
		void TouchReleased_JP (Vector2 touch)
		{
			if ((animCandidate.State == Animator.StateType.BigScreen) && isCandidatePressed)
				MakeSmallButtonPressed ();

			wordCandidates.TouchReleased (touch);
			largeCandidates.TouchReleased (touch);
			
			TouchDeactivated_JP ();
			
			if (isCandidatePressed) {
				ConfirmActiveLetters ();
				isCandidatePressed = false;
			}
			
			TTS.CancelWaitingToSpeakWord();
		}
		
		void TouchDeactivated_JP ()
		{
			wordCandidates.TouchDeactivated ();
			largeCandidates.TouchDeactivated ();
		}

		/// <summary>
		/// Large opens from a reset animator with Showing; small closes from the full state with
		/// Hiding. Both go to Animating until the animator settles.
		/// </summary>
		void MakeLargeButtonPressed ()
		{
			animCandidate.Reset ();
			animCandidate.AnimationType = Animator.AnimType.Showing;
			
			animCandidate.State = Animator.StateType.Animating;
		}
		
		void MakeSmallButtonPressed ()
		{
			animCandidate.ResetToFullState ();
			animCandidate.AnimationType = Animator.AnimType.Hiding;
			
			animCandidate.State = Animator.StateType.Animating;
		}
		
		void MakeChangeScreenLargePressed ()
		{
		}
		
		void MakeChangeScreenSmallPressed ()
		{
		}
		
		/// <summary>
		/// The line count returned here sets the height of the hide rectangle and the text scroll
		/// end through UpdateScrollableText.
		/// </summary>
		void SetWordCandidates (List<string> candidates)
		{
			linesCount = wordCandidates.SetCandidates (candidates, maxSmallCandidatesCount, isLandscapeKeyboard: true); 
			
			UpdateScrollableText ();
		}
		
		void HideCandidates ()
		{
			firstHiraganaWord = null;
			
			wordCandidates.Clear ();
			largeCandidates.Clear ();
			
			linesCount = 0;
			
			UpdateScrollableText ();
			
			Container.SelectedBig.Input_SetHighlightMode (Screen.HighlightType.Yellow);
			isSymbolsKeyboard = false;
		}
		
		/// <summary>
		/// Requires both the Japanese build flag and the hiragana layout, so ABC and Numbers
		/// layouts on Japanese builds take the plain path.
		/// </summary>
		bool IsJapan ()
		{
			return Activity1.IS_JAPAN && (layout.Type == GenericKeyboard.LayoutType.JapanHiragana);
		}
		
		/// <summary>
		/// Conversion is offered when hiragana letters are pending and either the list is not
		/// marked Chinese or a conversion run has already started.
		/// </summary>
		bool IsConvertToHenkanButtonDisplayed ()
		{
			return (layout.Type == GenericKeyboard.LayoutType.JapanHiragana) 
				&& (convertedLetters.Count > 0) && (!isChinese || chineseSelectedIndex > 0);
		}
		
		public void Update_JP(GameTime gameTime) {
			animCandidate.Update(gameTime);
			
			// Squares the animator coefficient each way: showing eases out as 1 - (1 - c)², hiding
			// eases in as c². At c = 0.5 showing gives 0.75 and hiding 0.25. Update and draw are
			// forced while animating.
			smallCoef = (float)Math.Pow(1 - animCandidate.AnimCoef, 2);
			bigCoef = (float)Math.Pow(animCandidate.AnimCoef, 2);
			
			if (animCandidate.AnimationType == Animator.AnimType.Showing)
				animCoef = 1 - smallCoef;
			else
				animCoef = bigCoef;
			
			TTS.UpdateWaitingToSpeakWord(gameTime, isCandidatePressed);
			
			if (animCandidate.State == Animator.StateType.Animating) {
				Engine.RefreshUpdate = true;
				Engine.RefreshDraw = true;
			}
		}
		
		/// <summary>
		/// The small strip gets its own background only when Container.anim is in its big state;
		/// the large view fills bgRect. While animating, the background fades with animCoef and the
		/// remaining lines are drawn with it.
		/// </summary>
		void DrawCandidates_JP (SpriteBatch spriteBatch, Screen bigScreen, float alpha)
		{
			if (animCandidate.State == Animator.StateType.SmallScreen) {
				if (Container.anim.State == Animator.StateType.BigScreen)
					Container.DrawBackroundOnRectangle_Landscape(spriteBatch, candidatesHideRect, 1);

				bool leftArrowUnderline = false;

				bool showNoneAvailable = (convertedLetters.Count > 0) && isChinese;

				// chineseSelectedIndex - 1 is the candidate currently applied, or -1 before any
				// conversion.
				wordCandidates.Draw(spriteBatch, leftArrowUnderline, showNoneAvailable, chineseSelectedIndex - 1);
			} else if (animCandidate.State == Animator.StateType.BigScreen) {
				Container.DrawBackroundOnRectangle_Landscape(spriteBatch, bgRect, 1);
				
				largeCandidates.Draw(spriteBatch);
			} else if (animCandidate.State == Animator.StateType.Animating) {
				Container.DrawBackroundOnRectangle_Landscape(spriteBatch, bgRect, animCoef);
				
				if (animCandidate.AnimationType == Animator.AnimType.Showing)
					largeCandidates.DrawFirstLine(spriteBatch);
				else
					wordCandidates.Draw(spriteBatch);

				largeCandidates.DrawOtherLines(spriteBatch, 1, animCoef);
			}
		}
		#endregion
		#region Japan buttons
		/// <summary>
		/// The middle text names the current layout; the top and bottom texts name the others
		/// reached by the layout key.
		/// </summary>
		void DrawJapanChangeLayoutButton (SpriteBatch spriteBatch, Rectangle rect, bool pressedState, float alpha)
		{
			string topText = "";
			string middleText = "";
			
			string bottomText = "";
			
			if (layout.Type == GenericKeyboard.LayoutType.JapanHiragana) {
				middleText = "あ";
				bottomText = "A1";
			} else if (layout.Type == GenericKeyboard.LayoutType.ABC) {
				topText = "あ";
				middleText = "A";
				bottomText = "1";
			} else if (layout.Type == GenericKeyboard.LayoutType.Numbers) {
				topText = "あA";
				middleText = "1";
			}
			
			Color color;
			Vector2 basePosition;
			
			JapanMultitapKeyboard.GetBasePosAndColor (rect, 
			                                          pressedState, out color, out basePosition);
			
			JapanMultitapKeyboard.DrawJapanLayoutText (spriteBatch, basePosition, color, topText, middleText, bottomText, alpha);
		}
		
		void DrawJapanEnterButton (SpriteBatch spriteBatch, Rectangle rect, bool pressedState, float alpha)
		{
			Color color;
			Vector2 basePosition;
			
			JapanMultitapKeyboard.GetBasePosAndColor (rect, 
			                                          pressedState, out color, out basePosition);
			
			// The enter drawing gets the pending letter count and isChinese.
			JapanMultitapKeyboard.DrawEnterButton (spriteBatch, basePosition, pressedState, color, 
			                                       convertedLetters.Count, isChinese, alpha);
		}
		
		void DrawJapanSpaceHenkanButton (SpriteBatch spriteBatch, Rectangle rect, bool pressedState, float alpha)
		{		
			Color color;
			Vector2 basePosition;
			
			JapanMultitapKeyboard.GetBasePosAndColor (rect, 
			                                          pressedState, out color, out basePosition);
			
			// Hiragana shows the space/conversion key with conversion state from
			// IsConvertToHenkanButtonDisplayed; other layouts show a plain space key.
			if (layout.Type == GenericKeyboard.LayoutType.JapanHiragana)
				JapanMultitapKeyboard.DrawSpaceHenkanButton (spriteBatch, basePosition, 
				                                             pressedState, color, IsConvertToHenkanButtonDisplayed ());
			else
				JapanMultitapKeyboard.DrawSimpleSpaceButton (spriteBatch, basePosition, pressedState, color, 1);
		}
		#endregion
	}
}
