/*
 * Base for text entry screens. Input is kept as a list of entries, each one string from the
 * keyboard and possibly several characters long, plus a cursor that counts entries. A
 * ScrollableText shows the joined string with a cursor that counts characters. Each Input_* method
 * edits the list at the cursor and calls UpdateDisplay, which converts the cursor to characters,
 * redraws and mirrors the text to the twin screen whose id differs by "_Landscape".
 * CopyGenericWriteTextParameters moves settings, text and keyboard shift and layout between twins.
 * Taps are mapped from a character position back to an entry index.
 */
using System.Collections.Generic;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.Keyboards;
using System;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Screens.Components.Keyboards.Japan;
using Microsoft.Xna.Framework.Content;
using System.Text;
using RalreNor.AndroidHelpers.Listeners;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;

using AppGraphics = Android.Graphics;
using AppContent = Android.Content;
using AppRes = Android.Content.Res;

namespace RalreNor.Screens.Small.Generic
{
    public abstract class GenericWriteTextScreen : Screen
    {
        public ScrollableText ScrollText;
        /// <summary>
        /// Counts entries, not characters; valid range is 0 to dialedChars.Count.
        /// </summary>
        private int cursorIndex = 0;

        /// <summary>
        /// Each element is one inserted string; GetInputString joins them in order.
        /// </summary>
        protected List<string> dialedChars = new List<string>();
        protected GenericKeyboard keyboard = Engine.TextKeyboardObject;
        public String MessageLangParam = "cancel2_text";


        public GenericWriteTextScreen(String ID, String title = "") : base(ID, title)
        {
            this.GreenButton = Screen.GreenButtonType.OK;
            this.KeypadType = Screen.KeyType.TextInput;
            this.CanDeleteChars = true;
            this.keyboard = Engine.TextKeyboardObject;
            this.HasLandscapeVariant = true;


            float xPos = 60;
            float yPos = Engine.GetBaseHeight() - 317 - 3;
            this.ScrollText = new ScrollableText(xPos, yPos, 0, Helpers.FontHelpers.FontHelper.Type.SmallItem, 0, true, true);
            this.ScrollText.ClickedEvent = ClickedEvent;
        }

        /// <summary>
        /// Inside the initializer genScr.ScrollText still refers to the old instance, so its XStart
        /// feeds the width: TextWidth = base height − 91 − old XStart. The new row sits at x 3, y
        /// 120.
        /// </summary>
        protected void SetLandscapeScrollableText(Screen scr)
        {
            float offsetForLowEndDevices = 3;
            float tmpYPos = 123 - offsetForLowEndDevices;
            GenericWriteTextScreen genScr = (GenericWriteTextScreen)scr;
            genScr.ScrollText = new ScrollableText(offsetForLowEndDevices, tmpYPos, 0, Helpers.FontHelpers.FontHelper.Type.SmallItem, 0, true, true)
            {
                XStart = 0,
                TextWidth = Engine.GetBaseHeight() - 2 - 76 - genScr.ScrollText.XStart - 7 - 6
            };
            // Binds the click to the target screen's handler, so taps on the new text move that
            // screen's cursor.
            genScr.ScrollText.ClickedEvent = genScr.ClickedEvent;
        }

        protected void CopyGenericWriteTextParameters(Screen newScr, bool firstInitialize)
        {
            newScr.OKButtonLabel = this.OKButtonLabel;
            newScr.GreenButton = this.GreenButton;
            newScr.KeypadType = this.KeypadType;
            newScr.CanDeleteChars = this.CanDeleteChars;
            newScr.HasLandscapeVariant = this.HasLandscapeVariant;
            newScr.SmallTopButton = this.SmallTopButton;
            ((GenericWriteTextScreen)newScr).MessageLangParam = this.MessageLangParam;
            ((GenericWriteTextScreen)newScr).keyboard = this.keyboard;
            ((GenericWriteTextScreen)newScr).ScrollText.AutoScrollToCursor();
            CopyWrittenText(newScr);
            // Keyboard state follows the target. A landscape target takes shift and layout from
            // the engine keyboard, and a portrait target copies them back from the landscape
            // keyboard. On firstInitialize the layouts are set but not loaded.
            if (Engine.TextKeyboardObject != null && Container.LandKeyboard != null)
            {
                if (newScr.ID.EndsWith("_Landscape"))
                {
                    Container.LandKeyboard.ShiftActive = Engine.TextKeyboardObject.ShiftActive;
                    Container.LandKeyboard.SetKeyboardLayout(Engine.TextKeyboardObject.SelectedLayout);
                    if (!firstInitialize)
                    {
                        Container.LandKeyboard.LoadKeyboardLayout();
                    }
                }
                else
                {
                    Engine.TextKeyboardObject.ShiftActive = Container.LandKeyboard.ShiftActive;
                    Engine.TextKeyboardObject.SetKeyboardLayout(Container.LandKeyboard.GetKeyboardLayout());
                    if (!firstInitialize)
                    {
                        Engine.TextKeyboardObject.LoadKeyboardLayout();
                    }
                }
            }
            ((GenericWriteTextScreen)newScr).ScrollText.StopAnimations();
            // Except on first initialization, the animation moves from this screen's text to the
            // new one; a first copy stays stopped.
            if (!firstInitialize)
            {
                this.ScrollText.StopAnimations();
                ((GenericWriteTextScreen)newScr).ScrollText.ResumeAnimations();
            }
            else
            {
                ((GenericWriteTextScreen)newScr).ScrollText.StopAnimations();
            }
        }

        /// <summary>
        /// The entry list is assigned by reference, so both twins edit the same List afterwards;
        /// only the cursor is copied as a value.
        /// </summary>
        protected void CopyWrittenText(Screen newScr)
        {
            // Clamps the cursor, then adds up entry lengths before it to get a character index.
            // Entries "a", "bc", "d" with cursor 2 give character index 3.
            cursorIndex = Math.Min(cursorIndex, dialedChars.Count);
            int new_cursorIndex = 0;
            for (int i = 0; i < cursorIndex; i++)
            {
                new_cursorIndex += dialedChars[i].Length;
            }
            ((GenericWriteTextScreen)newScr).SetCursorIndex(cursorIndex);
            ((GenericWriteTextScreen)newScr).ScrollText.SetText(ScrollText.GetText(), new_cursorIndex, true);
            ((GenericWriteTextScreen)newScr).dialedChars = dialedChars;
            newScr.SmallTopBarText = this.SmallTopBarText;
        }

        private void SetCursorIndex(int cursorIndex)
        {
            this.cursorIndex = cursorIndex;
        }


        protected override void OnNavigated(bool firstNavigation)
        {
            // On arrival, a landscape screen pulls text and settings from its portrait twin. It
            // passes false, so the keyboard layout gets loaded.
            if (ID.Contains("_Landscape") && Engine.AllowScreenRotation)
            {
                string portraitScreenID = Container.TrimLandscapeString(ID);
                if (Container.SmallScreens.ContainsKey(portraitScreenID) && Container.SmallScreens[portraitScreenID] is GenericWriteTextScreen)
                {
                    ((GenericWriteTextScreen)Container.SmallScreens[portraitScreenID]).CopyGenericWriteTextParameters(this, false);
                }
            }
            // Refreshes shift settings on both keyboards, resumes the cursor animation and resets
            // the engine keyboard layout.
            Engine.TextKeyboardObject.SetShiftSettings();
            Container.LandKeyboard.SetShiftSettings();
            ScrollText.ResumeAnimations();
            Engine.TextKeyboardObject.ResetLayout();
            base.OnNavigated(firstNavigation);
        }

        public override void OnNavigatedFrom_Started()
        {
            ScrollText.StopAnimations();
            base.OnNavigatedFrom_Started();
        }

        public override void Initialize()
        {
        }

        public override void LoadContent(ContentManager content)
        {
            ScrollText.LoadContent(content);
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            this.ScrollText.HandleTouch(tc);
        }

        public override void Update(GameTime gameTime)
        {
            this.ScrollText.Update(gameTime);
        }

        public override void ResetScreen()
        {
            ScrollText.ResetScroll();
        }


        public override void Input_AddChar(string c)
        {
            // Inserts at the cursor and then advances it, so the cursor ends up just after the new
            // entry.
            dialedChars.Insert(cursorIndex++, c);
            UpdateDisplay();
        }

        public override void Input_ChangeChar(string c)
        {
            // Replaces the entry before the cursor; when the cursor is out of range only the
            // display is refreshed.
            if (cursorIndex >= 1 && cursorIndex <= dialedChars.Count)
            {
                dialedChars[cursorIndex - 1] = c;
            }
            UpdateDisplay();
        }

        public override void Input_MoveIndex(int cursorIndex)
        {
            // An out-of-range index is ignored without a redraw.
            if (cursorIndex >= 0 && cursorIndex <= dialedChars.Count)
            {
                this.cursorIndex = cursorIndex;
                UpdateDisplay();
            }
        }

        public override void Input_RemoveLastChar()
        {
            // Backspace removes the entry before the cursor, which may be several characters; at
            // index 0 it does nothing.
            if (cursorIndex >= 1)
            {
                dialedChars.RemoveAt(cursorIndex - 1);
                cursorIndex--;
                UpdateDisplay();
            }
        }

        public override void Input_ClearAllChars()
        {
            // Also resets the engine keyboard layout.
            dialedChars.Clear();
            cursorIndex = 0;
            Engine.TextKeyboardObject.ResetLayout();
            UpdateDisplay();
        }

        public override bool Input_IsEmpty()
        {
            return dialedChars.Count == 0;
        }

        public override bool Input_IsEndOfSentence()
        {
            // True when the cursor follows ". ", "? " or "! ". For example, entries "Hi", ".", " "
            // with cursor 3 give true. At least two entries are needed before the cursor.
            if (cursorIndex >= 2 && cursorIndex <= dialedChars.Count)
            {
                if (dialedChars[cursorIndex - 1] != " ")
                {
                    return false;
                }
                string prevChar = dialedChars[cursorIndex - 2];
                return prevChar == "." || prevChar == "?" || prevChar == "!";
            }
            return false;
        }

        public override int Input_ReturnLastCharLength()
        {
            // Length of the entry before the cursor, or 0 at the start.
            if (cursorIndex >= 1 && cursorIndex <= dialedChars.Count)
            {
                return dialedChars[cursorIndex - 1].Length;
            }
            return 0;
        }

        public override void Input_ShowCursorAgain()
        {
            ScrollText.ShowCursorAgain();
        }

        protected String GetInputString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string c in dialedChars)
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        public override void PressedExpandKeyboardButton()
        {
            // Only in the Japan build with the Japanese multitap keyboard selected is the press
            // forwarded to that keyboard; the base always runs afterwards.
            if (Activity1.IS_JAPAN)
            {
                if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard)
                {
                    ((JapanMultitapKeyboard)Engine.TextKeyboardObject).PressedExpandKeyboardButton();
                }
            }
            base.PressedExpandKeyboardButton();
        }

        protected void ClickedEvent(Vector2 basePosition)
        {
            // If the Japanese or landscape keyboard does not confirm the click, it only gets its
            // ClickedEvent and the cursor stays where it is.
            if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard && !((JapanMultitapKeyboard)Engine.TextKeyboardObject).ConfirmClick())
            {
                ((JapanMultitapKeyboard)Engine.TextKeyboardObject).ClickedEvent();
                return;
            }
            if (Container.IsLandscapeKeyboardDisplayed() && !Container.LandKeyboard.ConfirmClick())
            {
                Container.LandKeyboard.ClickedEvent();
                return;
            }


            int clickCursorIndex = ScrollText.GetRealCursorIndex(basePosition);

            // Adds up entry lengths and stops at the first entry boundary equal to the tapped
            // character index. For entries "ab", "c" the boundaries are 0, 2 and 3, so a tap at 2
            // gives cursor 1. A tap at 1 falls inside an entry, matches no boundary and leaves the
            // cursor unchanged.
            int len = 0;
            for (int i = 0; i <= dialedChars.Count; i++)
            {
                if (len == clickCursorIndex)
                {
                    cursorIndex = i;
                    break;
                }
                if (i < dialedChars.Count)
                {
                    len += dialedChars[i].Length;
                }
            }

            // The keyboards are told about the click only after the cursor has moved.
            if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard)
            {
                ((JapanMultitapKeyboard)Engine.TextKeyboardObject).ClickedEvent();
            }
            if (Container.IsLandscapeKeyboardDisplayed())
            {
                Container.LandKeyboard.ClickedEvent();
            }
            // No autoscroll here, so the text does not jump away from where the user tapped.
            UpdateDisplay(false);
        }

        private void UpdateDisplay(bool autoScroll = true)
        {
            // Converts the entry cursor to a character index for ScrollableText.
            int index = 0;
            for (int i = 0; i < this.cursorIndex; i++)
            {
                index += dialedChars[i].Length;
            }
            ScrollText.SetText(GetInputString(), index, false);
            if (autoScroll)
            {
                ScrollText.AutoScrollToCursor();
            }
            // When this landscape screen is the active big screen, the text is mirrored to the
            // portrait twin. The next block mirrors the other way when this portrait screen is the
            // active small screen and has a landscape variant.
            if (Container.anim.State == Helpers.Animator.StateType.BigScreen && Engine.AllowScreenRotation && (Container.SelectedBig.ID == ID) && Container.SelectedBig.ID.EndsWith("_Landscape"))
            {
                string portraitID = Container.TrimLandscapeString(ID);
                if (Container.SmallScreens.ContainsKey(portraitID))
                {
                    Screen currScreen = Container.SmallScreens[portraitID];
                    if (Container.SmallScreens.ContainsKey(portraitID))
                    {
                        CopyWrittenText(currScreen);
                    }
                }
            }
            if (Container.anim.State == Helpers.Animator.StateType.SmallScreen && Engine.AllowScreenRotation)
            {
                if (Container.SelectedSmall.HasLandscapeVariant && Container.SelectedSmall.ID == ID)
                {
                    string landscapeID = ID + "_Landscape";
                    if (Container.BigScreens.ContainsKey(landscapeID))
                    {
                        Screen currScreen = Container.BigScreens[landscapeID];
                        if (Container.BigScreens.ContainsKey(landscapeID))
                        {
                            CopyWrittenText(currScreen);
                        }
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha = 1, float xMoveCoef = 0)
        {
            // The highlight flags come from the base Screen and are passed through unchanged.
            ScrollText.Draw(spriteBatch, alpha, xMoveCoef, this.highlight, this.isLastLetterBackgroundHighlighted);
            ScrollText.DrawScrollbar(spriteBatch, alpha, xMoveCoef);
        }
    }
}
