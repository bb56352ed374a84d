/*
 * Draws a full-width QWERTY keyboard whose key rectangles are rebuilt on every Draw, and uses them
 * to place touches. TouchPressed finds the key under the touch, or else one of three function
 * buttons (cycle layout, space, shift). TouchConfirmed inserts the key's text only if the touch is
 * still in the same key, and TouchReleased clears the pending key and highlight.
 * LoadKeyboardLayout must run after any change to ShiftActive or the selected layout, and until
 * the first Draw fills the rectangles, key hit tests compare against empty ones.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.AndroidHelpers.Listeners;

namespace RalreNor.Screens.Components.Keyboards
{
    public class PortraitQwertyKeyboard : GenericKeyboard
    {
        int? funcButtonIndex;
        Vector2 startPos = Vector2.Zero;
        SlidingLayoutHelper layoutHelper = new SlidingLayoutHelper();
        Layout layout;

        string nextLabel = "";
        List<string[]> layoutScreen;

        /// <summary>
        /// Drawn, touch and pressed-state bounds per key, indexed [row, column] and sized in
        /// Initialize from the row count and the first row's length.
        /// </summary>
        Rectangle[,] btnRectangles;
        Rectangle[,] touchRectangles;
        Rectangle[,] pressedRectangles;

        /// <summary>
        /// Pending key with the row stored in X and the column in Y, as built by new Point(y, x);
        /// TouchConfirmed unpacks it the same way.
        /// </summary>
        Point? pressedPoint;
        float btnWidth; // default 52
        int[,] btnWidths;

        static Texture2D txButton;
        static Texture2D txSmallButton;
        static Texture2D txSmallPressedButton;
        static Texture2D txSmallDarkButton;

        public override void Initialize()
        {
            layoutHelper.InitializeLayoutCollection(Engine.TextKeyboardType.LandscapeQwerty, true);
            LoadKeyboardLayout();

            // The arrays are created only if the loaded screen has at least one row.
            if (layoutScreen.Count != 0)
            {
                btnRectangles = new Rectangle[layoutScreen.Count, layoutScreen[0].Length];
                touchRectangles = new Rectangle[layoutScreen.Count, layoutScreen[0].Length];
                pressedRectangles = new Rectangle[layoutScreen.Count, layoutScreen[0].Length];
                btnWidths = new int[layoutScreen.Count, layoutScreen[0].Length];
            }
        }

        public override void SetKeyboardLayout(LayoutType layoutType)
        {
            SelectedLayout = layoutType;
            
            for(int i = 0; i < layoutHelper.LayoutCollection.Count; i++)
                if (layoutHelper.LayoutCollection[i].Type == layoutType)
                {
                    layoutHelper.SelectedLayout = i;
                    break;
                }
        }

        public override void LoadKeyboardLayout()
        {
            layout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout];

            layoutScreen = layout.SmallScreen;
            nextLabel = layout.NextSmallLabel;

            if (ShiftActive)
            {
                layoutScreen = layout.BigScreen;
                nextLabel = layout.NextBigLabel;
            }
        }

        public override void LoadContent()
        {
            txButton = Engine.Sprites.LoadTexture("dialer-button", ref txButton);
            txSmallButton = Engine.Sprites.LoadTexture("qwerty-button-small", ref txSmallButton); //normal
            txSmallPressedButton = Engine.Sprites.LoadTexture("qwerty-button-small-glow", ref txSmallPressedButton); //glow
            txSmallDarkButton = Engine.Sprites.LoadTexture("qwerty-button-small_dark", ref txSmallDarkButton); //dark

            LoadContentBottomButtons();
        }

        public override void DeselectButtons()
        {
        }

        public override void RemoveLastCharButtonPressed()
        {
            if (Container.SelectedSmall.Input_IsEndOfSentence() && !ShiftActive)
            {
                ShiftActive = true;
                LoadKeyboardLayout();
            }

            if (!Container.SelectedSmall.Input_IsEndOfSentence() && ShiftActive)
            {
                ShiftActive = false;
                LoadKeyboardLayout();
            }

            
            if (Container.SelectedSmall.Input_IsEmpty())
            {
                ShiftActive = true;
                LoadKeyboardLayout();
            }
        }

        public override void ResetLayout()
        {
            layoutHelper.InitializeLayoutCollection(Engine.TextKeyboardType.LandscapeQwerty, true);

            if (Container.SelectedSmall == null) return;

            if (Container.SelectedSmall.Input_IsEndOfSentence() || Container.SelectedSmall.Input_IsEmpty())
                ShiftActive = true;

            LoadKeyboardLayout();
        }

        /// <summary>
        /// Shift turns off after a character and back on when the text ends a sentence. A OneUse
        /// layout sends the helper back to layout 0, while the inherited SelectedLayout keeps its
        /// type.
        /// </summary>
        void ReleaseChar()
        {
            if (ShiftActive)
            {
                ShiftActive = false;
                LoadKeyboardLayout();
            }

            if (Container.SelectedSmall.Input_IsEndOfSentence())
            {
                ShiftActive = true;
                LoadKeyboardLayout();
            }

			if (layout.OneUse)
			{
				layoutHelper.SelectedLayout = 0;
				LoadKeyboardLayout();
			}
        }

        /// <summary>
        /// With the QwertY or QwertZ engine layout, the last key of row 1 is skipped. Keys are
        /// compared in touch / Engine.Scale coordinates, while function buttons use the raw touch
        /// against startPos. A hit returns at once; each miss clears pressedPoint, so a touch on no
        /// key leaves it null and falls through to the buttons.
        /// </summary>
        public void TouchPressed(Vector2 touch)
        {
            bool noLastItem = (Engine.SelectedLayout == Engine.LayoutKeyboardType.QwertY || 
                               Engine.SelectedLayout == Engine.LayoutKeyboardType.QwertZ);

            Vector2 pos = touch / Engine.Scale;

            for (int y = 0; y < layoutScreen.Count; y++)
                for (int x = 0; x < layoutScreen[y].Length; x++)
					if (!(y == 1 && x >= layoutScreen[y].Length - 1 && noLastItem))
					{
						if (touchRectangles[y, x].Contains(pos))
						{
							pressedPoint = new Point(y, x);
							return;
						}
						else
							pressedPoint = null;
					}

            int btnWidthSmall = 106;
            int btnHeight = 63;

            // loop func buttons
            for (int i = 0; i < 3; i++)
            {
                // Buttons sit at x = 0, 106 and 212, y = 189 from startPos; button 0 wraps past
                // the last layout back to 0.
                Vector2 pos2 = new Vector2(i * (btnWidthSmall), 3 * btnHeight);
                if (Engine.Sprites.Collides(touch, ref txButton, startPos + pos2))
                {
                    if (i == 0)
                    {
                        layoutHelper.SelectedLayout++;

                        if (layoutHelper.SelectedLayout >= layoutHelper.LayoutCollection.Count)
                            layoutHelper.SelectedLayout = 0;

                        SelectedLayout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout].Type;
                        LoadKeyboardLayout();
                    }
                    else if (i == 1)
                    {
                        //"next sentence" vs space button
                        Container.SelectedSmall.Input_AddChar(" ");

                        if (Container.SelectedSmall.Input_IsEndOfSentence())
                        {
                            ShiftActive = true;
                            LoadKeyboardLayout();
                        }

                    }
                    else if (i == 2)
                    {
                        ShiftActive = !ShiftActive;
                        LoadKeyboardLayout(); 
                    }

                    funcButtonIndex = i;
                    Container.PressKey();
                }
            }
        }

        /// <summary>
        /// Releasing outside the pressed key's touch area cancels the character. Inside it, the
        /// text goes to TTS.TouchPressed, is inserted, and ReleaseChar settles shift.
        /// </summary>
        public void TouchConfirmed(Vector2 touch)
        {
            //Char added
            if (pressedPoint != null)
            {
                Vector2 pos = touch / Engine.Scale;
                int y = ((Point)pressedPoint).X;
                int x = ((Point)pressedPoint).Y;

                if (touchRectangles[y, x].Contains(pos))
                {
                    var character = layoutScreen[y][x];
                    TTS.TouchPressed(character, true);

                    Container.SelectedSmall.Input_AddChar(character);
                    Container.PressKey();

                    ReleaseChar();
                }
            }
        }

        public void TouchReleased(Vector2 touch)
        {
            TouchDeactivated();
        }

        /// <summary>
        /// Clears the pending key and highlight so a later confirm inserts nothing.
        /// </summary>
        public void TouchDeactivated()
        {
            pressedPoint = null;
            funcButtonIndex = null;
        }

        public override void Draw(SpriteBatch spriteBatch, int keyPos)
        {
            // startPos has to be set before UpdateButtonRectangles, which uses its Y for row
            // positions.
            startPos = new Vector2(2, keyPos + 61 + 2);

            UpdateButtonRectangles();

            float charScale = 1.0f;

            if (layoutScreen.Count == 0)
                return;

            GenericKeyboard.DrawQwertyButtons(spriteBatch, charScale, ref txSmallPressedButton, ref txSmallButton, btnWidths, layoutScreen, btnRectangles, pressedRectangles, pressedPoint, true);

            int btnWidthSmall = 106;
            int btnHeight = 63;

            Vector2 bottomButtonsPos = new Vector2(52, 30);
            DrawBottomThreeButtons(spriteBatch, keyPos, btnWidthSmall, btnHeight, bottomButtonsPos, funcButtonIndex, startPos, nextLabel);
        }

        /// <summary>
        /// For 10 keys, btnWidth = 318 / 10 - 2 = 29.8. Each width is then taken from the gap to
        /// the next key's X minus 2, which absorbs rounding. The last key of every row but row 1
        /// stretches to 316 + 2 - X.
        /// </summary>
        void UpdateButtonRectangles()
        {
            int totalWidth = 316;
            btnWidth = (float)(totalWidth + 2) / (float)layoutScreen[0].Length - 2;
            int actualPosY = 61;

            GenericKeyboard.UpdateQwertyButtonPositions((int)startPos.Y, actualPosY, totalWidth, btnWidth, layoutScreen, btnRectangles, touchRectangles, pressedRectangles);

            // ----------- FIX BTN WIDTHS -------------
            for(int y = 0; y < layoutScreen.Count; y++)
            {
                //All but last, because last can't get width from the next btnRectangles
                for (int x = 0; x < layoutScreen[y].Length - 1; x++)
                {
                    btnWidths[y, x] = btnRectangles[y, x + 1].X - 2 - btnRectangles[y, x].X;
                    SetRectangles(y, x);
                }
            }

            for(int y = 0; y < layoutScreen.Count; y++)
            {
                int x = layoutScreen[y].Length - 1;

                // Row 1's last key gets no width here; below, the key before it is stretched to
                // the right edge instead.
                if (y != 1)
                {
                    btnWidths[y, x] = totalWidth - btnRectangles[y, x].X + 2;
                    SetRectangles(y, x);
                }
            }

            //second row, second to the last btn exception
            int x2 = layoutScreen[1].Length - 2;
            btnWidths[1, x2] = totalWidth - btnRectangles[1, x2].X + 2;
            SetRectangles(1, x2);


            //this function will fix stuff if we are using qwerty-extra or signs layout
            GenericKeyboard.FixKeyboardForExtraLayouts(actualPosY, layoutScreen, btnRectangles, touchRectangles, pressedRectangles);
        }

        /// <summary>
        /// The touch width is 2 more than the drawn width, covering the 2-pixel spacing subtracted
        /// when widths are computed.
        /// </summary>
        void SetRectangles(int y, int x)
        {
            btnRectangles[y, x].Width = btnWidths[y, x];
            touchRectangles[y, x].Width = btnWidths[y, x] + 2;
            pressedRectangles[y, x].Width = btnWidths[y, x];
        }
    }
}
