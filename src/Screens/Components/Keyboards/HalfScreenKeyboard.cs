/*
 * Drives a compact on-screen text keyboard: a grid of letter keys from the selected layout screen,
 * three function buttons below it (cycle layout, space, shift) and, when a layout has several
 * screens, a next button that slides the new screen in. HandleTouch routes each touch. A press on
 * a letter inserts it and remembers the touch ID, moving that finger onto another key swaps the
 * inserted character, and release settles shift and one-use layouts. Changes to ShiftActive, the
 * selected layout or its screen index show only after LoadKeyboardLayout refreshes layoutScreen,
 * nextLabel and screensCount. Draw sets startPos, and the hit tests reuse it, so touches are
 * matched against the last drawn frame.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.Helpers;

namespace RalreNor.Screens.Components.Keyboards
{
    public class HalfScreenKeyboard : Keyboards.GenericKeyboard
    {
        /// <summary>
        /// Textures are static, so all instances share them; LoadContent assigns each one, and the
        /// hit tests take their sizes from txButton, txSmallButton and txNextButton.
        /// </summary>
        static Texture2D txButton ;
        static Texture2D txSmallButton;
        static Texture2D txSmallPressedButton;
        static Texture2D txSmallDarkButton;
        static Texture2D txNextButton;
        static Texture2D txNextPressedButton;
        static Texture2D txRight;
        static Texture2D txRightPressed;

        /// <summary>
        /// ID of the touch that went down on a letter key, or null when no letter is held; only
        /// this touch may slide between keys or finish the character.
        /// </summary>
        int? pressedTouchID;
        /// <summary>
        /// Grid cell under the held finger, with X as column and Y as row; it is compared on each
        /// move so the character is swapped only when the finger reaches a different key.
        /// </summary>
        Point? lastPressedKeyIndex;
        /// <summary>
        /// Index 0 to 2 of the pressed function button, drawn as highlighted and cleared on any
        /// release.
        /// </summary>
        int? funcButtonIndex;
        bool nextButtonPressed;
        /// <summary>
        /// Screen count for the current case of the selected layout; the next button is drawn and
        /// hit-tested only when this is above 1.
        /// </summary>
        int screensCount;

        Engine.TextKeyboardType type = Engine.TextKeyboardType.ABCDEF;
        QwertyLayoutHelper layoutHelper = new QwertyLayoutHelper();
        List<string[]> layoutScreen = new List<string[]>();

        /// <summary>
        /// Top-left of the key grid, recomputed in each Draw; it is zero until the first Draw.
        /// </summary>
        Vector2 startPos = Vector2.Zero;
        string nextLabel = "";

        public HalfScreenKeyboard(Engine.TextKeyboardType type)
        {
            this.type = type;
        }

        public override void Initialize()
        {
        }

        const float ANIM_SIDEANIM_TIME = 300;
        Helpers.Animator sideAnim = new Helpers.Animator(ANIM_SIDEANIM_TIME);
        /// <summary>
        /// Set when the next button wraps from the last screen to the first, and passed to
        /// Operations.GetAlphaValues to reverse the slide; animLastSelectedScreen keeps the
        /// outgoing index so Draw can show that screen during the slide.
        /// </summary>
        bool animateBack = false;
        int animLastSelectedScreen = 0;

        /// <summary>
        /// While the animator is in the Showing state, the engine refresh flags stay set so frames
        /// keep updating and drawing until the slide ends.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            //Next screen horizontal movement anim
            sideAnim.Update(gameTime);
            if(sideAnim.AnimationType == Animator.AnimType.Showing)
            {
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }
        }

        public override int GetLastActiveLettersCount()
        {
            if (pressedTouchID != null)
                return Container.SelectedSmall.Input_ReturnLastCharLength();

            return 0;
        }

        /// <summary>
        /// Shift is turned on at the start of a sentence or on empty input, but never turned off
        /// here. With no selected input the method returns before LoadKeyboardLayout, so
        /// layoutScreen keeps its earlier rows.
        /// </summary>
        public override void ResetLayout()
        {
            layoutHelper.InitializeLayoutCollection(type);

            if (Container.SelectedSmall == null) return;

            if (Container.SelectedSmall.Input_IsEndOfSentence() || Container.SelectedSmall.Input_IsEmpty())
                ShiftActive = true;

            LoadKeyboardLayout();
        }

        /// <summary>
        /// Takes the first layout whose Type matches; with no match SelectedLayout still changes
        /// while the helper index stays put. The grid is not reloaded, so LoadKeyboardLayout has to
        /// follow.
        /// </summary>
        public override void SetKeyboardLayout(LayoutType layoutType)
        {
            SelectedLayout = layoutType;

            for (int i = 0; i < layoutHelper.LayoutCollection.Count; i++)
                if (layoutHelper.LayoutCollection[i].Type == layoutType)
                {
                    layoutHelper.SelectedLayout = i;
                    break;
                }
        }

        /// <summary>
        /// One SelectedScreen index picks from SmallScreens, or from BigScreens when shift is on,
        /// and nextLabel and screensCount follow the chosen list.
        /// </summary>
        public override void LoadKeyboardLayout()
        {
            var layout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout];

            layoutScreen = layout.SmallScreens[layout.SelectedScreen];
            nextLabel = layout.NextSmallLabel;
            screensCount = layout.SmallScreens.Count;

            if (ShiftActive)
            {
                layoutScreen = layout.BigScreens[layout.SelectedScreen];
                nextLabel = layout.NextBigLabel;
                screensCount = layout.BigScreens.Count;
            }
        }

        public override void LoadContent()
        {
            txButton = Engine.Sprites.LoadTexture("dialer-button", ref txButton);
            txSmallButton = Engine.Sprites.LoadTexture("qwerty-button-small", ref txSmallButton);
            txSmallPressedButton = Engine.Sprites.LoadTexture("qwerty-button-small-glow", ref txSmallPressedButton);
            txSmallDarkButton = Engine.Sprites.LoadTexture("qwerty-button-small_dark", ref txSmallDarkButton);
            txNextButton = Engine.Sprites.LoadTexture("qwerty-button-swipe_dark", ref txNextButton);
            txNextPressedButton = Engine.Sprites.LoadTexture("qwerty-button-swipe-glow", ref txNextPressedButton);
            txRight = Engine.Sprites.LoadTexture("right", ref txRight);
            txRightPressed = Engine.Sprites.LoadTexture("right_pressed", ref txRightPressed);

            LoadContentBottomButtons();
        }

        public override void DeselectButtons()
        {
        }

        /// <summary>
        /// Shift is worked out again after a deletion: on at a sentence end, off elsewhere, on for
        /// empty input. The empty check runs last, so for emptied text that is not a sentence end,
        /// shift goes off and then back on, reloading twice.
        /// </summary>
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

        /// <summary>
        /// On a press, letter keys win over the buttons, and each press inserts one character that
        /// later moves of the same touch only replace.
        /// </summary>
        public void HandleTouch(TouchLocation touch)
        {
            Point? pressedKeyIndex;

            if (touch.State == TouchLocationState.Pressed)
            {
                pressedKeyIndex = GetABCKeyIndex(touch.Position);

                if (pressedKeyIndex != null)
                {
                    pressedTouchID = touch.Id;
                    lastPressedKeyIndex = pressedKeyIndex;
                    AddChar((Point)pressedKeyIndex);
                    return;
                }

                // A press that misses every letter drops any earlier letter touch before the
                // buttons are tested.
                pressedTouchID = null;
                HandleTouchPressed(touch.Position);
            }
            else if (touch.State == TouchLocationState.Moved)
            {
                if (pressedTouchID != null && pressedTouchID == touch.Id)
                {
                    pressedKeyIndex = GetABCKeyIndex(touch.Position);

                    if (pressedKeyIndex != null && pressedKeyIndex != lastPressedKeyIndex)
                    {
                        lastPressedKeyIndex = pressedKeyIndex;
                        ChangeLastChar((Point)pressedKeyIndex);
                    }
                }

            }
            else if (touch.State == TouchLocationState.Released)
            {
                if (pressedTouchID != null)
                {
                    if (pressedTouchID == touch.Id)
                    {
                        pressedTouchID = null;
                        lastPressedKeyIndex = null;
                        ReleaseChar();
                    }
                }
                // Button highlights clear on any release, even of a touch other than the one
                // holding a letter.
                funcButtonIndex = null;
                nextButtonPressed = false;
            }
        }

        /// <summary>
        /// Function buttons sit at y = 3 × 63 = 189 and x = 0, 106 and 212 from startPos, tested
        /// with txButton's size. Button 0 cycles layouts, wrapping to 0 and starting at the first
        /// screen. Button 1 types a space and turns shift on if that ends a sentence. Button 2
        /// toggles shift.
        /// </summary>
        void HandleTouchPressed(Vector2 position)
        {
            int btnWidthSmall = 106;
            int btnHeight = 63;

            // loop func buttons
            for (int i = 0; i < 3; i++)
            {
                Vector2 pos = new Vector2(i * (btnWidthSmall), 3 * btnHeight);
                if (Engine.Sprites.Collides(position, ref txButton, startPos + pos))
                {
                    if (i == 0)
                    {
                        layoutHelper.SelectedLayout++;

                        if (layoutHelper.SelectedLayout >= layoutHelper.LayoutCollection.Count)
                            layoutHelper.SelectedLayout = 0;

                        var selLayout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout];
                        SelectedLayout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout].Type;

                        selLayout.SelectedScreen = 0;
                        LoadKeyboardLayout();
                    }
                    else if (i == 1)
                    {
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

            // The next button sits at x = 5 × 53 = 265 on the top row. On the last screen
            // SelectedScreen is set to -1 so the increment gives 0: with 3 screens, screen 2 wraps
            // to 0 and the slide runs backwards.
            if (screensCount > 1)
            {
                int btnWidthBig = 53;
                Vector2 _pos = new Vector2(5 * btnWidthBig, 0);

                if (Engine.Sprites.Collides(position, ref txNextButton, startPos + _pos))
                {
                    var layout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout];

                    animLastSelectedScreen = layout.SelectedScreen;
                    animateBack = false; //not inverting animation

                    var result = IsLastScreenOnLayout(layout);
                    if (result == true)
                    {
                        layout.SelectedScreen = -1;
                        animateBack = true; //inverting animation
                    }
                    layout.SelectedScreen++;

                    LoadKeyboardLayout();

                    nextButtonPressed = true;
                    Container.PressKey();

                    // Restarting the animator in the Showing state makes Update request refreshes
                    // and makes Draw show both screens until it ends.
                    sideAnim.Reset();
                    sideAnim.AnimationType = Animator.AnimType.Showing;
                    sideAnim.State = Animator.StateType.Animating;
                }
            }
        }

        /// <summary>
        /// Checks against the current case's screen list: with 3 small screens and SelectedScreen
        /// 2, 2 + 1 &gt;= 3 gives true.
        /// </summary>
        bool IsLastScreenOnLayout(QwertyLayoutHelper.Layout layout)
        {                                
            if (ShiftActive == true)
            {
                if (layout.SelectedScreen + 1 >= layout.BigScreens.Count)
                    return true;
            }
            else

            {
                if (layout.SelectedScreen + 1 >= layout.SmallScreens.Count)
                    return true;
            }

            return false;

        }

        /// <summary>
        /// X is the column and Y the row, so the key's string is layoutScreen[Y][X].
        /// </summary>
        void AddChar(Point pressedKeyIndex)
        {
            Container.SelectedSmall.Input_AddChar(layoutScreen[pressedKeyIndex.Y][pressedKeyIndex.X]);
            Container.PressKey();
        }

        /// <summary>
        /// Replaces the character inserted by the current touch instead of adding one; this is how
        /// sliding changes the pending letter.
        /// </summary>
        void ChangeLastChar(Point pressedKeyIndex)
        {
            Container.SelectedSmall.Input_ChangeChar(layoutScreen[pressedKeyIndex.Y][pressedKeyIndex.X]);
            Container.PressKey();
        }

        /// <summary>
        /// Shift acts once and turns off, then comes back on if the text now ends a sentence. A
        /// OneUse layout returns to layout 0, whose screen index is kept as it was.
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

            if (layoutHelper.LayoutCollection[layoutHelper.SelectedLayout].OneUse)
            {
                layoutHelper.SelectedLayout = 0;
                SelectedLayout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout].Type;
                LoadKeyboardLayout();
            }
        }

        /// <summary>
        /// Keys lie on a 53 × 63 grid from startPos, each tested with txSmallButton's size, and the
        /// first hit in row order wins. For example, column 2, row 1 is at startPos + (106, 63).
        /// Returns null when no key is hit.
        /// </summary>
        Point? GetABCKeyIndex(Vector2 touch)
        {
            int btnWidth = 53;
            int btnHeight = 63;

            // loop keys
            for (int y = 0; y < layoutScreen.Count; y++)
            {
                for (int x = 0; x < layoutScreen[y].Length; x++)
                {
                    Vector2 pos = new Vector2(x * (btnWidth), y * btnHeight);
                    if (Engine.Sprites.Collides(touch, ref txSmallButton, startPos + pos))
                        return new Point(x, y);
                }
            }


            return null;
        }

        /// <summary>
        /// startPos lies 2 in and keyPos + 63 down. During the slide the outgoing screen (old
        /// index, current shift case) and the new one get alpha and x offset from
        /// Operations.GetAlphaValues; otherwise only the current screen is drawn, opaque and
        /// unshifted.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, int keyPos)
        {
            startPos = new Vector2(2, keyPos + 61 + 2);

            int btnWidthBig = 53;
            int btnHeight = 63;
            int btnWidthSmall = 106;

            int smallBtnHeight = 63;
            Vector2 bottomBtnsOffset = new Vector2(52, 30);

            var layout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout];
            if(sideAnim.AnimationType == Animator.AnimType.Showing)
            {
                float lastLayoutAlpha, alpha, lastLayoutXPos, xPos;
                Operations.GetAlphaValues(sideAnim, animateBack, out lastLayoutAlpha, out alpha, out  lastLayoutXPos, out xPos);

                List<string[]> lastLayout = layout.SmallScreens[animLastSelectedScreen];
                if (ShiftActive)
                    lastLayout = layout.BigScreens[animLastSelectedScreen];

                DrawSmallButtons(spriteBatch, keyPos, btnWidthBig, btnHeight, lastLayout, layout.OneUse, lastLayoutAlpha, lastLayoutXPos, ref txSmallButton, ref txSmallDarkButton, 
                    ref txSmallPressedButton, pressedTouchID, lastPressedKeyIndex, startPos, Vector2.Zero);
                DrawSmallButtons(spriteBatch, keyPos, btnWidthBig, btnHeight, layoutScreen, layout.OneUse, alpha, xPos, ref txSmallButton, ref txSmallDarkButton, 
                    ref txSmallPressedButton, pressedTouchID, lastPressedKeyIndex, startPos, Vector2.Zero);

            }
            else
            {
                DrawSmallButtons(spriteBatch, keyPos, btnWidthBig, btnHeight, layoutScreen, layout.OneUse, 1.0f, 0.0f, ref txSmallButton, ref txSmallDarkButton,
                ref txSmallPressedButton, pressedTouchID, lastPressedKeyIndex, startPos, Vector2.Zero);
            }

            //Func buttons
            DrawBottomThreeButtons(spriteBatch, keyPos, btnWidthSmall, smallBtnHeight, bottomBtnsOffset, funcButtonIndex, startPos, nextLabel);

            // On the last screen the arrow is flipped horizontally, since the next press wraps
            // back to the first screen; the pressed state draws the glow texture 2 pixels lower.
            if (screensCount > 1)
            {
                Vector2 lastOffset = new Vector2(2, 1);
                SpriteEffects fx = SpriteEffects.None;

                var result = IsLastScreenOnLayout(layout);
                if (result == true)
                {
                    fx = SpriteEffects.FlipHorizontally;
                    lastOffset = new Vector2(0, 1);
                }

                // Half of (51, 187), i.e. (25.5, 93.5), the point from the button's top-left where
                // DrawCenter centers the arrow.
                Vector2 rightArrowOffset = new Vector2(51, 187) / 2;
                if (!nextButtonPressed)
                {
                    Vector2 nextOffset = new Vector2(5 * btnWidthBig, 0);
                    Engine.Sprites.Draw(spriteBatch, ref txNextButton, startPos + nextOffset);
                    Engine.Sprites.DrawCenter(spriteBatch, ref txRight, startPos + nextOffset + rightArrowOffset + lastOffset, Vector2.One, 1, 0, fx, 0);
                }
                else
                {
                    Vector2 nextOffset = new Vector2(5 * btnWidthBig, 2);
                    Engine.Sprites.Draw(spriteBatch, ref txNextPressedButton, startPos + nextOffset);
                    Engine.Sprites.DrawCenter(spriteBatch, ref txRightPressed, startPos + nextOffset + rightArrowOffset + lastOffset, Vector2.One, 1, 0, fx, 0);
                }
            }
        }
    }
}
