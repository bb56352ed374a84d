/*
 * Turns a 3-by-4 phone-style key grid into text input for the selected small screen, where keys 1
 * to 9 insert letters from charset groups and keys 10 to 12 switch layout, add a space or zero,
 * and toggle shift. Pressing the same key again while a System.Timers timer is running cycles
 * through that key's group, replacing the last inserted character instead of adding a new one. The
 * timer runs for 9000 ms while a key is held, is restarted at 900 ms by ReleasedKey, and when it
 * elapses it ends the cycle, may clear shift and resumes the game loop. The fields lastKeyID,
 * pressedCharIndex, lastInsertedShift and ShiftActive are shared by the input handlers, the timer
 * callback and the drawing code. Draw paints every unpressed key first, then the pressed key 2
 * pixels lower, and DrawABCOverlay centres each key's label over it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Timers;
using RalreNor.Screens.Small.Generic;
using RalreNor.Screens.Small.EditableScreens;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;


namespace RalreNor.Screens.Components.Keyboards
{
    /// <summary>
    /// One multitap key: Label is the text drawn on the key or spoken for it, and GroupOfLetters
    /// holds the strings that repeated presses cycle through, with index 0 inserted by the first
    /// press.
    /// </summary>
    public class ABCLetterGroup
    {
        public string Label;

        public bool IsSmallLabel;

        public List<string> GroupOfLetters = new List<string>();

        /// <summary>
        /// Only the label is set here; GroupOfLetters starts empty and is filled by the caller.
        /// </summary>
        public ABCLetterGroup(string label)
        {
            Label = label;           
        }
    }

    public class ABCMultitapKeyboard : GenericKeyboard
    {
        /// <summary>
        /// Textures are static, so they are shared by every keyboard instance and loaded once in
        /// LoadContent.
        /// </summary>
        static Texture2D txButton;
        static Texture2D txPressedButton;
        static Texture2D txDarkButton;
        static Texture2D txSpace;
        static Texture2D txSpacePressed;
        static Texture2D txShift;
        static Texture2D txShiftPressed;

        /// <summary>
        /// Index into the pending key's GroupOfLetters for the character currently shown; it is
        /// reset to 0 whenever a cycle ends.
        /// </summary>
        int pressedCharIndex = 0;

        /// <summary>
        /// Key whose letter cycle is still open; null means the next letter press adds a new
        /// character instead of replacing one.
        /// </summary>
        int? lastKeyID = null;

        Timer asyncTimer;

        /// <summary>
        /// Records whether shift was active when the pending letter was inserted, so that the next
        /// new letter drops back to lowercase.
        /// </summary>
        bool lastInsertedShift = false;

        bool pressedDuringWaiting = false;

        /// <summary>
        /// In this mode the layout stays on Numbers, key 10 acts as minus or hour/minute switch,
        /// and the shift key gets no label.
        /// </summary>
        public bool IsNumericAlarmScreen = false;

        public bool IsEmailKeyboard = false;

        public void InitializeAlarmNumericKeyboard()
        {
            // Sets the field directly because ResetLayout reads it to keep the Numbers layout.
            this.SelectedLayout = GenericKeyboard.LayoutType.Numbers;
            IsNumericAlarmScreen = true;
        }       

        public override void Initialize()
        {
            // ResetLayout runs before the timer exists; it does not touch asyncTimer, so this
            // order is allowed.
            this.ResetLayout();

            // The 900 ms set here is only the starting value; PressedKeyID switches it to 9000 and
            // ReleasedKey back to 900.
            asyncTimer = new Timer(900);
            asyncTimer.Elapsed += new ElapsedEventHandler(asyncTimer_Elapsed);
            asyncTimer.Enabled = false;
        }

        /// <summary>
        /// Ends a pending multitap cycle, so the next press of any key inserts a new character. A
        /// System.Timers timer without a synchronizing object raises this event on a thread-pool
        /// thread, not on the game loop.
        /// </summary>
        void asyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.lastKeyID = null;
            this.pressedCharIndex = 0;

            this.asyncTimer.Enabled = false;
            Container.SelectedSmall.Input_ShowCursorAgain();

            // Shift stays on after a cycle that ends a sentence, so the next word starts with a
            // capital; otherwise a one-shot shift is released here.
            if ((Container.SelectedSmall.Input_IsEndOfSentence() == false) &&
                    (pressedDuringWaiting == false))
            {
                    ShiftActive = false;
            }
            lastInsertedShift = false;
            pressedDuringWaiting = false;

            Engine.Game.ResumeGameLoop();
        }

        /// <summary>
        /// While a cycle is pending, reports the length of the last character in the input (a group
        /// entry may be longer than one char); with no pending cycle it reports 0.
        /// </summary>
        public override int GetLastActiveLettersCount()
        {
            if (lastKeyID.HasValue)                
                return Container.SelectedSmall.Input_ReturnLastCharLength();
            else
                return 0;
        }

        /// <summary>
        /// Builds a spoken or readable description of a key: 10 to 12 use translated strings, 13
        /// and above give an empty string, and 0 to 9 spell out the group label.
        /// </summary>
        public override string GetGroupKeyIDLabel(int keyID)
        {
            if (keyID >= 13)
                return "";

            if (keyID == 10)
                return Engine.Lang.Get("switch_keyboard");

            if (keyID == 11)
                return Engine.Lang.Get("space");

            if (keyID == 12)
            {
                if (ShiftActive)
                    return Engine.Lang.Get("to_lowercase");
                else
                    return Engine.Lang.Get("to_uppercase");
            }

            List<ABCLetterGroup> charsetGroup = this.GetCharsetGroup(this.SelectedLayout);

            string ret = "";

            // Each label character is uppercased and followed by a space, so the label "abc"
            // becomes "A B C " and then "A B C." after the trailing space is cut and the period
            // added; an empty label gives just ".".
            for (int i = 0; i < charsetGroup[keyID].Label.Length; i++)
            {
                ret += charsetGroup[keyID].Label[i].ToString(System.Globalization.CultureInfo.InvariantCulture).ToUpper() + " ";
            }
         
            
            if (ret.Length > 0)
            {
                if (ret[ret.Length - 1] == ' ')
                {
                    ret = ret.Substring(0, ret.Length - 1);
                }
            }

            ret += ".";
            return ret;
          
        }

        public override string GetLastLetterLabel(int keyID)
        {
            return "";
         }

        public override void ResetLayout()
        {
            // On the normal keyboard the alternative layout is used only when the charset provides
            // one; otherwise ABC is used.
            if (this.IsNumericAlarmScreen == false)
                this.SelectedLayout = (Engine.Charset.HasABCAlternativeLayout ? GenericKeyboard.LayoutType.Alternative : GenericKeyboard.LayoutType.ABC);
            else
                this.SelectedLayout = GenericKeyboard.LayoutType.Numbers;

            // Shift is only ever turned on here, at a sentence end or on empty input, so typing
            // starts capitalised; an active shift is left as it is.
            if (Container.SelectedSmall != null)
            {
                if (Container.SelectedSmall.Input_IsEndOfSentence())
                {
                    ShiftActive = true;
                    lastInsertedShift = false;
                }

                if (Container.SelectedSmall.Input_IsEmpty())
                    ShiftActive = true;
                   
            }
        }

        public override void LoadContent()
        {
            txButton = Engine.Sprites.LoadTexture("dialer-button", ref txButton);
            txPressedButton = Engine.Sprites.LoadTexture("dialer-pressed", ref txPressedButton);
            txDarkButton = Engine.Sprites.LoadTexture("dialer-dark", ref txDarkButton);

            txSpace = Engine.Sprites.LoadTexture("key_space", ref txSpace);
            txSpacePressed = Engine.Sprites.LoadTexture("key_space_pressed", ref txSpacePressed);

            txShift = Engine.Sprites.LoadTexture("shift", ref txShift);
            txShiftPressed = Engine.Sprites.LoadTexture("shift_pressed", ref txShiftPressed);

        }

        public override void DeselectButtons()
        {
        }

        /// <summary>
        /// Deleting a character ends any pending cycle, so the next press cannot replace a
        /// character that was already removed. Shift is then recomputed from the remaining text.
        /// </summary>
        public override void RemoveLastCharButtonPressed()
        {
            this.lastKeyID = null;
            this.pressedCharIndex = 0;

            asyncTimer.Enabled = false;
            lastInsertedShift = false;         

            ShiftActive = ((Container.SelectedSmall.Input_IsEndOfSentence()) || (Container.SelectedSmall.Input_IsEmpty()));
        }

        /// <summary>
        /// Handles a key press: 10 and above go to ChangeLayout, and 0 to 9 either cycle the
        /// pending key's letters or insert that key's first letter.
        /// </summary>
        public void PressedKeyID(int keyID)
        {
            if (keyID >= 10)
            { 
                ChangeLayout(keyID);
                return;
            }

            List<ABCLetterGroup> charsetGroup = this.GetCharsetGroup(SelectedLayout);

            // Cycling happens only while the timer runs, on the same key, and for a group with
            // more than one letter; any other press starts a new character.
            if ((asyncTimer.Enabled == true) && (lastKeyID.HasValue == true) && (keyID == lastKeyID.Value) 
                    && (charsetGroup[keyID].GroupOfLetters.Count > 1))
            {
                // The index wraps, so a three-letter group shows letters 0, 1, 2, 0 on four
                // presses in a row.
                pressedCharIndex++;

                if (pressedCharIndex >= charsetGroup[keyID].GroupOfLetters.Count)
                    pressedCharIndex = 0;

                Container.SelectedSmall.Input_ChangeChar(charsetGroup[keyID].GroupOfLetters[pressedCharIndex]);                
            }
            else
            {
                // The previous letter was typed with shift, so shift is released and the group is
                // fetched again, because GetCharsetGroup picks large or small buttons from
                // ShiftActive.
                if (lastInsertedShift)
                {
                    ShiftActive = false;
                    charsetGroup = this.GetCharsetGroup(SelectedLayout);
                }
              
                pressedCharIndex = 0;
                Container.SelectedSmall.Input_AddChar(charsetGroup[keyID].GroupOfLetters[pressedCharIndex]);

                lastInsertedShift = ShiftActive;
            }           

            // A multi-letter key keeps the cycle open with a long 9000 ms window while the key is
            // held; a single-letter key closes any previous cycle straight away.
            if (charsetGroup[keyID].GroupOfLetters.Count > 1)
            {
                asyncTimer.Interval = 9000;
                asyncTimer.Start();

                lastKeyID = keyID;
            }
            else
            {
                this.PressedOutsideKeyboard();
            }
        }

        /// <summary>
        /// Does nothing when no cycle is pending; otherwise it ends the cycle and releases shift,
        /// like the timer does but without the end-of-sentence check.
        /// </summary>
        public override void PressedOutsideKeyboard()
        {
            if (lastKeyID.HasValue)
            {
                this.lastKeyID = null;
                this.pressedCharIndex = 0;

                asyncTimer.Enabled = false;
                lastInsertedShift = false;
                ShiftActive = false;                
            }
        }

        /// <summary>
        /// Clears the pending cycle and sets shift off; ChangeLayout then inverts ShiftActive, so
        /// shift pressed mid-cycle always ends up on.
        /// </summary>
        private void PressedShiftDuringWaiting()
        {
            if (lastKeyID.HasValue)
            {
                this.lastKeyID = null;
                this.pressedCharIndex = 0;

                asyncTimer.Enabled = false;
                lastInsertedShift = false;
                ShiftActive = false;
            }
        }      

        /// <summary>
        /// Releasing the key shortens the remaining cycle window to 900 ms from release; the null
        /// check covers a release before Initialize has created the timer.
        /// </summary>
        public override void ReleasedKey()
        {
            if ((asyncTimer != null) && 
                    (asyncTimer.Enabled == true) && (lastKeyID.HasValue == true))
            {
                asyncTimer.Stop();
                asyncTimer.Interval = 900;
                asyncTimer.Start();
            }
        }

        /// <summary>
        /// Picks the group list for a layout, using the shifted list for ABC and Alternative when
        /// ShiftActive is true; Numbers ignores shift.
        /// </summary>
        private List<ABCLetterGroup> GetCharsetGroup(GenericKeyboard.LayoutType layoutType)
        {
            List<ABCLetterGroup> returned;

            if (layoutType == GenericKeyboard.LayoutType.ABC)
                returned = ShiftActive ? Engine.Charset.ABCLargeButtons : Engine.Charset.ABCSmallButtons;
            else if (layoutType == GenericKeyboard.LayoutType.Numbers)
                returned = Engine.Charset.ABCNumeric;
            else
                returned = ShiftActive ? Engine.Charset.ABCAlternativeLargeButtons : Engine.Charset.ABCAlternativeSmallButtons;

            if (this.IsEmailKeyboard == true)
            {
                // On an email keyboard entry 1 (the top-left key) is replaced by a group cycling
                // "@", "." and "-".
                if ((layoutType == GenericKeyboard.LayoutType.ABC) || (layoutType == GenericKeyboard.LayoutType.Alternative))
                {
                    ABCLetterGroup emailGroup = new ABCLetterGroup("@.-");
                    emailGroup.GroupOfLetters = new List<string>();
                    emailGroup.GroupOfLetters.Add("@");
                    emailGroup.GroupOfLetters.Add(".");
                    emailGroup.GroupOfLetters.Add("-");
                    // The list is copied before the replacement, so the shared Engine.Charset list
                    // keeps its own entry 1.
                    returned = new List<ABCLetterGroup>(returned);
                    returned[1] = emailGroup;
                }
            }
            return returned;
        }

        /// <summary>
        /// Performs the special keys: 10 switches layout or does the alarm/number action, 11 adds a
        /// space (or "0" on Numbers), and 12 toggles shift.
        /// </summary>
        private void ChangeLayout(int keyID)
        { 
            if (keyID == 10)
            {
                if (this.IsNumericAlarmScreen == false)
                {
                    SelectedLayout = GetNextLayout();
               }
                else
                {
                   
                    // In numeric mode key 10 switches between hours and minutes on the alarm edit
                    // screen.
                    if (Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallEditAlarm))
                    {
                        ((EditAlarmScreen)Container.SelectedSmall).SwitchHourMinutes();
                    }

                    // A minus sign can be added only as the first character of a plain number
                    // screen that allows negative values.
                    if ((Container.SelectedSmall is GenericPlainNumberScreen) && (Container.SelectedSmall.Input_IsEmpty()) &&
                                    (((GenericPlainNumberScreen)Container.SelectedSmall).ShowMinusButton) == true)
                    {
                        Container.SelectedSmall.Input_AddChar("-");
                    }
                }
            }
            else if (keyID == 11)
            {
                if (SelectedLayout != GenericKeyboard.LayoutType.Numbers)
                    Container.SelectedSmall.Input_AddChar(" ");
              	else
                    Container.SelectedSmall.Input_AddChar("0");
                
                // Shift follows the text after the space, so a space after a sentence end turns it
                // on and any other space turns it off.
                this.ShiftActive = Container.SelectedSmall.Input_IsEndOfSentence();
                // Clearing lastKeyID means the next press starts a new character even though the
                // timer is left running; it later fires and runs the usual reset.
                this.lastKeyID = null;         
            }
            else if (keyID == 12)
            {
                // A pending cycle is closed first, so the toggle below always gives shift on.
                if ((asyncTimer.Enabled == true) && (lastKeyID.HasValue == true))
                {
                    PressedShiftDuringWaiting();                    
                }

                this.ShiftActive = !ShiftActive;
                asyncTimer.Enabled = false;            
            }
        }

        /// <summary>
        /// Cycles Alternative to ABC to Numbers and back to Alternative, or just ABC and Numbers
        /// when the charset has no alternative layout.
        /// </summary>
        private GenericKeyboard.LayoutType GetNextLayout()
        {
             GenericKeyboard.LayoutType returned;


                if (SelectedLayout == GenericKeyboard.LayoutType.Alternative)
                    returned = GenericKeyboard.LayoutType.ABC;
                else if (SelectedLayout == GenericKeyboard.LayoutType.Numbers)
                    returned = Engine.Charset.HasABCAlternativeLayout ? GenericKeyboard.LayoutType.Alternative : GenericKeyboard.LayoutType.ABC;
               else
                    returned = GenericKeyboard.LayoutType.Numbers;

                return returned;

        }

        /// <summary>
        /// Gives the label of the layout that key 10 would switch to; the alternative layout shows
        /// the label of its entry 2 in the large buttons.
        /// </summary>
        private string GetGroupLabel(GenericKeyboard.LayoutType layoutType)
        {
            if (layoutType == GenericKeyboard.LayoutType.ABC)
                return "ABC";
            else if (layoutType == GenericKeyboard.LayoutType.Numbers)
                return "123";
            else
            {       
                return Engine.Charset.ABCAlternativeLargeButtons[2].Label;
            }
        }

        /// <summary>
        /// The grid point stores (column, row): y is the column drawn at y * 106 px across and x is
        /// the row drawn at x * 63 px down, from a base offset 2 px right and keyPos + 63 px down.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, int keyPos)
        {
             Vector2   keyboardPosition =  new Vector2(0 + 2, (float)(keyPos + 61 + 2));
             int xButtonSpace = 106;
             int yButtonSpace = 63;

             Vector2 sizeSpace = new Vector2(52, 30);               

            

             for (int y = 0; y < 3; y++)
             {
                 for (int x = 0; x < 4; x++)
                 {
                     // The pressed key is skipped here and drawn last below, so its shifted image
                     // is not covered by neighbouring keys.
                     if (KeyPad.PressedPoint != new Point(y, x))
                     {
                         Vector2 buttonPosition = new Vector2(y * xButtonSpace, x * yButtonSpace);

                         //draw button backgrounds

                         if ((x == 3) && ((y == 0) || (y == 2)))
                         {
                             // Bottom corners: the shift key (column 2) is plain in numeric alarm
                             // mode and shows the pressed texture while shift is on; key 10 and
                             // the shift key are plain on a number screen without minus, and dark
                             // otherwise.
                             if ((IsNumericAlarmScreen == true) && (y == 2))
                                 Engine.Sprites.Draw(spriteBatch, ref txButton, keyboardPosition + buttonPosition);
                             else if ((ShiftActive == true) && (y == 2))
                                 Engine.Sprites.Draw(spriteBatch, ref txPressedButton, keyboardPosition + buttonPosition);
                             else if ((Container.SelectedSmall is GenericPlainNumberScreen) && (((GenericPlainNumberScreen)Container.SelectedSmall).ShowMinusButton == false))
                                 Engine.Sprites.Draw(spriteBatch, ref txButton, keyboardPosition + buttonPosition);
                             else                               
                                 Engine.Sprites.Draw(spriteBatch, ref txDarkButton, keyboardPosition + buttonPosition);
                          
                         }
                         else
                         {
                             Engine.Sprites.Draw(spriteBatch, ref txButton, keyboardPosition + buttonPosition);
                         }
                      

                        

                         //draw text
                         if ((x == 3) && (y == 1))
                         {
                             if (SelectedLayout == GenericKeyboard.LayoutType.Numbers)
                             {
                                 // The label rectangle is the button area moved down one row
                                 // spacing and sized 104 by 61; DrawABCOverlay centres the text in
                                 // it.
                                 Rectangle sourceRect = Helpers.Rect.Get(buttonPosition.X, buttonPosition.Y + yButtonSpace, 104, 61);

                                 DrawABCOverlay(spriteBatch, y, x, sourceRect, keyPos, false, 0);
                             }
                             else
                                 Engine.Sprites.DrawCenter(spriteBatch, ref txSpace, keyboardPosition + buttonPosition + sizeSpace + new Vector2(0, 10), Vector2.One);
                         }
                         else if ((x == 3) && (y == 2))
                         {
                             if (IsNumericAlarmScreen == false)
                             {
                                 Rectangle sourceRect = Helpers.Rect.Get(buttonPosition.X, buttonPosition.Y + yButtonSpace, 104, 61);

                                 if (ShiftActive)
                                     DrawABCOverlay(spriteBatch, y, x, sourceRect, keyPos, ShiftActive, 0);
                                 else
                                     DrawABCOverlay(spriteBatch, y, x, sourceRect, keyPos, false, 0);
                             }
                         }
                         else
                         {
                             Rectangle sourceRect = Helpers.Rect.Get(buttonPosition.X, buttonPosition.Y + yButtonSpace, 104, 61);

                             if (KeyPad.PressedPoint != new Point(y, x))
                             { 
                                    DrawABCOverlay(spriteBatch, y, x, sourceRect, keyPos, false, 0);
                             }                            
                         }


                     }
                 }              
             }


             // (-1, -1) means no key is pressed.
             if (KeyPad.PressedPoint !=new Point(-1, -1))
             {
                 int y = KeyPad.PressedPoint.X;
                 int x = KeyPad.PressedPoint.Y;

                 Vector2 buttonPosition = new Vector2(y * xButtonSpace, x * yButtonSpace);


                 // The pressed key is drawn 2 px lower; its labels pass a matching yIncrement of
                 // 2, except the zero on the Numbers layout, which passes 0.
                 Vector2 shiftedButtonPos = buttonPosition + new Vector2(0, 2);


                 // In VR mode the dark texture is used for the pressed key in place of the pressed
                 // texture.
                 if (Engine.IsVRmode == false)
                     Engine.Sprites.Draw(spriteBatch, ref txPressedButton, keyboardPosition + shiftedButtonPos);
                 else
                     Engine.Sprites.Draw(spriteBatch, ref txDarkButton, keyboardPosition + shiftedButtonPos);

                 if ((x == 3) && (y == 1))
                 {
                     if (SelectedLayout == GenericKeyboard.LayoutType.Numbers)
                     {
                         Rectangle sourceRect = Helpers.Rect.Get(buttonPosition.X, buttonPosition.Y + yButtonSpace, 104, 61);
                         DrawABCOverlay(spriteBatch, y, x, sourceRect, keyPos, true, 0);
                     }
                     else
                         Engine.Sprites.DrawCenter(spriteBatch, ref txSpacePressed, keyboardPosition + buttonPosition + sizeSpace + new Vector2(0, 12), Vector2.One);
                 }
                 else if ((x == 3) && (y == 2))
                 {
                     if (IsNumericAlarmScreen == false)
                     {
                         Rectangle sourceRect = Helpers.Rect.Get(buttonPosition.X, buttonPosition.Y + yButtonSpace, 104, 61);
                         DrawABCOverlay(spriteBatch, y, x, sourceRect, keyPos, true, 2);
                     }
                 }
                 else
                 {
                     Rectangle sourceRect = Helpers.Rect.Get(buttonPosition.X, buttonPosition.Y + yButtonSpace, 104, 61);
                     DrawABCOverlay(spriteBatch, y, x, sourceRect, keyPos, true, 2);
                 }


                 
             }
            
        }

        /// <summary>
        /// Despite the parameter names, x is the column and y is the row, so buttonID is column + 1
        /// + row * 3; column 2 of row 1 gives 2 + 1 + 3 = 6, and the bottom row gives 10, 11 and
        /// 12.
        /// </summary>
        private void DrawABCOverlay(SpriteBatch spriteBatch, int x, int y, Rectangle sourceRect, int keyPos, bool pressedState, int yIncrement)
        {
            bool customFontSize = false;

            int buttonID = x + 1 + y * 3; 

             string label = "";

             Vector2 pos0 = new Vector2(sourceRect.X + sourceRect.Width / 2f + 2, sourceRect.Y + sourceRect.Height / 2f + keyPos + 22 + yIncrement);

             if ((buttonID >= 1) && (buttonID <= 9))
             {
                 // After a shifted letter in a pending cycle, only the key being cycled shows
                 // uppercase labels and every other key shows lowercase, matching what the next
                 // press would type. ShiftActive is changed just for the lookup and then restored.
                 if ((lastKeyID.HasValue == true) && (lastInsertedShift))
                 {

                     bool lastShiftState = ShiftActive;

                     if (lastKeyID.Value == buttonID)
                         ShiftActive = true;
                     else
                         ShiftActive = false;

                     label = GetCharsetGroup(this.SelectedLayout)[buttonID].Label;

                     ShiftActive = lastShiftState;

                 }
                  else
                  {
                      // Alternative layout labels are drawn at 0.9 scale; this path does not apply
                      // while a shifted cycle is pending.
                      if (this.SelectedLayout == GenericKeyboard.LayoutType.Alternative)
                          customFontSize = true;

                     label = GetCharsetGroup(this.SelectedLayout)[buttonID].Label;
                  }

             }
             else if (buttonID == 10)
             {
                 EditAlarmScreen editAlarmScreen = (EditAlarmScreen)Container.SmallScreens[Container.GetID(Container.Type.SmallEditAlarm)];

                 if (this.IsNumericAlarmScreen)
                 {
                     label = "";
                     
                     // The ":" check comes after the "-" check, so the alarm screen's label wins
                     // if a screen matches both.
                     if ((Container.SelectedSmall is GenericPlainNumberScreen) && (((GenericPlainNumberScreen)Container.SelectedSmall).ShowMinusButton) == true)
                     {
                         label = "-";
                     }

                     if (Container.SelectedSmall is EditAlarmScreen)
                     {
                         label = ":";
                     }
                 }
                 else
                     label = this.GetGroupLabel(this.GetNextLayout());

                
             }
             else if (buttonID == 11)
             {
                 if (SelectedLayout == LayoutType.Numbers)
                 {
                     label = "0";
                 }
                 else
                     label = "";
             }
             else if ((buttonID == 12) && (this.IsNumericAlarmScreen == false))
             {
                 label = "aA";
             }

             Vector2 pos1 = pos0;
             Color color1 = Engine.GetFontColor();

             if (pressedState == true)
             {
                 color1 = Engine.GetInverseFontColor();
             }


             Vector2 fontScale = Vector2.One;
             if (customFontSize == true)
                 fontScale = new Vector2(0.9f, 0.9f);

             // The text is drawn at pos0, which sits in the centre of the label rectangle plus 2
             // px right and keyPos + 22 + yIncrement down; pressed keys use the inverse font
             // colour.
             Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, 
                        true, false, 0.0f), label, pos0, 1, 0, color1, fontScale);
        }

       
    }
}
