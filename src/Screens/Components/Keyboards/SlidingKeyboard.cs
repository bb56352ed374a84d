/*
 * Draws a horizontally scrolling on-screen keyboard and turns touches on it into characters for
 * Container.SelectedSmall. Layouts come from SlidingLayoutHelper. LoadKeyboardLayout picks the
 * selected layout's upper- or lower-case screen by ShiftActive, builds a new KineticScroll sized
 * to the first row, and remembers each layout's scroll offset by label. HandleTouch checks the
 * three function buttons first, then passes touches in the key area to the scroller and records
 * the key under a press. A release for which the scroller returns true inserts that key. Update,
 * Draw and HandleTouch use kinScroll without a null check, so a layout must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Helpers;
using static RalreNor.Engine;
using Microsoft.Xna.Framework.Input;
using RalreNor.AndroidHelpers;

namespace RalreNor.Screens.Components.Keyboards
{
    public class SlidingKeyboard : GenericKeyboard
    {
        /// <summary>
        /// Default only; the constructor overwrites it with the requested type.
        /// </summary>
        private Engine.TextKeyboardType type = Engine.TextKeyboardType.SlidingABCDEF;
        private SlidingLayoutHelper layoutHelper = new SlidingLayoutHelper();

        /// <summary>
        /// The textures are static, so every instance shares them; LoadContent fills them through
        /// ref.
        /// </summary>
        private static Texture2D txButton;
        private static Texture2D txSmallButton;
        private static Texture2D txSmallPressedButton;
        private static Texture2D txSmallDarkButton;

        private Vector2 startPos = Vector2.Zero;
        /// <summary>
        /// pressedTouchID and lastPressedKeyIndex mark the key under a press for drawing and
        /// inserting. Both are cleared on release, and lastPressedKeyIndex is also cleared when the
        /// scroller reports movement.
        /// </summary>
        private int? pressedTouchID = null;
        private Point? lastPressedKeyIndex = null;
        /// <summary>
        /// Which function button, 0 to 2, was last touched; it is passed to the bottom-button
        /// drawing and cleared on release.
        /// </summary>
        private int? funcButtonIndex = null;

        private string nextLabel = "";
        private Layout layout;
        private List<string[]> layoutScreen;
        private KineticScroll kinScroll;
        /// <summary>
        /// Id of the touch that began in the key area; while it is set, moves outside that area
        /// still scroll.
        /// </summary>
        private int? activeTouchId = null;
        private Scrollbar scrollbar = new Scrollbar();

        /// <summary>
        /// Entries are written whenever a layout is left, and ResetLayout clears them because the
        /// layouts are rebuilt.
        /// </summary>
        private Dictionary<string, float> scrollMemory = new Dictionary<string, float>(); // Label/Scrollbar Position

        public SlidingKeyboard(TextKeyboardType type)
        {
            this.type = type;
        }

        // Misc methods
        public override void Initialize()
        {
        }

        public override void Update(GameTime gameTime)
        {
            // Advances the scroll by the milliseconds elapsed since the last frame.
            kinScroll.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);
        }

        /// <summary>
        /// The collection is rebuilt before the null check, but nothing is loaded when no input is
        /// selected. Shift starts on for empty input or at a sentence end. The scroll is zeroed so
        /// the reloaded layout opens at its start.
        /// </summary>
        public override void ResetLayout()
        {
            layoutHelper.InitializeLayoutCollection(type, false);
            if (Container.SelectedSmall == null)
                return;
            if (Container.SelectedSmall.Input_IsEndOfSentence() || Container.SelectedSmall.Input_IsEmpty())
                ShiftActive = true;
            scrollMemory.Clear();
            if (kinScroll != null)
                kinScroll.SetPlanMovement(0);
            LoadKeyboardLayout();
        }

        /// <summary>
        /// Records the requested type and selects the first layout of that type; if none matches,
        /// the index stays as it was. It does not reload the layout, so a later LoadKeyboardLayout
        /// call is needed to show it.
        /// </summary>
        public override void SetKeyboardLayout(LayoutType layoutType)
        {
            SelectedLayout = layoutType;
            for (int i = 0; i < layoutHelper.LayoutCollection.Count; i++)
            {
                var l = layoutHelper.LayoutCollection[i];
                if (l.Type == layoutType)
                {
                    layoutHelper.SelectedLayout = i;
                    return;
                }
            }
        }

        public override void LoadKeyboardLayout()
        {
            // Stores the outgoing layout's scroll offset under its BigLabel so that returning to
            // it restores the offset; layouts with the same BigLabel share one entry.
            if (kinScroll != null && layout != null)
            {
                if (scrollMemory.ContainsKey(layout.BigLabel)) scrollMemory[layout.BigLabel] = kinScroll.PlanMovement;
                else scrollMemory.Add(layout.BigLabel, kinScroll.PlanMovement);
            }
            layout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout];
            layoutScreen = layout.SmallScreen;
            nextLabel = layout.NextSmallLabel;
            if (ShiftActive)
            {
                layoutScreen = layout.BigScreen;
                nextLabel = layout.NextBigLabel;
            }
            var visibleArea = 316;
            // Only the first row is measured: key count times 39 plus 2 between keys. For example,
            // 8 keys give 8*39 + 7*2 = 326, just over the 316 visible. A screen must have at least
            // one row or the indexing throws.
            var screenMessureArea = layoutScreen[0].Length * 39 + (layoutScreen[0].Length - 1) * 2;
            // A fresh scroller is made on every load, and TouchMoved is attached to it so that
            // scrolling cancels a pending key.
            kinScroll = new KineticScroll(visibleArea, screenMessureArea);
            kinScroll.TouchMovedEvent += TouchMoved;
            if (scrollMemory.ContainsKey(layout.BigLabel)) kinScroll.SetPlanMovement(scrollMemory[layout.BigLabel]);
        }

        // Draw & Update methods
        public override void LoadContent()
        {
            txButton = Sprites.LoadTexture("dialer-button", ref txButton, false, false);
            txSmallButton = Sprites.LoadTexture("qwerty-button-small_SLIDE", ref txSmallButton, false, false);
            txSmallPressedButton = Sprites.LoadTexture("qwerty-button-small-glow_SLIDE", ref txSmallPressedButton, false, false);
            txSmallDarkButton = Sprites.LoadTexture("qwerty-button-small_SLIDE_dark", ref txSmallDarkButton, false, false);
            scrollbar.LoadContent();
            LoadContentBottomButtons();
        }

        public override void DeselectButtons() { }

        /// <summary>
        /// Brings shift in line with the text after a deletion: on at a sentence end or when empty,
        /// otherwise off. The checks run in order, so emptied text that is not a sentence end
        /// reloads twice and ends with shift on.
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

        // Touch handling
        public void HandleTouch(TouchLocation touch)
        {
            if (touch.State == TouchLocationState.Pressed && HandleTouchPressed(touch.Position))
                return; // Button on top of screen was touched

            // Swap x, y for easier calculation - portrait mode
            TouchLocation touch_ = new TouchLocation(touch.Id, touch.State, touch.Position / Engine.Scale);
            TouchLocation touch__ = new TouchLocation(touch.Id, touch.State, new Vector2(touch_.Position.Y, touch_.Position.X));

            float visMin = startPos.Y;
            // The key area runs from the top of the drawn keys down to 76 above the base height,
            // compared against the scaled position.
            float visMax = Engine.GetBaseHeight() - 76;
            if (touch_.Position.Y >= visMin && touch_.Position.Y <= visMax)
            { //touch on ABC
                if (touch.State == TouchLocationState.Pressed)
                {
                    kinScroll.TouchPressed(touch__);
                    activeTouchId = touch.Id;

                    // The key hit test uses the raw touch position, while the scroller receives
                    // the scaled copy with X and Y swapped.
                    var index = GetABCKeyIndex(touch.Position);
                    if (index != null)
                    {
                        lastPressedKeyIndex = index;
                        pressedTouchID = touch.Id;
                        // A short vibration confirms only presses that land on a key.
                        VibrateController.Default.StartHalfVibration();
                    }
                }
                else if (touch.State == TouchLocationState.Moved)
                {
                    kinScroll.TouchMoved(touch__);
                }
            }
            else if (activeTouchId != null) //event outside visible area, but scrollbar is active
            {
                // A drag that started in the key area keeps scrolling after the finger leaves it.
                if (touch.State == TouchLocationState.Moved)
                    kinScroll.TouchMoved(touch__);
            }

            // Releases are handled wherever they occur, and all press state is cleared on any
            // release.
            if (touch.State == TouchLocationState.Released)
            {
                // ClickedOnItem runs only when TouchReleased returns true, and it inserts nothing
                // if movement has already cleared lastPressedKeyIndex.
                var release = kinScroll.TouchReleased(touch__);
                if (release == true)
                {
                    ClickedOnItem(touch);
                }

                activeTouchId = null;
                lastPressedKeyIndex = null;
                pressedTouchID = null;
                funcButtonIndex = null;
            }
        }

        /// <summary>
        /// Keys sit 41 apart across, shifted by the scroll offset, and rows sit 60 apart. The first
        /// key that Sprites.Collides reports as hit is returned as (column, row); null means no key
        /// was hit.
        /// </summary>
        private Point? GetABCKeyIndex(Vector2 touch)
        {
            var margin = 41;
            var y = 60;
            for (int i = 0; i < layoutScreen.Count; i++)
            {
                for (int j = 0; j < layoutScreen[i].Length; j++)
                {
                    var relativePos = new Vector2(j * margin + kinScroll.PlanMovement, i * y);
                    if (Sprites.Collides(touch, ref txSmallButton, startPos + relativePos))
                    {
                        return new Point(j, i);
                    }
                }
            }
            return null;
        }

        private void TouchMoved()
        {
            // Called by the scroller on movement, so a press that turns into a drag inserts no
            // character.
            lastPressedKeyIndex = null;
        }

        private void ClickedOnItem(TouchLocation touch)
        {
            if (lastPressedKeyIndex != null)
            {
                // The Point holds the column in X and the row in Y, matching what GetABCKeyIndex
                // returns.
                var chr = layoutScreen[lastPressedKeyIndex.Value.Y][lastPressedKeyIndex.Value.X];
                Container.SelectedSmall.Input_AddChar(chr);
                Container.PressKey();
                ReleaseChar();
            }
        }

        /// <summary>
        /// After a character, shift drops back to lower case and turns on again if the text now
        /// ends a sentence. A OneUse layout returns to index 0 after one character, which can
        /// reload the layout up to three times.
        /// </summary>
        private void ReleaseChar()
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
        /// Three buttons sit in one row 189 (3*63) below startPos and 106 apart. Button 0 cycles
        /// layouts with wrap-around, so with 4 layouts index 3 goes to 0. Button 1 inserts a space
        /// and turns shift on if that ends a sentence. Button 2 toggles shift. Any hit returns
        /// true, so HandleTouch skips the key area.
        /// </summary>
        private bool HandleTouchPressed(Vector2 position)
        {
            var x = 106;
            var y = 63;
            for (int i = 0; i < 3; i++)
            {
                var relativePos = new Vector2(i * x, 3 * y);
                if (Sprites.Collides(position, ref txButton, startPos + relativePos))
                {
                    // touched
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
                    return true;
                }
            }
            return false;
        }

        // Draw
        public override void Draw(SpriteBatch spriteBatch, int keyPos)
        {
            // startPos is set here from keyPos and read by the touch code, so touches are tested
            // against the position from the last draw.
            startPos = new Vector2(2, keyPos + 61 + 2);
            Vector2 startPosFirstRow = new Vector2(startPos.X + kinScroll.PlanMovement, startPos.Y);

            var letterMargin = 41;
            var letterY = 60;
            var xD = 106;
            var yD = 63;
            var txtPos = new Vector2(52, 30);

            //Draw small keyboard
            DrawSmallButtons(spriteBatch,
                keyPos,
                letterMargin,
                letterY,
                layoutScreen,
                layout.OneUse,
                1f,
                0f,
                ref txSmallButton,
                ref txSmallDarkButton,
                ref txSmallPressedButton,
                pressedTouchID,
                lastPressedKeyIndex,
                startPosFirstRow,
                new Vector2(2 + kinScroll.PlanMovement, 1f));

            //Draw bottom 3 buttons
            DrawBottomThreeButtons(spriteBatch, keyPos, xD, yD, txtPos, funcButtonIndex, startPos, nextLabel);

            //Draw scrollbar
            if (kinScroll != null && kinScroll.HasScrollbar())
            {
                // The scrollbar sits 180 below startPos.Y, between 2 and 312, and is drawn only
                // when the scroller reports one is needed.
                var sbY = (startPos.Y) + 174 + 6;
                var visMin = new Vector2(sbY, 2);
                var visMax = new Vector2(sbY, 312);
                scrollbar.SetParameters(kinScroll, visMin, visMax, true);
                scrollbar.Draw(spriteBatch, kinScroll.ScrollPressed, 1f, 0f);
            }
        }
    }
}
